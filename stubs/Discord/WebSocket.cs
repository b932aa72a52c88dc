/*
 * Replaces Discord.Net's Discord.WebSocket: the socket client and the guild entities it caches.
 * The gateway and the REST calls the bot makes are one TCP connection exchanging JSON lines
 * (only the stand-in stubs/discord_standin.py speaks this line protocol; Discord's own gateway is
 * a WebSocket). Its address is the environment variable DISCORD_GATEWAY ("host:port").
 * Received: ready (bot user, guild), message_create, interaction_create, voice_state,
 * member_update, error. Sent: login, message, dm, interaction_response, add_role, voice_join,
 * voice_leave. A lost connection is retried every 5 seconds until the client is disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Discord.Audio;
using Discord.Rest;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Discord.WebSocket
{
    public class DiscordSocketConfig
    {
        /// <summary>
        /// Defaults to Guilds here, while Discord.Net defaults to all unprivileged intents; this
        /// stub only sends the value in the login line.
        /// </summary>
        public GatewayIntents GatewayIntents { get; set; } = GatewayIntents.Guilds;
        /// <summary>
        /// Never read by this stub; in Discord.Net setting it makes the client download each
        /// guild's member list after connecting.
        /// </summary>
        public bool AlwaysDownloadUsers { get; set; }
        /// <summary>
        /// Never read by this stub, which keeps no message cache; in Discord.Net it sets how many
        /// messages are cached per channel.
        /// </summary>
        public int MessageCacheSize { get; set; }
    }

    public class DiscordSocketClient : IDisposable
    {
        private readonly DiscordSocketConfig _config;
        private readonly ConcurrentDictionary<ulong, SocketGuild> _guilds = new ConcurrentDictionary<ulong, SocketGuild>();
        private readonly object _sendLock = new object();
        private TcpClient _tcp;
        private StreamWriter _writer;
        private string _token;
        private volatile bool _disposed, _started;
        private static long _lastId;

        public event Func<LogMessage, Task> Log;
        public event Func<Task> Ready;
        public event Func<SocketMessage, Task> MessageReceived;
        public event Func<SocketInteraction, Task> InteractionCreated;

        public SocketSelfUser CurrentUser { get; private set; }

        public DiscordSocketClient(DiscordSocketConfig config = null) { _config = config ?? new DiscordSocketConfig(); }

        public SocketGuild GetGuild(ulong id) { return _guilds.TryGetValue(id, out var g) ? g : null; }

        public Task<IUser> GetUserAsync(ulong id)
        {
            // Looks only at the bot user and the cached guild members and gives null for anyone
            // else, while Discord.Net's client falls back to a REST request for a user it has not
            // cached.
            IUser user = CurrentUser?.Id == id ? CurrentUser : _guilds.Values.Select(g => g.GetUser(id)).FirstOrDefault(u => u != null);
            return Task.FromResult(user);
        }

        public Task LoginAsync(TokenType tokenType, string token, bool validateToken = true)
        {
            // validateToken is ignored and nothing is sent here: only a null, empty or whitespace
            // token is refused, while Discord.Net checks the token's form when validateToken is
            // set and logs in over REST.
            if (string.IsNullOrWhiteSpace(token))
                throw new ArgumentException("A token is required.", nameof(token));
            _token = (tokenType == TokenType.Bot ? "Bot " : "Bearer ") + token.Trim();
            return Task.CompletedTask;
        }

        public Task StartAsync()
        {
            if (_token == null)
                throw new InvalidOperationException("The client must be logged in before starting.");
            if (!_started)
            {
                _started = true;
                Task.Run(ConnectionLoop);
            }
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _disposed = true;
            try { _tcp?.Close(); } catch { }
        }

        private async Task ConnectionLoop()
        {
            var address = Environment.GetEnvironmentVariable("DISCORD_GATEWAY");
            if (string.IsNullOrEmpty(address))
                address = "gateway.discord.gg:443";
            int colon = address.LastIndexOf(':');
            string host = address.Substring(0, colon);
            int port = int.Parse(address.Substring(colon + 1));

            while (!_disposed)
            {
                try
                {
                    await RaiseLog(LogSeverity.Info, "Connecting");
                    var tcp = new TcpClient();
                    await tcp.ConnectAsync(host, port);
                    _tcp = tcp;
                    if (_disposed)
                    {
                        tcp.Close();
                        break;
                    }
                    var stream = tcp.GetStream();
                    _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    var reader = new StreamReader(stream, new UTF8Encoding(false));
                    Send(new JObject { ["op"] = "login", ["token"] = _token, ["intents"] = (int)_config.GatewayIntents });
                    await RaiseLog(LogSeverity.Info, "Connected");
                    string line;
                    while ((line = await reader.ReadLineAsync()) != null)
                    {
                        if (line.Trim() != "")
                            await Dispatch(JObject.Parse(line));
                    }
                    await RaiseLog(LogSeverity.Warning, "Disconnected");
                }
                catch (Exception e)
                {
                    if (!_disposed)
                        await RaiseLog(LogSeverity.Warning, "Connection lost", e);
                }
                _writer = null;
                try { _tcp?.Close(); } catch { }
                if (!_disposed)
                    await Task.Delay(5000);
            }
        }

        private async Task Dispatch(JObject o)
        {
            switch ((string)o["op"])
            {
                case "ready":
                    _guilds.Clear();
                    var u = o["user"];
                    CurrentUser = new SocketSelfUser(this, Id(u["id"]), (string)u["username"], (string)u["avatar_url"]);
                    foreach (JObject g in o["guilds"])
                    {
                        var guild = new SocketGuild(this, g);
                        _guilds[guild.Id] = guild;
                    }
                    await RaiseLog(LogSeverity.Info, "Ready");
                    await Raise(Ready, h => h());
                    break;
                case "message_create":
                {
                    var guild = GetGuild(Id(o["guild_id"]));
                    var channel = guild?.GetTextChannel(Id(o["channel_id"]));
                    var author = guild?.GetUser(Id(o["author_id"]));
                    // Messages outside a cached guild text channel, direct messages included, are
                    // dropped without an event, while Discord.Net raises MessageReceived for
                    // direct messages as well.
                    if (channel == null || author == null)
                        break;
                    var msg = new SocketUserMessage(Id(o["id"]), (string)o["content"] ?? "", author, channel,
                        author.IsBot ? MessageSource.Bot : MessageSource.User);
                    await Raise(MessageReceived, h => h(msg));
                    break;
                }
                case "interaction_create":
                {
                    var guild = GetGuild(Id(o["guild_id"]));
                    var user = guild?.GetUser(Id(o["user_id"]));
                    if (user == null)
                        break;
                    // Every interaction becomes a component interaction here, whatever its kind,
                    // while Discord.Net builds a slash command, modal or other subclass from the
                    // interaction's type.
                    var component = new SocketMessageComponent(this, Id(o["id"]), user, guild.GetTextChannel(Id(o["channel_id"])),
                        new SocketMessageComponentData((string)o["custom_id"]));
                    await Raise(InteractionCreated, h => h(component));
                    break;
                }
                case "voice_state":
                {
                    var guild = GetGuild(Id(o["guild_id"]));
                    var user = guild?.GetUser(Id(o["user_id"]));
                    if (user != null)
                        user.VoiceChannel = guild.GetVoiceChannel(Id(o["channel_id"]));
                    break;
                }
                case "member_update":
                {
                    var user = GetGuild(Id(o["guild_id"]))?.GetUser(Id(o["user_id"]));
                    if (user != null)
                        user.SetRoles(o["roles"].Select(Id));
                    break;
                }
                case "error":
                    await RaiseLog(LogSeverity.Error, (string)o["message"]);
                    break;
            }
        }

        private async Task Raise<T>(T handlers, Func<T, Task> call) where T : Delegate
        {
            if (handlers == null)
                return;
            foreach (T h in handlers.GetInvocationList())
            {
                try { await call(h); }
                catch (Exception e) { await RaiseLog(LogSeverity.Error, "A handler threw", e); }
            }
        }

        private Task RaiseLog(LogSeverity severity, string message, Exception e = null)
        {
            var log = new LogMessage(severity, "Gateway", message, e);
            return Log == null ? Task.CompletedTask : Raise(Log, h => h(log));
        }

        internal static ulong Id(JToken t) { return t == null || t.Type == JTokenType.Null ? 0 : ulong.Parse((string)t); }

        // A new snowflake-like id for a message the bot sends
        internal static ulong NewId()
        {
            long id = (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 1420070400000L) << 22, last;
            do
            {
                last = Interlocked.Read(ref _lastId);
                if (id <= last) id = last + 1;
            } while (Interlocked.CompareExchange(ref _lastId, id, last) != last);
            return (ulong)id;
        }

        internal void Send(JObject o)
        {
            lock (_sendLock)
            {
                if (_writer == null)
                    throw new InvalidOperationException("The client is not connected.");
                _writer.WriteLine(o.ToString(Formatting.None));
            }
        }

        // One message to a channel ("message") or a user ("dm"), embeds and components whole
        internal Task<IUserMessage> SendMessage(string op, string key, ulong target, string text, bool isTTS, Embed embed, MessageComponent components, Embed[] embeds)
        {
            var all = new List<Embed>();
            if (embed != null) all.Add(embed);
            if (embeds != null) all.AddRange(embeds);
            if (string.IsNullOrEmpty(text) && all.Count == 0 && components == null)
                throw new ArgumentException("A message needs text, an embed or components.");
            if (text != null && text.Length > 2000)
                throw new ArgumentException("Message content is too long, length must be less or equal to 2000.", nameof(text));
            // The returned message has an id made locally, and no reply is awaited, while
            // Discord.Net returns the message that Discord's API created.
            var msg = new RestUserMessage { Id = NewId(), Content = text ?? "", ChannelId = target };
            Send(new JObject
            {
                ["op"] = op, ["id"] = msg.Id.ToString(), [key] = target.ToString(), ["content"] = msg.Content, ["tts"] = isTTS,
                ["embeds"] = new JArray(all.Select(e => e.ToJson())), ["components"] = components?.ToJson() ?? new JArray(),
            });
            return Task.FromResult<IUserMessage>(msg);
        }
    }

    public class SocketRole : IRole
    {
        public ulong Id { get; }
        public string Name { get; }
        internal SocketRole(ulong id, string name) { Id = id; Name = name; }
        public override string ToString() { return Name; }
    }

    public class SocketGuild : IGuild
    {
        private readonly Dictionary<ulong, SocketRole> _roles = new Dictionary<ulong, SocketRole>();
        private readonly Dictionary<ulong, SocketGuildChannel> _channels = new Dictionary<ulong, SocketGuildChannel>();
        private readonly Dictionary<ulong, SocketGuildUser> _users = new Dictionary<ulong, SocketGuildUser>();

        public ulong Id { get; }
        public string Name { get; }
        public IReadOnlyCollection<SocketRole> Roles => _roles.Values.ToList();

        internal SocketGuild(DiscordSocketClient client, JObject g)
        {
            Id = DiscordSocketClient.Id(g["id"]);
            Name = (string)g["name"];
            foreach (var r in g["roles"])
                _roles[DiscordSocketClient.Id(r["id"])] = new SocketRole(DiscordSocketClient.Id(r["id"]), (string)r["name"]);
            foreach (var c in g["channels"])
            {
                ulong id = DiscordSocketClient.Id(c["id"]);
                _channels[id] = (string)c["type"] == "voice" ? (SocketGuildChannel)new SocketVoiceChannel(client, this, id, (string)c["name"])
                    : new SocketTextChannel(client, this, id, (string)c["name"]);
            }
            foreach (var m in g["members"])
            {
                var user = new SocketGuildUser(client, this, DiscordSocketClient.Id(m["id"]), (string)m["username"], (string)m["avatar_url"], (bool?)m["bot"] ?? false);
                user.SetRoles((m["roles"] ?? new JArray()).Select(DiscordSocketClient.Id));
                user.VoiceChannel = GetVoiceChannel(DiscordSocketClient.Id(m["voice_channel_id"]));
                _users[user.Id] = user;
            }
        }

        public SocketTextChannel GetTextChannel(ulong id) { return _channels.TryGetValue(id, out var c) ? c as SocketTextChannel : null; }
        public SocketVoiceChannel GetVoiceChannel(ulong id) { return _channels.TryGetValue(id, out var c) ? c as SocketVoiceChannel : null; }
        public SocketGuildUser GetUser(ulong id) { return _users.TryGetValue(id, out var u) ? u : null; }
        public override string ToString() { return Name; }
    }

    public interface ISocketMessageChannel : IMessageChannel { }

    public abstract class SocketGuildChannel : IGuildChannel
    {
        internal readonly DiscordSocketClient Client;
        public ulong Id { get; }
        public string Name { get; }
        public SocketGuild Guild { get; }
        IGuild IGuildChannel.Guild => Guild;

        internal SocketGuildChannel(DiscordSocketClient client, SocketGuild guild, ulong id, string name)
        {
            Client = client; Guild = guild; Id = id; Name = name;
        }

        public override string ToString() { return Name; }
    }

    public class SocketTextChannel : SocketGuildChannel, ISocketMessageChannel
    {
        internal SocketTextChannel(DiscordSocketClient client, SocketGuild guild, ulong id, string name) : base(client, guild, id, name) { }

        public Task<IUserMessage> SendMessageAsync(string text = null, bool isTTS = false, Embed embed = null, MessageComponent components = null, Embed[] embeds = null)
        {
            return Client.SendMessage("message", "channel_id", Id, text, isTTS, embed, components, embeds);
        }
    }

    public class SocketVoiceChannel : SocketGuildChannel, IVoiceChannel
    {
        internal SocketVoiceChannel(DiscordSocketClient client, SocketGuild guild, ulong id, string name) : base(client, guild, id, name) { }

        public Task<IAudioClient> ConnectAsync(bool selfDeaf = false, bool selfMute = false, bool external = false)
        {
            Client.Send(new JObject { ["op"] = "voice_join", ["guild_id"] = Guild.Id.ToString(), ["channel_id"] = Id.ToString(), ["self_deaf"] = selfDeaf, ["self_mute"] = selfMute });
            // Completes as soon as voice_join is written, without waiting for a voice connection,
            // while Discord.Net's ConnectAsync completes only once the voice connection is up.
            IAudioClient audio = new FileAudioClient(bytes =>
            {
                try { Client.Send(new JObject { ["op"] = "voice_leave", ["guild_id"] = Guild.Id.ToString(), ["channel_id"] = Id.ToString(), ["bytes"] = bytes }); }
                catch (InvalidOperationException) { }
            });
            return Task.FromResult(audio);
        }
    }

    public class SocketUser : IUser
    {
        internal readonly DiscordSocketClient Client;
        private readonly string _avatarUrl;
        public ulong Id { get; }
        public string Username { get; }
        public bool IsBot { get; }
        public string Mention => "<@" + Id + ">";

        internal SocketUser(DiscordSocketClient client, ulong id, string username, string avatarUrl, bool isBot)
        {
            Client = client; Id = id; Username = username; _avatarUrl = avatarUrl; IsBot = isBot;
        }

        // "" for a member without an avatar, as the callers compare it with ""
        public string GetAvatarUrl() { return _avatarUrl ?? ""; }

        // A direct message
        public Task<IUserMessage> SendMessageAsync(string text = null, bool isTTS = false, Embed embed = null, MessageComponent components = null, Embed[] embeds = null)
        {
            return Client.SendMessage("dm", "user_id", Id, text, isTTS, embed, components, embeds);
        }

        public override string ToString() { return Username; }
    }

    public class SocketSelfUser : SocketUser
    {
        internal SocketSelfUser(DiscordSocketClient client, ulong id, string username, string avatarUrl) : base(client, id, username, avatarUrl, true) { }
    }

    public class SocketGuildUser : SocketUser, IGuildUser, IVoiceState
    {
        private volatile ulong[] _roleIds = new ulong[0];
        public SocketGuild Guild { get; }
        public IReadOnlyCollection<ulong> RoleIds => _roleIds;
        public SocketVoiceChannel VoiceChannel { get; internal set; }
        IVoiceChannel IVoiceState.VoiceChannel => VoiceChannel;

        internal SocketGuildUser(DiscordSocketClient client, SocketGuild guild, ulong id, string username, string avatarUrl, bool isBot)
            : base(client, id, username, avatarUrl, isBot)
        {
            Guild = guild;
        }

        internal void SetRoles(IEnumerable<ulong> ids) { _roleIds = ids.Distinct().ToArray(); }

        // The member's roles in the cache change when the gateway's member_update arrives
        public Task AddRoleAsync(IRole role)
        {
            Client.Send(new JObject { ["op"] = "add_role", ["guild_id"] = Guild.Id.ToString(), ["user_id"] = Id.ToString(), ["role_id"] = role.Id.ToString() });
            return Task.CompletedTask;
        }
    }

    public abstract class SocketMessage : IMessage
    {
        public ulong Id { get; }
        public string Content { get; }
        public SocketUser Author { get; }
        public ISocketMessageChannel Channel { get; }
        public MessageSource Source { get; }

        internal SocketMessage(ulong id, string content, SocketUser author, ISocketMessageChannel channel, MessageSource source)
        {
            Id = id; Content = content; Author = author; Channel = channel; Source = source;
        }

        public override string ToString() { return Content; }
    }

    public class SocketUserMessage : SocketMessage, IUserMessage
    {
        internal SocketUserMessage(ulong id, string content, SocketUser author, ISocketMessageChannel channel, MessageSource source)
            : base(id, content, author, channel, source) { }
    }

    public abstract class SocketInteraction
    {
        private readonly DiscordSocketClient _client;
        public ulong Id { get; }
        public SocketUser User { get; }
        public ISocketMessageChannel Channel { get; }
        public bool HasResponded { get; private set; }

        internal SocketInteraction(DiscordSocketClient client, ulong id, SocketUser user, ISocketMessageChannel channel)
        {
            _client = client; Id = id; User = user; Channel = channel;
        }

        public Task RespondAsync(string text = null, Embed[] embeds = null, bool isTTS = false, bool ephemeral = false, MessageComponent components = null)
        {
            if (HasResponded)
                throw new InvalidOperationException("Cannot respond to an interaction after it has been responded to.");
            HasResponded = true;
            _client.Send(new JObject
            {
                ["op"] = "interaction_response", ["interaction_id"] = Id.ToString(), ["content"] = text ?? "", ["tts"] = isTTS, ["ephemeral"] = ephemeral,
                ["embeds"] = new JArray((embeds ?? new Embed[0]).Select(e => e.ToJson())), ["components"] = components?.ToJson() ?? new JArray(),
            });
            return Task.CompletedTask;
        }
    }

    public class SocketMessageComponentData
    {
        public string CustomId { get; }
        internal SocketMessageComponentData(string customId) { CustomId = customId; }
    }

    public class SocketMessageComponent : SocketInteraction
    {
        public SocketMessageComponentData Data { get; }

        internal SocketMessageComponent(DiscordSocketClient client, ulong id, SocketUser user, ISocketMessageChannel channel, SocketMessageComponentData data)
            : base(client, id, user, channel)
        {
            Data = data;
        }
    }
}
