/*
 * Replaces TwitchLib.Client's TwitchClient: Twitch chat over IRC on plain TCP with the IRCv3 tags,
 * commands and membership capabilities. Logs in, joins one channel, answers PING, raises chat
 * messages, USERNOTICE events and joins/parts, and sends messages and timeout/ban commands.
 * Address: TWITCH_IRC ("host:port"), default irc.chat.twitch.tv:6667.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TwitchLib.Client.Events;
using TwitchLib.Client.Models;

namespace TwitchLib.Client
{
    public class TwitchClient
    {
        public event EventHandler<OnMessageReceivedArgs> OnMessageReceived;
        public event EventHandler<OnUserNoticeArgs> OnUserNotice;
        public event EventHandler<OnUserArgs> OnJoinedChannel;
        public event EventHandler<OnUserArgs> OnUserJoined;
        public event EventHandler<OnUserArgs> OnUserLeft;
        public event EventHandler OnDisconnected;

        ConnectionCredentials credentials;
        string channel;
        TcpClient tcp;
        StreamWriter writer;
        readonly object sendLock = new object();
        volatile bool loggedIn;
        string loginError;

        public bool IsConnected => loggedIn && tcp != null && tcp.Connected;

        public void Initialize(ConnectionCredentials credentials, string channel)
        {
            this.credentials = credentials;
            this.channel = channel.TrimStart('#').ToLowerInvariant();
        }

        /// <summary>
        /// Connects, logs in and joins the channel; throws when the server can't be reached or
        /// refuses the login within the timeout.
        /// </summary>
        public void Connect(int timeoutSeconds = 30)
        {
            // Connect blocks until logged in and throws on failure, and there is no OnConnected or
            // OnConnectionError event here. TwitchLib.Client connects without blocking and reports
            // through those events.
            Disconnect();
            // The default is plain TCP IRC on port 6667, where TwitchLib.Client uses a WebSocket
            // connection by default.
            string address = Environment.GetEnvironmentVariable("TWITCH_IRC");
            if (string.IsNullOrEmpty(address))
                address = "irc.chat.twitch.tv:6667";
            int colon = address.LastIndexOf(':');
            var client = new TcpClient();
            if (!client.ConnectAsync(address.Substring(0, colon), int.Parse(address.Substring(colon + 1))).Wait(timeoutSeconds * 1000))
            {
                client.Close();
                throw new TimeoutException("Could not reach " + address);
            }
            tcp = client;
            var stream = client.GetStream();
            writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
            var reader = new StreamReader(stream, new UTF8Encoding(false));
            loginError = null;
            var welcome = new ManualResetEventSlim();
            new Thread(() => ReadLoop(client, reader, welcome)) { IsBackground = true, Name = "Twitch IRC" }.Start();

            Send("CAP REQ :twitch.tv/tags twitch.tv/commands twitch.tv/membership");
            Send("PASS " + credentials.TwitchOAuth);
            Send("NICK " + credentials.TwitchUsername);
            if (!welcome.Wait(timeoutSeconds * 1000) || !loggedIn)
            {
                string error = loginError ?? "No answer to the login";
                Disconnect();
                throw new IOException(error);
            }
            Send("JOIN #" + channel);
        }

        public void Disconnect()
        {
            loggedIn = false;
            var t = tcp;
            tcp = null;
            t?.Close();
        }

        public void SendMessage(string channel, string text)
        {
            // Each non-empty line goes out at once as its own PRIVMSG, with none of the message
            // throttling TwitchLib.Client applies.
            foreach (string line in text.Split('\r', '\n'))
                if (line.Trim() != "")
                    Send("PRIVMSG #" + channel.TrimStart('#') + " :" + line);
        }

        public void TimeoutUser(string channel, string user, TimeSpan duration, string reason)
        {
            SendMessage(channel, "/timeout " + user + " " + (int)duration.TotalSeconds + " " + reason);
        }

        public void BanUser(string channel, string user, string reason)
        {
            SendMessage(channel, "/ban " + user + " " + reason);
        }

        void Send(string line)
        {
            lock (sendLock)
            {
                if (writer == null || tcp == null)
                    throw new IOException("Not connected to Twitch chat");
                writer.WriteLine(line);
            }
        }

        void ReadLoop(TcpClient client, StreamReader reader, ManualResetEventSlim welcome)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length == 0)
                        continue;
                    var m = IrcMessage.Parse(line);
                    switch (m.Command)
                    {
                        case "PING":
                            Send("PONG :" + m.Trailing);
                            break;
                        case "001":
                            loggedIn = true;
                            welcome.Set();
                            break;
                        case "NOTICE":
                            if (!loggedIn)
                            {
                                loginError = m.Trailing;
                                welcome.Set();
                            }
                            break;
                        case "JOIN":
                        case "PART":
                            var args = new OnUserArgs { Channel = m.Params.Count > 0 ? m.Params[0].TrimStart('#') : "", Username = m.Nick.ToLowerInvariant() };
                            if (m.Command == "PART")
                                OnUserLeft?.Invoke(this, args);
                            else if (args.Username == credentials.TwitchUsername)
                                OnJoinedChannel?.Invoke(this, args);
                            else
                                OnUserJoined?.Invoke(this, args);
                            break;
                        case "PRIVMSG":
                            OnMessageReceived?.Invoke(this, new OnMessageReceivedArgs { ChatMessage = new ChatMessage(m) });
                            break;
                        case "USERNOTICE":
                            OnUserNotice?.Invoke(this, new OnUserNoticeArgs { Channel = m.Params.Count > 0 ? m.Params[0].TrimStart('#') : "", UserNotice = new UserNotice(m) });
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // the connection closed (by the server or by Disconnect)
            }
            welcome.Set();
            bool wasCurrent = tcp == client;
            if (wasCurrent)
                Disconnect();
            client.Close();
            // Nothing reconnects after this event, unlike TwitchLib.Client, which retries under
            // its reconnection policy.
            if (wasCurrent)
                OnDisconnected?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// One IRC line: "@tags :prefix COMMAND params :trailing", tag values unescaped.
    /// </summary>
    internal class IrcMessage
    {
        public Dictionary<string, string> Tags = new Dictionary<string, string>();
        public string Prefix = "";
        public string Command = "";
        public List<string> Params = new List<string>();

        public string Nick => Prefix.Split('!')[0];
        public string Trailing => Params.Count > 0 ? Params[Params.Count - 1] : "";
        public string Tag(string key) => Tags.TryGetValue(key, out string v) ? v : "";

        public static IrcMessage Parse(string line)
        {
            var m = new IrcMessage();
            int p = 0;
            string Word()
            {
                while (p < line.Length && line[p] == ' ')
                    p++;
                int end = line.IndexOf(' ', p);
                if (end < 0)
                    end = line.Length;
                string w = line.Substring(p, end - p);
                p = end;
                return w;
            }
            if (line.StartsWith("@"))
            {
                foreach (string kv in Word().Substring(1).Split(';'))
                {
                    int eq = kv.IndexOf('=');
                    if (eq < 0)
                        m.Tags[kv] = "";
                    else
                        m.Tags[kv.Substring(0, eq)] = Unescape(kv.Substring(eq + 1));
                }
            }
            while (p < line.Length && line[p] == ' ')
                p++;
            if (p < line.Length && line[p] == ':')
                m.Prefix = Word().Substring(1);
            m.Command = Word().ToUpperInvariant();
            while (true)
            {
                while (p < line.Length && line[p] == ' ')
                    p++;
                if (p >= line.Length)
                    break;
                if (line[p] == ':')
                {
                    m.Params.Add(line.Substring(p + 1));
                    break;
                }
                m.Params.Add(Word());
            }
            return m;
        }

        static string Unescape(string v)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < v.Length; i++)
            {
                if (v[i] != '\\')
                {
                    sb.Append(v[i]);
                    continue;
                }
                if (++i >= v.Length)
                    break;
                switch (v[i])
                {
                    case ':': sb.Append(';'); break;
                    case 's': sb.Append(' '); break;
                    case 'r': sb.Append('\r'); break;
                    case 'n': sb.Append('\n'); break;
                    default: sb.Append(v[i]); break;
                }
            }
            return sb.ToString();
        }
    }
}
