/*
 * Runs a Discord bot that announces stream starts in a configured channel and by direct message,
 * and routes '!'-prefixed or mention-prefixed commands and message-component interactions. The
 * constructor configures the socket client and attaches its handlers before MainAsync logs in and
 * starts, so events raised during startup reach them. BeginStream builds one embed from settings
 * and reuses it for the channel post and for each opted-in user's message. It also stores the
 * thumbnail in the static TwitchThumbnailURL, which GetTwitchThumbRandom extends with a changing
 * query string. ReadyAsync reports the connection to the main form through the UIMainForm
 * singleton.
 */
using Discord;
using Discord.Commands;
using Discord.WebSocket;
using System;
using System.Reflection;
using System.Threading.Tasks;
using AllaVia.Services.Chat;
using AllaVia.Services.Discord;
using AllaVia.Utils;
using AllaVia.Singleton;

namespace AllaVia.Services {
    class DiscordBot {
        private readonly DiscordSocketClient _client;
        private readonly CommandService _commands;

        /// <summary>
        /// This is static, so it is shared by every bot instance. It is empty until BeginStream
        /// stores a thumbnail.
        /// </summary>
        public static string TwitchThumbnailURL = "";

        /// <summary>
        /// Appends "?r=" followed by the day, month, second and a summed number, concatenated with
        /// no separators. Example: day 5, month 3 and second 9 with a sum of 2400 give
        /// "?r=5392400". Two calls therefore usually return different URLs.
        /// </summary>
        public static string GetTwitchThumbRandom() {
            var sum = Utils.Math.Random(0, 150) + Utils.Math.Random(250, 500) + DateTime.Now.Year;

            return TwitchThumbnailURL + string.Format("?r={0}{1}{2}{3}", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Second, sum);
        }

        public Commands DiscordCommands { get; private set; }

        public DiscordBot() {
            // The message-content intent lets the client read message text, which the prefix
            // checks in MessageReceivedAsync rely on.
            var config = new DiscordSocketConfig {
                GatewayIntents = GatewayIntents.Guilds | GatewayIntents.GuildMembers | GatewayIntents.GuildBans | GatewayIntents.GuildEmojis
                    | GatewayIntents.GuildIntegrations | GatewayIntents.GuildWebhooks | GatewayIntents.GuildInvites | GatewayIntents.GuildVoiceStates
                    | GatewayIntents.GuildMessages | GatewayIntents.GuildMessageReactions | GatewayIntents.GuildMessageTyping
                    | GatewayIntents.DirectMessages | GatewayIntents.DirectMessageReactions | GatewayIntents.DirectMessageTyping
                    | GatewayIntents.MessageContent | GatewayIntents.GuildScheduledEvents,
                AlwaysDownloadUsers = true,
                // Caches 100 messages per channel
                MessageCacheSize = 100,
            };

            _client = new DiscordSocketClient(config);
            _client.Log += LogAsync;
            _client.Ready += ReadyAsync;
            _client.MessageReceived += MessageReceivedAsync;
            _client.InteractionCreated += InteractionCreatedAsync;

            _commands = new CommandService();
            _commands.CommandExecuted += CommandExecutedAsync;

            DiscordCommands = new Commands();

            // Both calls run once per bot instance, before any connection is made.
            Chat.DiscordCommands.ConstructAvailableRoles();
            Chat.DiscordCommands.ConstructChatCommands();
        }

        public void Shutdown() {
            _client.Dispose();
        }

        /// <summary>
        /// Blocks until the user lookup finishes. A non-numeric ID, a failed lookup or an unknown
        /// user all return an empty string.
        /// </summary>
        public string GetUserIDAvatar(string discordid) {
            try {
                ulong userid = ulong.Parse(discordid);
                var user = _client.GetUserAsync(userid).GetAwaiter().GetResult();
                if (user != null)
                    return user.GetAvatarUrl();
            }
            catch { }
            return "";
        }

        #region Public Methods

