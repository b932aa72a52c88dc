/*
 * Handles the bot's Discord text commands through Discord.Net's ModuleBase, where Context supplies
 * the guild, channel and user of each command message. Several static lists sit alongside it. One
 * is a registry of callback commands that OnCommandCallback matches exactly against "!"-prefixed
 * message text. Another holds the help entries. A third holds the role mappings that
 * ConstructAvailableRoles reads from the "discord_roles" file. RoleCommand and the default help
 * text both read AvailableRolesList, so that list must be built first for roles to be granted or
 * listed. The music commands first check the MusicPlayer role, then create a new AudioService and
 * pass the guild, channel or voice channel on to it.
 */
using Discord;
using Discord.Audio;
using Discord.Commands;
using Discord.WebSocket;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AllaVia.Services.Discord;
using AllaVia.Utils;
using EnabledInDmAttribute = Discord.Interactions.EnabledInDmAttribute;

namespace AllaVia.Services.Chat
{
    public class DiscordCommands : ModuleBase<SocketCommandContext>
    {
        public delegate Task CommandCallback(DiscordSocketClient Client, ISocketMessageChannel Channel, SocketUser User, SocketUserMessage Message, SocketGuild Guild);
        /// <summary>
        /// Registry searched by OnCommandCallback. A Command value is stored without the leading
        /// "!".
        /// </summary>
        public static List<AvailableDiscordCommands> commands = new List<AvailableDiscordCommands>();
        /// <summary>
        /// Filled by ConstructChatCommands. Here Input holds the command syntax and Role holds a
        /// description, not a Discord role.
        /// </summary>
        public static List<AvailableRoles> AvailableChatCommands = new List<AvailableRoles>();
        public static List<AvailableRoles> AvailableRolesList = new List<AvailableRoles>();

        /// <summary>
        /// Set by SetupService at the start of each music command. Discord.Net builds a module
        /// instance per command, so nothing is carried over in this field.
        /// </summary>
        private AudioService _service;
        
        public class AvailableDiscordCommands
        {
            public CommandCallback CallbackHandler;
            public string Command { get; private set; }
            public string Help { get; private set; }
            public AvailableDiscordCommands(CommandCallback callbackHandler, string command, string help)
            {
                this.CallbackHandler = callbackHandler;
                this.Command = command;
                this.Help = help;
            }

            /// <summary>
            /// A null handler is ignored. Otherwise the returned task is waited on, so the caller
            /// is blocked until the handler finishes.
            /// </summary>
            public void OnCallback(DiscordSocketClient Client, ISocketMessageChannel Channel, SocketUser User, SocketUserMessage Message, SocketGuild Guild)
            {
                if(CallbackHandler == null)
                    return;

                CallbackHandler(Client, Channel, User, Message, Guild).GetAwaiter().GetResult();
            }
        }

        public static void OnCommandCallback(DiscordSocketClient client, SocketUserMessage msg)
        {
            // The guild is null when the message came from a channel that is not a guild channel,
            // such as a DM.
            var guild = (msg.Channel as SocketGuildChannel)?.Guild;
            var channel = msg.Channel;
            var author = msg.Author;

            foreach (var i in commands)
            {
                // The match is exact and case-sensitive. A Command of "stats" matches only
                // "!stats", not "!Stats" or "!stats now". Only the first matching entry runs.
                if (("!" + i.Command).Equals(msg.Content))
                {
                    i.OnCallback(client, channel, author, msg, guild);
                    return;
                }
            }
        }

        public static void ConstructChatCommands()
        {
            // The list is cleared first, so calling this again does not add duplicate entries.
            AvailableChatCommands.Clear();
            AvailableChatCommands.Add(new AvailableRoles("!help", "Shows the available chat commands", ""));
            AvailableChatCommands.Add(new AvailableRoles("!bucket", "Get all there is to know about buckets. Or maybe not.", ""));
            AvailableChatCommands.Add(new AvailableRoles("!role <role>", "Assign yourself to the following role to get access to certain voice and text channels.", ""));
        }

        /// <summary>
        /// A value type, so entries read from the lists are copies.
        /// </summary>
        public struct AvailableRoles
        {
            public string Input { get; set; }
            public string Role { get; set; }
            public string Reply { get; set; }

            public AvailableRoles(string input, string role, string reply)
            {
                this.Input = input;
                this.Role = role;
                this.Reply = reply;
            }
        }

        public static void ConstructAvailableRoles()
        {
            AvailableRolesList.Clear();

            // Each line is "input;role;reply". "gamer;Gamers" maps the input "gamer" to the role
            // "Gamers" with an empty reply. Lines with fewer than two fields are skipped, and
            // fields after the third are ignored.
            var info = FileSystem.ReadFile(FileSystem.FileType.TextType, "discord_roles");
            foreach (var i in info)
            {
                if (!i.Equals("") && !i.StartsWith("//"))
                {
                    var split = i.Split(';');

                    if (split.Length > 1)
                    {
                        string Reply = "";
                        if(split.Length > 2)
                            Reply = split[2];
                        AvailableRolesList.Add(new AvailableRoles(split[0], split[1], Reply));
                    }
                }
            }
        }

