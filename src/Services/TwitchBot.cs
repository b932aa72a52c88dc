/*
 * The Twitch chat bot. Connect starts a background thread that loads the chat data files (or
 * reloads them on a restart), joins the channel from the TwitchAPI settings and keeps the chat
 * connection up; every chat message goes through the spam rules, the OBS chat box, the point
 * system, the emote pyramid, the custom responses and the chat commands registered in cvars. Subs,
 * gifts, raids and cheers go to the OBS alert box; channel-point redemptions and follows arrive
 * through PubSub. Helix is polled for the stream status, title and game, and the stream going live
 * is announced on Discord.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AllaVia.Services.Chat;
using AllaVia.Services.Chat.Commands;
using AllaVia.Services.Chat.Commands.PointSystem;
using AllaVia.Singleton;
using AllaVia.UI;
using AllaVia.Utils;
using TwitchLib.Api;
using TwitchLib.Client;
using TwitchLib.Client.Events;
using TwitchLib.Client.Models;
using TwitchLib.PubSub;

namespace AllaVia.Services
{
    public class TwitchBot
    {
        public static string twitch_channel = "";
        public static bool IsStreaming = false;

        // Set once the data files have been read; a later Connect (a restart) reloads them instead.
        static bool HasLoadedData = false;
        static ChatTimer chatTimer;

        public string TitleText { get; set; } = "";
        public string CategoryText { get; set; } = "";
        public List<TwitchChatBadges> ChatBadges { get; private set; } = new List<TwitchChatBadges>();

        readonly TwitchClient client = new TwitchClient();
        TwitchAPI api;
        TwitchPubSub pubsub;
        string channelId;
        string accessToken;
        int timeout = 30;
        volatile bool stopped;
        string lastPollError, lastPubSubError;

        // Stream status, title and game are read from Helix this often.
        const int PollSeconds = 10;

        public TwitchBot()
        {
            client.OnJoinedChannel += (s, e) => Guard(() =>
            {
                Program.PrintToConsole(false, "[Twitch] Joined #" + e.Channel);
                SetStatus(true);
            });
            client.OnDisconnected += (s, e) => Guard(() =>
            {
                SetStatus(false);
                if (!stopped)
                    Program.PrintToConsole(true, "[Twitch] Lost the chat connection, reconnecting.");
            });
            client.OnMessageReceived += (s, e) => Guard(() => OnMessage(e.ChatMessage));
            client.OnUserNotice += (s, e) => Guard(() => OnUserNotice(e.UserNotice));
            client.OnUserJoined += (s, e) => Guard(() => AddWatcher(e.Username));
            client.OnUserLeft += (s, e) => Guard(() =>
            {
                lock (Common.WatchersList)
                    Common.WatchersList.Remove(e.Username);
            });
        }

        /// <summary>
        /// Returns at once; the connection is made on a background thread.
        /// </summary>
        public void Connect()
        {
            stopped = false;
            new Thread(Thread_Main) { IsBackground = true, Name = "TwitchBot" }.Start();
        }

        public void Disconnect()
        {
            stopped = true;
            client.Disconnect();
            pubsub?.Disconnect();
            if (HasLoadedData)
                Base.SaveToFile();
            SetStatus(false);
        }

        #region Connection
        void Thread_Main()
        {
            string username = Config.Read("", "BotUsername", "TwitchAPI");
            string auth = Config.Read("", "BotAuth", "TwitchAPI");
            twitch_channel = Config.Read("", "AutoConnect", "TwitchAPI").Trim().TrimStart('#').ToLower();
            string clientId = Config.Read("", "ClientId", "TwitchAPI");
            accessToken = Config.Read("", "AccessToken", "TwitchAPI");
            timeout = Config.Read(30, "Timeout", "TwitchAPI");

            LoadData();

            if (username.Equals("") || auth.Equals("") || twitch_channel.Equals(""))
            {
                Program.PrintToConsole(true, "[Twitch] The bot username, auth key and channel (TwitchAPI settings) must be set.");
                return;
            }

            client.Initialize(new ConnectionCredentials(username, auth), twitch_channel);
            if (!clientId.Equals("") && !accessToken.Equals(""))
                api = new TwitchAPI(clientId, accessToken);
            else
                Program.PrintToConsole(true, "[Twitch] No ClientId/AccessToken: no stream status, alerts from PubSub or title/game changes.");

            DateTime nextChat = DateTime.MinValue, nextPoll = DateTime.MinValue, nextSave = DateTime.Now.AddMinutes(1);
            while (!stopped)
            {
                if (!client.IsConnected && DateTime.Now >= nextChat)
                {
                    try
                    {
                        Program.PrintToConsole(false, "[Twitch] Connecting to the chat of #" + twitch_channel + "...");
                        client.Connect(timeout);
                        if (stopped)
                            client.Disconnect();
                    }
                    catch (Exception ex)
                    {
                        Program.PrintToConsole(true, "[Twitch] Could not connect to the chat: " + ex.Message);
                        nextChat = DateTime.Now.AddSeconds(10);
                    }
                }
                if (api != null && DateTime.Now >= nextPoll && !stopped)
                {
                    PollTwitch();
                    nextPoll = DateTime.Now.AddSeconds(PollSeconds);
                }
                if (DateTime.Now >= nextSave)
                {
                    // The point system saves its players here; its own code saves only on removals.
                    Base.SaveToFile();
                    nextSave = DateTime.Now.AddMinutes(1);
                }
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Reads the chat data files on the first start, and reloads them on a restart.
        /// </summary>
        void LoadData()
        {
            try
            {
                Common.LoadBlacklist();
                LinkRestrictions.ReloadWhitelist();
                if (!HasLoadedData)
                {
                    AutoBans.ReadFile();
                    ResponseCommands.ReadFile();
                    CustomCmds.ReadFile(this);
                    Base.ReadFile();
                    Base.CheckDuels();
                    chatTimer = new ChatTimer();
                    HasLoadedData = true;
                }
                else
                {
                    CustomCmds.Reload();
                    AutoBans.Reload();
                    ResponseCommands.Reload();
                    Boss.Reload();
                    Base.ReloadSystem();
                    chatTimer.Reload();
                }
            }
            catch (Exception ex)
            {
                Program.PrintToConsole(true, "[Twitch] Failed to load the chat data: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the channel id (once, then the badges and PubSub follow), the title, game and the
        /// live state from Helix; the stream going live is announced on Discord.
        /// </summary>
        void PollTwitch()
        {
            try
            {
                if (channelId == null)
                {
                    var user = api.GetUserAsync(twitch_channel).GetAwaiter().GetResult();
                    if (user == null)
                        throw new Exception("Twitch has no channel named " + twitch_channel);
                    channelId = user.Id;
                    LoadBadges();
                    pubsub = new TwitchPubSub();
                    pubsub.ListenToChannelPoints(channelId);
                    pubsub.ListenToFollows(channelId);
                    pubsub.OnRewardRedeemed += (s, e) => Guard(() => WebServer.DisplayCustomAlert(e));
                    pubsub.OnFollow += (s, e) => Guard(() => WebServer.DisplayAlertBoxFollower(e.DisplayName));
                    pubsub.OnListenResponse += (s, e) =>
                    {
                        if (!e.Successful)
                            Program.PrintToConsole(true, "[Twitch] PubSub refused to listen: " + e.Error);
                    };
                }

                if (!pubsub.IsConnected && !stopped)
                {
                    try
                    {
                        pubsub.Connect(accessToken, timeout);
                        lastPubSubError = null;
                    }
                    catch (Exception ex)
                    {
                        // Logged once until it changes; the stream status below is still read.
                        if (ex.Message != lastPubSubError)
                            Program.PrintToConsole(true, "[Twitch] Could not connect to PubSub: " + ex.Message);
                        lastPubSubError = ex.Message;
                    }
                }

                var channel = api.GetChannelAsync(channelId).GetAwaiter().GetResult();
                if (channel != null)
                {
                    TitleText = channel.Title ?? "";
                    CategoryText = channel.GameName ?? "";
                }

                var stream = api.GetStreamAsync(twitch_channel).GetAwaiter().GetResult();
                if (stream != null && !IsStreaming)
                {
                    IsStreaming = true;
                    Program.PrintToConsole(false, "[Twitch] " + twitch_channel + " is now live: " + stream.Title);
                    Program.discordbot?.BeginStream(stream.Title, stream.ThumbnailUrl);
                }
                else if (stream == null && IsStreaming)
                {
                    IsStreaming = false;
                    Program.PrintToConsole(false, "[Twitch] " + twitch_channel + " is now offline.");
                }
                lastPollError = null;
            }
            catch (Exception ex)
            {
                // Logged once until it changes, as the poll repeats every few seconds.
                if (ex.Message != lastPollError)
                    Program.PrintToConsole(true, "[Twitch] Twitch API: " + ex.Message);
                lastPollError = ex.Message;
            }
        }

        /// <summary>
        /// The global badges, with the channel's own versions (subscriber, bits) in their place.
        /// </summary>
        void LoadBadges()
        {
            var sets = new Dictionary<string, Dictionary<string, string>>();
            foreach (var set in api.GetChatBadgesAsync().GetAwaiter().GetResult().Concat(api.GetChatBadgesAsync(channelId).GetAwaiter().GetResult()))
            {
                if (!sets.ContainsKey(set.SetId))
                    sets[set.SetId] = new Dictionary<string, string>();
                foreach (var version in set.Versions)
                    sets[set.SetId][version.Id] = version.ImageUrl1x;
            }
            ChatBadges = sets.Select(s => new TwitchChatBadges { badge_name = s.Key, types = s.Value.ToList() }).ToList();
        }

        static void SetStatus(bool connected)
        {
            try
            {
                UIMainForm.GetSingleton().GetMainForm()?.UpdateSericeStatus(MainForm.ThreadType.Twitch, connected);
            }
            catch (Exception ex)
            {
                Program.PrintToConsole(true, "[Twitch] " + ex.Message);
            }
        }

        /// <summary>
        /// Runs an event handler so that its failure is logged and does not end the connection.
        /// </summary>
        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Program.PrintToConsole(true, "[Twitch] " + ex.Message);
                if (Program.IsDebug)
                    Program.PrintToConsole(false, ex.ToString());
            }
        }
        #endregion

        #region Chat
        void OnMessage(ChatMessage msg)
        {
            var user = new CArgumentClient(msg);
            AddWatcher(msg.Username);

            bool immune = user.IsModerator() || user.IsBroadcaster() || user.IsVIP() || Common.IgnoreWho.Any(w => w.Equals(msg.Username, StringComparison.OrdinalIgnoreCase));
            if (AutoBans.HasAutoBan(user, msg.Message, immune, this))
                return;
            if (!immune && LinkRestrictions.IsRestricted(user, msg.Message))
            {
                TimeoutUser(user, 1, true, "%name%, links are not allowed in this chat.", true);
                return;
            }

            if (msg.Bits > 0)
                WebServer.DisplayAlertBoxBits(msg.DisplayName, msg.Bits, msg.Message);

            if (!Config.Read("", "NoUserDisplay", "TwitchChat").Split(new[] { '\r', '\n', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Any(u => u.Equals(msg.Username, StringComparison.OrdinalIgnoreCase)))
                WebServer.DisplayChatMessage(user, msg.Message, msg.EmoteSet, msg.Badges);

            if (Base.IsEnabled())
                Base.GiveMessagePoints(user);

            EmotePyramid.DoEmoteCheck(user, msg);

            if (ResponseCommands.HasResponse(user, msg.Message))
                return;

            if (msg.Message.StartsWith("!"))
            {
                var args = new CArguments(msg.Message, user);
                var command = cvars.Find(args.GetArg(0));
                if (command != null && (!command.IsModeratorOnly() || args.IsModerator()))
                    command.Run(user, args);
            }
        }

        void OnUserNotice(UserNotice notice)
        {
            switch (notice.MsgId)
            {
                case "sub":
                case "resub":
                    WebServer.DisplayAlertBox(notice.DisplayName, notice.Plan, notice.Message);
                    break;
                case "subgift":
                    WebServer.DisplayAlertBox(notice.DisplayName, notice.Plan, notice.RecipientDisplayName, true);
                    break;
                case "submysterygift":
                    WebServer.DisplayAlertBoxGiftSubCommunity(notice.DisplayName, notice.Plan, notice.MassGiftCount);
                    break;
                case "raid":
                    WebServer.DisplayAlertBoxRaid(notice.DisplayName, notice.ViewerCount);
                    break;
                case "giftpaidupgrade":
                case "anongiftpaidupgrade":
                    WebServer.DisplayAlertBoxContinuedGifted(notice.DisplayName);
                    break;
            }
        }

        /// <summary>
        /// Someone in chat earns watch-time points, unless the blacklist names them.
        /// </summary>
        static void AddWatcher(string username)
        {
            if (Common.Blacklist.Any(b => b.Equals(username, StringComparison.OrdinalIgnoreCase)))
                return;
            lock (Common.WatchersList)
            {
                if (!Common.WatchersList.Contains(username))
                    Common.WatchersList.Add(username);
            }
        }

        /// <summary>
        /// Sends a chat message, with %points%/%point% replaced by the point system's names.
        /// </summary>
        public void SendChatMessage(string text)
        {
            Common.ReplaceString(ref text, "%points%", Config.Read("Points", "PointsName", "PointSystem"));
            Common.ReplaceString(ref text, "%point%", Config.Read("Point", "PointsNameSingle", "PointSystem"));
            try
            {
                client.SendMessage(twitch_channel, text);
                if (Program.IsDebug)
                    Program.PrintToConsole(false, "[Twitch] >> " + text);
            }
            catch (Exception ex)
            {
                Program.PrintToConsole(true, "[Twitch] Could not send \"" + text + "\": " + ex.Message);
            }
        }

        /// <summary>
        /// Times the user out for the minutes given, or bans them when minutes is 0 or less. The
        /// reason (with %name%-style placeholders) goes with it, and to chat when announce is set.
        /// </summary>
        public void TimeoutUser(CArgumentClient user, int minutes, bool announce, string reason, bool log)
        {
            string text = reason;
            Common.ReplaceClientArguments(user, ref text);
            try
            {
                if (minutes <= 0)
                    client.BanUser(twitch_channel, user.GetUsername(), text);
                else
                    client.TimeoutUser(twitch_channel, user.GetUsername(), TimeSpan.FromMinutes(minutes), text);
            }
            catch (Exception ex)
            {
                Program.PrintToConsole(true, "[Twitch] Could not time out " + user.GetUsername() + ": " + ex.Message);
            }
            if (announce)
                SendChatMessage(text);
            if (log)
                Program.PrintToConsole(false, "[Twitch] " + (minutes <= 0 ? "Banned " : "Timed out (" + minutes + " min) ") + user.GetUsername() + ": " + text);
        }

        public void CreateCustomCommand(string name, string help)
        {
            cvars.Register(name, help, CustomCmds.OnCallback, false, true);
        }

        public void RemoveCustomCommand(string name)
        {
            cvars.Unregister(name);
        }

        /// <summary>
        /// Changes the channel's game (by name) and title through Helix; "" leaves a field as it is.
        /// </summary>
        public static async Task UpdateStreamInformationAsyc(string game, string title, string language)
        {
            var bot = Program.Bot;
            if (bot?.api == null || bot.channelId == null)
            {
                Program.PrintToConsole(true, "[Twitch] The stream information can't be changed without a Twitch API connection.");
                return;
            }
            try
            {
                string gameId = null;
                if (!string.IsNullOrEmpty(game))
                {
                    gameId = await bot.api.GetGameIdAsync(game);
                    if (gameId == null)
                        Program.PrintToConsole(true, "[Twitch] Twitch has no game named \"" + game + "\".");
                }
                if (gameId == null && string.IsNullOrEmpty(title) && string.IsNullOrEmpty(language))
                    return;
                await bot.api.ModifyChannelAsync(bot.channelId, string.IsNullOrEmpty(title) ? null : title, gameId, string.IsNullOrEmpty(language) ? null : language);
                Program.PrintToConsole(false, "[Twitch] Updated the stream information.");
            }
            catch (Exception ex)
            {
                Program.PrintToConsole(true, "[Twitch] Could not update the stream information: " + ex.Message);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// The chat commands: the built-in ones, then each custom command of chatcommands.txt.
        /// </summary>
        public static class cvars
        {
            public class ConCommand
            {
                readonly string name, help;
                readonly bool moderatorOnly;
                readonly Action<CArgumentClient, CArguments> callback;
                internal readonly bool custom;

                internal ConCommand(string name, string help, Action<CArgumentClient, CArguments> callback, bool moderatorOnly, bool custom)
                {
                    this.name = name;
                    this.help = help;
                    this.callback = callback;
                    this.moderatorOnly = moderatorOnly;
                    this.custom = custom;
                }

                public string GetName() { return name; }
                public string GetHelp() { return help; }
                public bool IsModeratorOnly() { return moderatorOnly; }
                public void Run(CArgumentClient client, CArguments args) { callback(client, args); }
            }

            static readonly List<ConCommand> Commands = new List<ConCommand>();

            static cvars()
            {
                Register("quote", "Shows a quote: !quote [number]; moderators: !quote add <text>, !quote remove <number>", (c, a) => Quote.OnCallback(a));
                Register("title", "Changes the stream title: !title <text>", ModCommands.OnCallback, true);
                Register("game", "Changes the stream game: !game <name>", ModCommands.OnCallback, true);
                Register("command", "Adds, edits or deletes a chat command: !command add|edit|delete <name> [text]", ModCommands.OnCallback, true);
                Register("points", "Shows your points, or someone else's: !points [user]", Base.OnCallback_Points);
                Register("give", "Gives points to someone: !give <user> <amount>", Base.OnCallback_Give);
                Register("slots", "Wages points on the slot machine: !slots <amount|all>", Base.OnCallback_SlotMachine);
                Register("duel", "Challenges someone to a duel: !duel <user> <amount>", Base.OnCallback_Duel);
                Register("accept", "Accepts a duel challenge", Base.OnCallback_Duel_Accept);
                Register("decline", "Declines a duel challenge", Base.OnCallback_Duel_Decline);
                Register("boss", "Joins the fight against the raid boss", Base.OnCallback_Boss);
                Register("buff", "Buys a buff for the boss fight: !buff <name>", Base.OnCallback_Boss_Buff);
                Register("buffinfo", "Shows what a buff does: !buffinfo <name>", Base.OnCallback_Boss_BuffInfo);
                Register("buffs", "Lists the buffs for the boss fight", Base.OnCallback_Boss_Buffs);
                Register("debuff", "Weakens the raid boss for 500 points", Base.OnCallback_Boss_Debuff);
            }

            public static List<ConCommand> GetConCommands()
            {
                lock (Commands)
                    return new List<ConCommand>(Commands);
            }

            public static ConCommand Find(string name)
            {
                lock (Commands)
                    return Commands.FirstOrDefault(c => c.GetName().Equals(name));
            }

            /// <summary>
            /// Adds a command; a custom command replaces the custom command of the same name.
            /// </summary>
            public static void Register(string name, string help, Action<CArgumentClient, CArguments> callback, bool moderatorOnly = false, bool custom = false)
            {
                lock (Commands)
                {
                    if (custom)
                        Commands.RemoveAll(c => c.custom && c.GetName().Equals(name));
                    Commands.Add(new ConCommand(name, help, callback, moderatorOnly, custom));
                }
            }

            /// <summary>
            /// Removes the custom command of that name (the built-in ones stay).
            /// </summary>
            public static void Unregister(string name)
            {
                lock (Commands)
                    Commands.RemoveAll(c => c.custom && c.GetName().Equals(name));
            }

            /// <summary>
            /// Appends the commands everyone may use, one line each, for a Discord message.
            /// </summary>
            public static void PrintCommandsToDiscord(ref string reply)
            {
                foreach (var c in GetConCommands())
                {
                    if (!c.IsModeratorOnly())
                        reply += "**!" + c.GetName() + "**" + (string.IsNullOrEmpty(c.GetHelp()) ? "" : " - " + c.GetHelp()) + "\n";
                }
            }
        }
        #endregion
    }
}