        /// <summary>
        /// The {width} and {height} placeholders in the thumbnail are replaced with values read
        /// from the Discord-StreamAnnounce settings before the URL is stored.
        /// </summary>
        public async Task BeginStream(string title, string thumbnail) {
            Common.ReplaceString(ref thumbnail, "{width}", Config.Read("600", "thumbsize_width", "Discord-StreamAnnounce"));
            Common.ReplaceString(ref thumbnail, "{height}", Config.Read("350", "thumbsize_height", "Discord-StreamAnnounce"));

            TwitchThumbnailURL = thumbnail;

            try {

                // A missing guild or channel makes the calls below throw. The outer catch then
                // reports the message through Program.Error and no messages are sent.
                var guild = _client.GetGuild(Config.Read((ulong)0, "ServerID", "Discord"));
                var channel = guild.GetTextChannel(Config.Read((ulong)0, "ChannelID", "Discord-StreamAnnounce"));
                var embed = new EmbedBuilder {
                    Url = "https://twitch.tv/" + Program.GetTwitchChannel(),
                    Color = new Color(Config.Read(0, "EmbeddColor_Red", "Discord-StreamAnnounce"), Config.Read(255, "EmbeddColor_Green", "Discord-StreamAnnounce"), Config.Read(255, "EmbeddColor_Blue", "Discord-StreamAnnounce")),
                    ImageUrl = GetTwitchThumbRandom(),
                    ThumbnailUrl = Config.Read("ImageSmall", "Discord-StreamAnnounce"),
                    Title = title,
                    Description = Config.Read("Description", "Discord-StreamAnnounce"),
                };
                await channel.SendMessageAsync("Hey @everyone, " + Program.GetTwitchChannel() + " is now live! Come say hi!", false, embeds: new[] { embed.Build() });

                Program.PrintToConsole(false, string.Format("[Discord] {0} sent the embeded begin stream message!", _client.CurrentUser));
                Program.PrintToConsole(false, "Title: " + title);
                // This generates a fresh URL, so the logged query string can differ from the one
                // sent in the embed.
                Program.PrintToConsole(false, "Thumbnail: " + DiscordBot.GetTwitchThumbRandom());

                // Only users whose DiscordIDEnabled value is exactly "on" get a direct message. A
                // bad ID or a failed send for one user is swallowed, so the loop continues with
                // the next user.
                foreach (var user in WebServer.AvailableUsers) {
                    if (user.GetUserData("DiscordIDEnabled").Value.Equals("on")) {
                        var userdata = user.GetUserData("DiscordID");
                        try {
                            ulong userid = ulong.Parse(userdata.Value);
                            var discorduser = _client.GetUserAsync(userid).GetAwaiter().GetResult();
                            if (discorduser != null)
                                await discorduser.SendMessageAsync(discorduser.Mention + ", " + Program.GetTwitchChannel() + " is now live on Twitch!", false, embeds: new[] { embed.Build() });
                        }
                        catch { }
                    }
                }

            }
            catch (Exception e) {
                Program.Error(e.Message);
            }
        }

        /// <summary>
        /// Returns without connecting when the token setting is empty or ServerID reads as 0. The
        /// login happens before the start, and the command modules are loaded from the entry
        /// assembly afterwards, with no service provider.
        /// </summary>
        public async Task MainAsync() {
            string token = Config.Read("", "Token", "Discord");

            if (token.Equals("")) {
                Program.PrintToConsole(false, "[Discord] Failed to connect to Discord, Token is empty.");
                return;
            }

            if (Config.Read((ulong)0, "ServerID", "Discord").Equals((ulong)0)) {
                Program.PrintToConsole(false, "[Discord] Failed to connect to Discord, ServerID has not been properly applied...");
                return;
            }

            await _client.LoginAsync(TokenType.Bot, token);
            await _client.StartAsync();
            await _commands.AddModulesAsync(Assembly.GetEntryAssembly(), services: null);
        }

        #endregion

        #region Discord Handlers

        /// <summary>
        /// Log output is printed only in debug mode; otherwise every log event is dropped.
        /// </summary>
        private Task LogAsync(LogMessage log) {
            if (Program.IsDebug) {
                Program.PrintToConsole(false, string.Format("=== [Discord::Log::{0}] ===", DateTime.Now));
                Program.PrintToConsole(false, "Source: " + log.Source);
                Program.PrintToConsole(false, string.Format("Severity: {0}", log.Severity));
                if (log.Message != null)
                    Program.PrintToConsole(false, "Message: " + log.Message);
                if (log.Exception != null)
                    Program.PrintToConsole(false, string.Format("Exception:\n{0}", log.Exception));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// GetMainForm must already return the form by the time Ready is raised; otherwise this
        /// call fails on a null form.
        /// </summary>
        private Task ReadyAsync() {
            Program.PrintToConsole(false, string.Format("[Discord] {0} is connected!", _client.CurrentUser));
            AllaVia.Singleton.UIMainForm.GetSingleton().GetMainForm().UpdateSericeStatus(UI.MainForm.ThreadType.Discord, true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Messages are ignored unless a user sends them, they start with '!' or a mention of the
        /// bot, and their author is not a bot. argPos ends just after the prefix: for "!help" it is
        /// 1, so the command text starts at "help".
        /// </summary>
        private async Task MessageReceivedAsync(SocketMessage rawMessage) {
            if (!(rawMessage is SocketUserMessage message))
                return;

            if (message.Source != MessageSource.User)
                return;

            int argPos = 0;
            if (!(message.HasCharPrefix('!', ref argPos) || message.HasMentionPrefix(_client.CurrentUser, ref argPos)) || message.Author.IsBot)
                return;

            var context = new SocketCommandContext(_client, message);
            await _commands.ExecuteAsync(context: context, argPos: argPos, services: null);
        }

        /// <summary>
        /// Only message components such as buttons are handled, routed by their CustomId. Any other
        /// interaction type is ignored. GetReply is not awaited, and the handler always returns a
        /// completed task.
        /// </summary>
        private Task InteractionCreatedAsync(SocketInteraction interaction) {
            if (interaction is SocketMessageComponent component)
                DiscordCommands.GetReply(component.Data.CustomId, interaction);

            return Task.CompletedTask;
        }

        private async Task CommandExecutedAsync(Optional<CommandInfo> command, ICommandContext context, IResult result) {
            if (!command.IsSpecified)
                return;

            if (result.IsSuccess)
                return;

            await context.Channel.SendMessageAsync($"error: {result}");
        }

        #endregion
    }
}
