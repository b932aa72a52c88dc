/*
 * Manages user-defined chat commands, each made of a name, a response template and a help text.
 * They are stored one per line as "command;response;help" in the "chatcommands" file and kept in a
 * static list. Every change made through AddNew, Modify or Remove updates both the list and the
 * bot's set of registered commands, then rewrites the file, so the three stay in step. OnCallback
 * runs when a registered name is used. It expands placeholders such as %cmd_8ball%, %cmd_bucket%,
 * %watching:…% and %target% in the stored response, then posts the result. Reload unregisters
 * every command, empties the list and reads the file again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AllaVia.Services.WebService;
using AllaVia.Utils;

namespace AllaVia.Services.Chat.Commands
{
    class CustomCmds
    {
        /// <summary>
        /// Set by the first ReadFile call so later calls do nothing. Reload clears it to force a
        /// fresh parse.
        /// </summary>
        static bool HasReadFile = false;
        public static List<CustomVariable> List = new List<CustomVariable>();

        /// <summary>
        /// Appends one line in the same "command;response;help" form that ReadFile splits.
        /// </summary>
        static void AddToDefaultCommands(ref string default_text, string cmd, string resp, string hlp)
        {
            default_text += cmd + ";" + resp + ";" + hlp + "\n";
        }

        public static void ReadFile(TwitchBot bot)
        {
            if (HasReadFile)
                return;
            HasReadFile = true;

            string defaultText = "";

            // Builds the default file text, which FileSystem.ReadFile receives together with the
            // file name.
            AddToDefaultCommands(ref defaultText, "cookie", "NomNom KannaNom", "Cookies!");
            AddToDefaultCommands(ref defaultText, "bucket", "%cmd_bucket%", "Get all there is to know about buckets. Or maybe not.");
            AddToDefaultCommands(ref defaultText, "eightball", "%name%, the 8-ball says... %cmd_8ball%", "8ball will tell you lies");
            AddToDefaultCommands(ref defaultText, "8ball", "%name%, the 8-ball says... %cmd_8ball%", "8ball will tell you lies");
            AddToDefaultCommands(ref defaultText, "hug", "%name% gave %target% a big hug! melridorAYAYA", "Give someone a hug!");
            AddToDefaultCommands(ref defaultText, "so", "Go and check out %target%'s stream over at: twitch.tv/%target% melridorAYAYA", "Shoutout someone!");

            List<string> lines = FileSystem.ReadFile(FileSystem.FileType.TextType, "chatcommands", defaultText);

            foreach (var line in lines)
            {
                if (line.Equals("") || line.StartsWith("//"))
                    continue;

                // A line with no ';' becomes a command whose response is "Default Response." and
                // whose help is empty.
                string[] tokens = line.Split(';');
                string response = "Default Response.";
                string helpmessage = "";

                if (tokens.Length > 1)
                    response = tokens[1];

                if (tokens.Length > 2)
                    helpmessage = tokens[2];

                List.Add(new CustomVariable(tokens[0], response, helpmessage));
                // Each parsed command is also registered with the bot, so the bot can route it
                // back to OnCallback.
                bot.CreateCustomCommand(tokens[0], helpmessage);
            }
        }

        static void SaveToFile()
        {
            try
            {
                List<string> lines = new List<string>();
                foreach (var input in List)
                {
                    lines.Add(input.command + ";" + input.response + ";" + input.help);
                }
                FileSystem.WriteFile(FileSystem.FileType.TextType, "chatcommands", lines);
            }
            catch
            {
                // We want to do nothing, when this happens.
            }
        }

        /// <summary>
        /// The audit entry is written first, then the command is added to the list, registered with
        /// the bot and saved.
        /// </summary>
        public static void AddNew(string command, string response, string helpmsg, string user = "")
        {
            AuditLog.Write(user, "Chat Commands", "Created a new chat command \"" + command + "\"");

            List.Add(new CustomVariable(command, response, helpmsg));
            Program.Bot.CreateCustomCommand(command, helpmsg);
            SaveToFile();
            
        }


        /// <summary>
        /// Returns the index of the first entry whose name matches exactly (case-sensitive), or -1
        /// if none does. Null entries are skipped.
        /// </summary>
        public static int Find(string command)
        {
            for (int i = 0; i < List.Count; i++)
            {
                CustomVariable item = List[i];
                if (item == null)
                    continue;
                if (item.command.Equals(command))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Changes only the response. The name and the current help text are passed through to
        /// Modify unchanged.
        /// </summary>
        public static void CMD_Modify(string command, string response, string user)
        {
            int id =  Find(command);
            if (id == -1)
                return;

            try
            {
                CustomVariable custom = List[id];
                Modify(id, command, response, custom.help, user);
            }
            catch
            {
                // This SHOULD never happen!
                // If it does, just disregard.
            }
        }

        /// <summary>
        /// Nothing is logged when the command is not found, because the early return comes before
        /// the audit write.
        /// </summary>
        public static void CMD_Remove(string command, string user)
        {
            int id = Find(command);
            if (id == -1)
                return;
            Remove(id);
            AuditLog.Write(user, "Chat Commands", "Deleted Chat Command \"" + command + "\"");
        }

        /// <summary>
        /// Each field is compared with its old value before being overwritten, and only the changed
        /// fields are added to the audit entry as "&lt;br /&gt;" lines.
        /// </summary>
        public static void Modify(int id, string command, string response, string helpmsg, string user = "")
        {
            try
            {
                CustomVariable custom = List[id];
                string originalcmd = custom.command;
                string diffLog = "";

                if (!custom.command.Equals(command))
                    diffLog = "<br />Chat Command changed to \"" + command + "\"";

                if (!custom.response.Equals(response))
                    diffLog += "<br />Response changed to \"" + response + "\"";


                if (!custom.help.Equals(helpmsg))
                    diffLog += "<br />Help Message changed to \"" + helpmsg + "\"";

                custom.command = command;
                custom.response = response;
                custom.help = helpmsg;

                AuditLog.Write(user, "Chat Commands", "Updated the chat command \"" + originalcmd + "\"" + diffLog);


                // The old name is unregistered before the new one is registered, so renaming "hug"
                // to "hugs" leaves only "hugs" on the bot.
                Program.Bot.RemoveCustomCommand(originalcmd);
                Program.Bot.CreateCustomCommand(command, helpmsg);
                SaveToFile();
            }
            catch
            {
            }
        }

        /// <summary>
        /// An id outside the list throws on List[id] before anything is changed, and the catch
        /// swallows it.
        /// </summary>
        public static void Remove(int id)
        {
            try
            {
                CustomVariable custom = List[id];
                Program.Bot.RemoveCustomCommand(custom.command);
                List.RemoveAt(id);

                SaveToFile();
            }
            catch
            {
                // This SHOULD never happen!
                // If it does, just disregard.
            }
        }

        public static void Reload()
        {
            if (Program.Bot == null)
                return;

            // Clearing the flag is required; without it the ReadFile call below would return at
            // once and leave the list empty.
            HasReadFile = false;

            lock (List)
            {
                // Unregistering every current name first keeps the bot's commands equal to what
                // the file yields after the reload.
                foreach (var item in List)
                    Program.Bot.RemoveCustomCommand(item.command);
                List.Clear();
                ReadFile(Program.Bot);
            }

            Program.PrintToConsole(false, ">> Reloaded Custom Commands");
        }

        /// <summary>
        /// Formats with two decimals in the current culture. For example, 1.0424 becomes "1.04" and
        /// 25.0169 becomes "25.02".
        /// </summary>
        public static string FormatWatching(double span)
        {
            return $"{span:0.00}";
        }

        public static void OnCallback(CArgumentClient user, CArguments args)
        {
            foreach (CustomVariable item in List)
            {
                // The loop has no break, so every entry sharing the invoked name posts its own
                // message.
                if (item.command.Equals(args.GetArg(0)))
                {
                    string text = item.response;
                    string token1 = args.GetArg(1);

                    // Each generated placeholder is computed only when the template contains it,
                    // so the 8-ball and bucket texts are not produced for every command.
                    if (text.Contains("%cmd_8ball%"))
                    {
                        string outstring = "";
                        EightBall.Get8Ball(ref outstring);
                        Common.ReplaceString(ref text, "%cmd_8ball%", outstring);
                    }

                    if (text.Contains("%cmd_bucket%"))
                    {
                        string outstring = "";
                        Common.BucketFacts(ref outstring, token1, user.IsBroadcaster());
                        Common.ReplaceString(ref text, "%cmd_bucket%", outstring);
                    }

                    if (text.Contains("%watching:"))
                    {
                        // Every unit is the total time, not a remainder. For example, 90061
                        // seconds gives %watching:days% "1.04" and %watching:hours% "25.02".
                        var ts = TimeSpan.FromSeconds(Chat.Commands.PointSystem.Base.GetPlayer(user).GetTimeSpent());
                        Common.ReplaceString(ref text, "%watching:days%", FormatWatching(ts.TotalDays));
                        Common.ReplaceString(ref text, "%watching:hours%", FormatWatching(ts.TotalHours));
                        Common.ReplaceString(ref text, "%watching:minutes%", FormatWatching(ts.TotalMinutes));
                        Common.ReplaceString(ref text, "%watching:seconds%", FormatWatching(ts.TotalSeconds));
                        Common.ReplaceString(ref text, "%watching:milliseconds%", FormatWatching(ts.TotalMilliseconds));
                    }

                    Common.ReplaceString(ref text, "%target%", token1);
                    Common.ReplaceClientArguments(user, ref text);

                    Program.Bot.SendChatMessage(text);
                }
            }
        }


        public class CustomVariable
        {
            public CustomVariable(string command, string response, string help)
            {
                this.command = command;
                this.response = response;
                this.help = help;
            }

            public string command { get; set; }
            public string response { get; set; }
            public string help { get; set; }
        }
    }
}