        /// <summary>
        /// Linear, exact, case-sensitive search in which the first matching input wins. On a miss
        /// both out values stay empty.
        /// </summary>
        public static bool GetRole(string message, out string RoleResult, out string Response)
        {
            RoleResult = "";
            Response = "";
            foreach (var i in AvailableRolesList)
            {
                if (i.Input.Equals(message))
                {
                    RoleResult = i.Role;
                    Response = i.Reply;
                    return true;
                }
            }
            return false;
        }

        public static void BuildDefaultCommands()
        {
        }

        #region Commands

        #region !role command
        [Command("role")]
        public async Task RoleCommand(string arg)
        {
            var user = Context.User;
            var RoleSet = "";
            string Response;
            // The user's argument is looked up as a role input, not as a Discord role name.
            bool CommandFound = GetRole(arg, out RoleSet, out Response);
            if(!CommandFound)
            {
                await Context.Guild.GetTextChannel(Context.Channel.Id).SendMessageAsync(user.Mention + ", **" + arg + "** is not a valid role option.");
                return;
            }

            // An entry with an empty role field is accepted, but it grants nothing and sends no
            // reply.
            if (RoleSet.Equals(""))
                return;

            // The guild role is found by exact name equal to the mapped role text.
            var Role = Context.Guild.Roles.FirstOrDefault(x => x.Name.ToString() == RoleSet);
            if(Role == null)
            {
                await Context.Guild.GetTextChannel(Context.Channel.Id).SendMessageAsync(user.Mention + ", The role **" + RoleSet + "** does not exist!");
                return;
            }

            await (user as IGuildUser).AddRoleAsync(Role);

            // A custom reply from the roles file replaces the default confirmation message.
            if (Response.Equals(""))
                await Context.Guild.GetTextChannel(Context.Channel.Id).SendMessageAsync(user.Mention + ", you have now been assigned to the **" + RoleSet + "** role!");
            else
                await Context.Guild.GetTextChannel(Context.Channel.Id).SendMessageAsync(user.Mention + ", " + Response);
        }
        #endregion

        #region help command
        void DefaultHelpMessage(ref string output, ref string title)
        {
            string h_twitchcmd = "\u2003\u2003**twitch**";
            string h_roles = "\u2003\u2003**roles**";
            string roles = "";
            foreach (var i in AvailableRolesList)
            {
                roles += "\u2003\u2003\u2003\u2003" + (i.Input + "\n");
            }
            title = "Available Chat Commands";
            output = "**!help _[command]_** - Shows available chat commands, and if command is specified (if valid), it will print information related to the command itself.\n\n" +
                    "\tCommands:\n" +
                    "" + h_twitchcmd + "\n" +
                    h_roles + "\n" +
                    "\n" +
                    "\n" +
                    "Fun Commands:\n" +
                    "\u2003\u2003**!bucket** - Get all there is to know about buckets. Or maybe not.\n" +
                    "\n" +
                    "\n" +
                    "Roles:\n" +
                    "\u2003\u2003**!role _<role>_** - Assign yourself to the following role to get access to certain voice and text channels.\n" +
                    "\u2003\u2003\u2003\u2003Available Roles:\n" +
                    roles
                    ;
        }

        /// <summary>
        /// Known topics are "twitch", "music" and "roles". Any other argument, or none, gives the
        /// default help. The answer is sent as an embed to the user's direct messages, not to the
        /// channel.
        /// </summary>
        [Command("help", RunMode = RunMode.Async), EnabledInDm(true)]
        public async Task HelpCMD(string input = "")
        {
            var reply = "";
            var replyTitle = "";
            if (input.Equals("twitch"))
            {
                TwitchBot.cvars.PrintCommandsToDiscord(ref reply);
                replyTitle = "Available Twitch Chat Commands";
            }
            else if (input.Equals("music"))
            {
                reply = "If you have the role **MusicPlayer**, then you will be able to utilize the !play, !leave and !join commands.\nA specific role is required to prevent spam, or VOD mutes if it plays in the background while streaming.";
                replyTitle = "MusicPlayer Information";
            }
            else if(input.Equals("roles"))
            {
                reply = "With the command **!role**, we can assign new roles to users with ease. If you want to see all available roles, simply write **!help** to see the full list.";
                replyTitle = "Roles Information";
            }

            // This also covers the case where the Twitch commands text comes back empty, which
            // falls back to the default help.
            if(reply.Equals(""))
            {
                DefaultHelpMessage(ref reply, ref replyTitle);
            }

            var builder = new EmbedBuilder()
            {
                Title = replyTitle,
                Description = reply
            };

            await Context.User.SendMessageAsync(embeds: new[] { builder.Build() });
        }
        #endregion

