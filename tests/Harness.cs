/*
 * The program as its own start joins it (Program.Start), with the tests playing Twitch's chat
 * server, Twitch's Helix API and Discord's gateway on loopback ports. Started once for the whole
 * run; every test class that needs it calls Harness.Start().
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AllaVia.UI;
using AllaVia.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AllaVia.Tests
{
    /// <summary>
    /// Shared state for the whole run: the fake servers, the chosen port and the opened main
    /// window, all set once by Start and then read by every test.
    /// </summary>
    public static class Harness
    {
        /// <summary>
        /// Chosen once when the type is first used and written into Config.ini as the web server's
        /// port, so Get and the program's web server agree on it.
        /// </summary>
        public static readonly int WebPort = FreePort();
        public const string Password = "rootpass";
        public const string Channel = "testchannel";
        public static readonly string Root = FileSystem.GetBaseRoot();
        public static LineServer Chat;
        public static FakeHelix Helix;
        public static LineServer Gateway;
        public static MainForm Form;

        public static void Start()
        {
            // Locking on the type makes a second caller wait until the first has finished setting
            // up, and then return at the next check.
            lock (typeof(Harness))
            {
                // Form is assigned before the two waits below, so once Program.Start has returned,
                // any later call returns here even if those waits failed.
                if (Form != null)
                    return;
                // The servers are built first because their ports and URL must be known before
                // they go into the environment variables below.
                Chat = new LineServer(IrcReply);
                Helix = new FakeHelix();
                Gateway = new LineServer(GatewayReply);
                // These variables carry the fakes' loopback addresses and the output file paths
                // into the program, so they have to be set before Program.Start runs.
                Environment.SetEnvironmentVariable("TWITCH_IRC", "127.0.0.1:" + Chat.Port);
                Environment.SetEnvironmentVariable("TWITCH_HELIX", Helix.Url);
                Environment.SetEnvironmentVariable("TWITCH_PUBSUB", FakePubSub.Url);
                Environment.SetEnvironmentVariable("DISCORD_GATEWAY", "127.0.0.1:" + Gateway.Port);
                Environment.SetEnvironmentVariable("DISCORD_VOICE_OUT", Root + "voice_out.pcm");
                Environment.SetEnvironmentVariable("ALLAVIA_WAVEOUT", Root + "sound_out.wav");
                // A Data folder already in Root is removed, so the program starts with no saved
                // quotes, commands or other data.
                if (Directory.Exists(Root + "Data"))
                    Directory.Delete(Root + "Data", true);
                // The settings point the web server at WebPort with Password, make the chat bot
                // join Channel, and give the Discord bot a token and server id; the joined list
                // ends with an empty item, so the text ends in two newlines.
                File.WriteAllText(Root + "Config.ini", string.Join("\n",
                    "[WebServer]", "Port=" + WebPort, "Password=" + Password, "LocalIPProbeAddress=127.0.0.1",
                    "[TwitchAPI]", "BotUsername=allaviabot", "BotAuth=oauth:secret", "AutoConnect=" + Channel,
                    "ClientId=client", "AccessToken=token", "Timeout=5",
                    "[Discord]", "Token=discord-token", "ServerID=910000000000000001",
                    "[PointSystem]", "Enable=true", "") + "\n");
                Form = Program.Start();
                // Connected means the chat fake has seen a JOIN line and the gateway fake a line
                // containing "login"; each wait gives up after the default 15 seconds.
                Assert.True(WaitUntil(() => Chat.Received.Any(l => l.StartsWith("JOIN")) && Gateway.Received.Any(l => l.Contains("\"login\""))), "the bots did not connect");
                // Get throws while the web server is not yet listening, and the catch turns that
                // into false so polling goes on.
                Assert.True(WaitUntil(() => { try { return Get("/").Length > 0; } catch { return false; } }), "the web server did not answer");
            }
        }

        /// <summary>
        /// Binding to port 0 lets the system pick a free loopback port; the probe is stopped before
        /// returning, so another listener can then bind that number.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static bool WaitUntil(Func<bool> condition, int milliseconds = 15000)
        {
            // Polls about every 50 ms until the deadline, so the default 15000 ms allows about 300
            // checks.
            for (var end = DateTime.Now.AddMilliseconds(milliseconds); DateTime.Now < end; Thread.Sleep(50))
            {
                if (condition())
                    return true;
            }
            // One last check after the deadline lets a condition that became true during the final
            // sleep still count.
            return condition();
        }

        public static string Get(string path, HttpClient client = null)
        {
            // A new client is made for each call unless one is passed in; .Result blocks until the
            // body arrives, and a failed request or a non-success status surfaces as an exception.
            return (client ?? new HttpClient { Timeout = TimeSpan.FromSeconds(10) }).GetStringAsync("http://127.0.0.1:" + WebPort + path).Result;
        }

        // A chat line as Twitch sends it, from a viewer with the given IRCv3 tags.
        public static void Say(string user, string text, string tags = "")
        {
            Chat.Send("@display-name=" + user + ";user-id=" + user.GetHashCode() + (tags == "" ? "" : ";" + tags) + " :" + user.ToLower() + "!" + user.ToLower() + "@" + user.ToLower() + ".tmi.twitch.tv PRIVMSG #" + Channel + " :" + text);
        }

        // The next message the bot sends to chat that contains the text.
        public static string BotSays(string contains, int milliseconds = 10000)
        {
            // The search runs over every line received so far, not only new ones, and takes the
            // first PRIVMSG that contains the text.
            string found = null;
            WaitUntil(() => (found = Chat.Received.FirstOrDefault(l => l.StartsWith("PRIVMSG") && l.Contains(contains))) != null, milliseconds);
            // Forgetting the match means a later call for the same text waits for a new message
            // instead of finding this one again; it returns null after a timeout.
            if (found != null)
                Chat.Forget(found);
            return found;
        }

        static IEnumerable<string> IrcReply(string line)
        {
            // Answers just enough of the chat handshake: a 001 welcome after NICK, the JOIN echoed
            // back with the bot's prefix, and a PONG for each PING; any other line gets no answer.
            if (line.StartsWith("NICK"))
                yield return ":tmi.twitch.tv 001 allaviabot :Welcome, GLHF!";
            else if (line.StartsWith("JOIN"))
                yield return ":allaviabot!allaviabot@allaviabot.tmi.twitch.tv " + line;
            else if (line.StartsWith("PING"))
                yield return "PONG :tmi.twitch.tv";
        }

        static IEnumerable<string> GatewayReply(string line)
        {
            // Each line the program sends to the gateway is parsed as one JSON object; only an
            // "op" of "login" gets an answer.
            var message = JObject.Parse(line);
            if ((string)message["op"] == "login")
            {
                // The guild stub is read from two folders above Root, and its "bot" and "guild"
                // parts become the ready message's user and single-element guilds array.
                var guild = JObject.Parse(File.ReadAllText(Root + "../../stubs/discord_guild.json"));
                // Formatting.None keeps the JSON on one line, since LineServer frames messages by
                // line breaks.
                yield return new JObject { ["op"] = "ready", ["user"] = guild["bot"], ["guilds"] = new JArray(guild["guild"]) }.ToString(Newtonsoft.Json.Formatting.None);
            }
        }
    }

    /// <summary>
    /// A line server on a loopback port: keeps every line the program sends, answers some at once,
    /// and sends lines to the program's latest connection.
    /// </summary>
    public class LineServer
    {
        public readonly int Port;
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly Func<string, IEnumerable<string>> reply;
        readonly List<string> received = new List<string>();
        /// <summary>
        /// Writer for the most recently accepted connection; it stays null until a connection is
        /// accepted.
        /// </summary>
        StreamWriter writer;

        public LineServer(Func<string, IEnumerable<string>> reply)
        {
            this.reply = reply;
            // The listener starts in the constructor, so Port is already known when the
            // constructor returns.
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public List<string> Received
        {
            // Returns a copy taken under the lock, so callers can search it while reader threads
            // keep adding lines.
            get { lock (received) return new List<string>(received); }
        }

        public void Forget(string line)
        {
            // List.Remove drops only the first equal line, so an identical line received again
            // stays.
            lock (received) received.Remove(line);
        }

        public void Send(string line)
        {
            // Uses the same lock that Accept holds while replacing the writer, so a line is never
            // written while the writer is being swapped; a connection must already have been
            // accepted.
            lock (this) writer.Write(line + "\r\n");
        }

        void Accept()
        {
            // Each new connection replaces the writer, so Send always goes to the newest
            // connection, while older connections keep being read and recorded.
            while (true)
            {
                var client = listener.AcceptTcpClient();
                var stream = client.GetStream();
                lock (this) writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                new Thread(() =>
                {
                    try
                    {
                        var reader = new StreamReader(stream, Encoding.UTF8);
                        // ReadLine returns null when the program closes the connection, which ends
                        // this thread; an IOException from a reset connection ends it quietly.
                        for (string line; (line = reader.ReadLine()) != null;)
                        {
                            lock (received) received.Add(line);
                            // Answers go through Send, so they reach the latest connection, which
                            // need not be the one that sent the line.
                            foreach (var answer in reply(line))
                                Send(answer);
                        }
                    }
                    catch (IOException) { }
                }) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>
    /// Twitch's Helix API for the calls the bot makes, from state the tests set.
    /// </summary>
    public class FakeHelix
    {
        public readonly string Url;
        /// <summary>
        /// Tests set these to shape the replies; a PATCH from the program changes Title and Game
        /// too.
        /// </summary>
        public string Title = "First title", Game = "Just Chatting";
        public bool Live;
        /// <summary>
        /// The body of each PATCH in compact JSON, in arrival order; guarded by locking the list
        /// itself.
        /// </summary>
        public readonly List<string> Patches = new List<string>();
        readonly HttpListener listener = new HttpListener();

        public FakeHelix()
        {
            // HttpListener prefixes must end with a slash, so "/" is added to the base URL.
            Url = "http://127.0.0.1:" + Harness.FreePort() + "/helix";
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                // Requests are handled one at a time on this single thread.
                var context = listener.GetContext();
                // "/helix/users" becomes "/users"; paths not matched below, and /streams while
                // Live is false, get an empty data array; /games answers with the name's length as
                // its id, so "Minecraft" gets id "9".
                string path = context.Request.Url.AbsolutePath.Substring("/helix".Length), body = "{\"data\":[]}";
                if (context.Request.HttpMethod == "PATCH")
                {
                    // Title changes only when the patch has one; a game_id of "33" makes Game
                    // "game 33".
                    var patch = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                    lock (Patches) Patches.Add(patch.ToString(Newtonsoft.Json.Formatting.None));
                    Title = (string)patch["title"] ?? Title;
                    Game = patch["game_id"] != null ? "game " + patch["game_id"] : Game;
                    // A PATCH is answered 204 with no body.
                    context.Response.StatusCode = 204;
                    body = "";
                }
                else if (path == "/users")
                    body = "{\"data\":[{\"id\":\"1001\",\"login\":\"" + Harness.Channel + "\",\"display_name\":\"TestChannel\"}]}";
                else if (path == "/channels")
                    body = new JObject { ["data"] = new JArray(new JObject { ["broadcaster_id"] = "1001", ["title"] = Title, ["game_id"] = "7", ["game_name"] = Game }) }.ToString();
                else if (path == "/games")
                    body = "{\"data\":[{\"id\":\"" + context.Request.QueryString["name"].Length + "\",\"name\":\"" + context.Request.QueryString["name"] + "\"}]}";
                else if (path == "/streams" && Live)
                    body = new JObject { ["data"] = new JArray(new JObject { ["type"] = "live", ["title"] = Title, ["game_name"] = Game, ["thumbnail_url"] = "https://thumbs.test/live_" + Harness.Channel + "-{width}x{height}.jpg", ["viewer_count"] = 5 }) }.ToString();
                else if (path.StartsWith("/chat/badges"))
                    body = "{\"data\":[{\"set_id\":\"moderator\",\"versions\":[{\"id\":\"1\",\"image_url_1x\":\"https://badges.test/mod.png\"}]},{\"set_id\":\"subscriber\",\"versions\":[{\"id\":\"3\",\"image_url_1x\":\"https://badges.test/sub3.png\"}]}]}";
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "application/json";
                // An empty body is not written, and Close sends the response either way.
                if (bytes.Length > 0)
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