        [Command("ping")]
        public async Task PingCmd()
        {
            // The button's custom id is also its key in the reply registry. AddReply ignores an id
            // that is already there, so repeated pings keep the first registration.
            var reply = "unique-id";
            AllaVia.Program.discordbot.DiscordCommands.AddReply(reply, PingCommand_Reply);
            var built = new ComponentBuilder()
                .WithButton("Free Buckets", reply, ButtonStyle.Primary)
                .Build();

            // If the custom emote text parses, the emote itself is the reply. Otherwise the reply
            // is "pong!". Either way the button is attached.
            if (Emote.TryParse("<:wuffesexcited:981129901975433256>", out var emote))
            {
                await ReplyAsync(string.Format("{0}", emote), components: built);
            }
            else
            {
                await ReplyAsync("pong!", components: built);
            }
        }

        /// <summary>
        /// Runs through the registry when the "Free Buckets" button is clicked. The response task
        /// is not awaited.
        /// </summary>
        private static void PingCommand_Reply(SocketInteraction interaction)
        {
            if (Emote.TryParse("<:wuffesbucket:981129902071885824>", out var emote))
            {
                interaction.RespondAsync(string.Format("{0}", emote));
            }
            else
            {
                interaction.RespondAsync("Pong");
            }
        }

        [Command("bucket", RunMode = RunMode.Async)]
        public async Task BucketCmd()
        {
            var rawReply = "";
            // BucketFacts fills rawReply. "%name%" becomes the caller's mention, and the
            // "melridorBucket" token becomes an emote or is removed.
            Utils.Common.BucketFacts(ref rawReply);

            Utils.Common.ReplaceString(ref rawReply, "%name%", Context.User.Mention);

            if (Emote.TryParse("<:wuffesbucket:981129902071885824>", out var emote))
            {
                Utils.Common.ReplaceString(ref rawReply, "melridorBucket", string.Format("{0}", emote));
            }
            else
            {
                Utils.Common.ReplaceString(ref rawReply, "melridorBucket", "");
            }

            await Context.Guild.GetTextChannel(Context.Channel.Id).SendMessageAsync(rawReply);
        }

        private void SetupService()
        {
            _service = new AudioService();
        }

        /// <summary>
        /// Checks whether the user holds the role by comparing role ids.
        /// </summary>
        private bool CanExecuteCommand(IRole required, IGuildUser user)
        {
            var rolenum = required.Id;

            foreach (var j in user.RoleIds)
            {
                if (j == rolenum)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// If the guild has no role named "MusicPlayer", every user may run the music commands. The
        /// denial message is sent without awaiting it.
        /// </summary>
        private bool CanExecuteMusicBot()
        {
            var role = Context.Guild.Roles.FirstOrDefault(x => x.Name.ToString() == "MusicPlayer");
            if (role != null)
            {
                if (!CanExecuteCommand(role, Context.User as IGuildUser))
                {
                    Context.Guild.GetTextChannel(Context.Channel.Id).SendMessageAsync(Context.User.Mention + ", You don't have the permissions to use this command.");
                    return false;
                }
            }
            return true;
        }

        [Command("join", RunMode = RunMode.Async), EnabledInDm(false)]
        public async Task JoinCmd()
        {
            if (!CanExecuteMusicBot())
                return;

            SetupService();
            // The user is cast to IVoiceState so that the caller's current voice channel can be
            // passed as the channel to join.
            await _service.JoinAudio(Context.Guild, (Context.User as IVoiceState).VoiceChannel);
        }

        [Command("play", RunMode = RunMode.Async), EnabledInDm(false)]
        public async Task PlayCmd([Remainder]string song)
        {
            if (!CanExecuteMusicBot())
                return;

            SetupService();

            // While AudioService.PlayingYouTube is set, a request is queued on the playlist
            // instead of starting playback.
            if (AudioService.PlayingYouTube)
            {
                await _service.AddToPlaylist(song, Context.Channel);
                return;
            }

            await _service.SendAudioAsync(Context.Guild, Context.Channel, song);
        }

        [Command("music", RunMode = RunMode.Async), EnabledInDm(false)]
        public async Task PlayMusicCmd()
        {
            if (!CanExecuteMusicBot())
                return;

            SetupService();

            await _service.PlayMusic(Context.Guild, Context.Channel);
        }

        [Command("leave", RunMode = RunMode.Async), EnabledInDm(false)]
        public async Task LeaveCmd()
        {
            if (!CanExecuteMusicBot())
                return;

            SetupService();
            await _service.LeaveAudio(Context.Guild);
        }
    }
    #endregion
}
