/*
 * Keeps a shared list of auto-ban rules read from the "autobans" text file, one
 * "message;minutes;response" rule per line, and times out any chat user whose message contains a
 * rule's text. ReadFile parses only once, because a flag blocks repeated calls. Reload clears that
 * flag and the list and parses again. HasAutoBan and Reload both lock the list, so a scan never
 * sees it half rebuilt. SaveToFile writes the rules back in the same three-field form ReadFile
 * expects.
 */
using System;
using System.Collections.Generic;
using AllaVia.Utils;

namespace AllaVia.Services.Chat.Commands
{
    class AutoBans
    {
        static public List<AutoBanVariable> List = new List<AutoBanVariable>();
        static bool HasReadFile = false;

        public static void ReadFile()
        {
            if (HasReadFile)
                return;
            HasReadFile = true;

            string defaultText = "// Auto Bans!\n" +
                "// If minutes is 0, or lower, then it will permanently ban the user.\n" +
                "// Message ; Minutes ; Text Response\n" +
                "buy followers;0;How about you buy yourself a ban! (Permanently banned for 'Buy Followers')\n";

            List<string> lines = FileSystem.ReadFile(FileSystem.FileType.TextType, "autobans", defaultText);

            foreach (var line in lines)
            {
                if (line.Equals("") || line.StartsWith("//"))
                    continue;

                string[] tokens = line.Split(';');
                string response = "Default Response.";

                // A rule needs a message and an integer minutes field, and the response is
                // optional. For example, "spam;10" gives 10 minutes with "Default Response.",
                // while "spam" or "spam;ten" is reported and skipped.
                if (tokens.Length <= 1 || !int.TryParse(tokens[1], out int minutes))
                {
                    Program.PrintToConsole(false, ">> Failed to read auto ban for [" + line + "]\nMake sure it has at least 3 arguments.");
                    continue;
                }

                if (tokens.Length > 2)
                    response = tokens[2];
                List.Add(new AutoBanVariable(tokens[0], minutes, response));
            }
        }

        public static void SaveToFile()
        {
            try
            {
                List<string> lines = new List<string>();
                foreach (var item in List)
                    lines.Add(item.message + ";" + item.minutes + ";" + item.response);
                FileSystem.WriteFile(FileSystem.FileType.TextType, "autobans", lines);
            }
            catch
            {
                // We want to do nothing, when this happens.
            }
        }

        public static bool HasAutoBan(CArgumentClient user, string msg, bool user_is_immune, TwitchBot client)
        {
            lock (List)
            {
                foreach (AutoBanVariable item in List)
                {
                    // The match ignores case and looks for the rule text anywhere in the message.
                    // Rules are tried in list order, and the first match decides.
                    if(msg.ToLower().Contains(item.message.ToLower()))
                    {
                        // An immune user ends the scan at the first match and the method returns
                        // false, so no later rule is tried for them.
                        if (user_is_immune)
                            break;

                        Program.PrintToConsole(true, ">> Auto Banned " + user.GetUsername() + ". ");
                        Program.PrintToConsole(true, "Message: " + msg + ".\n");

                        client.TimeoutUser(user, item.minutes, true, item.response, true);
                        return true;
                    }
                }
            }
            return false;
        }

        public static void Reload()
        {
            // Reload does nothing until the bot exists.
            if (Program.Bot == null)
                return;

            lock (List)
            {
                HasReadFile = false;
                List.Clear();
                ReadFile();
            }

            Program.PrintToConsole(false, ">> Reloaded Auto Bans");
        }
    }

    /// <summary>
    /// Holds one rule: the text to look for, the timeout minutes passed to TimeoutUser, and the
    /// reason sent with it.
    /// </summary>
    public class AutoBanVariable
    {
        public AutoBanVariable(string message, int minutes, string response)
        {
            this.message = message;
            this.minutes = minutes;
            this.response = response;
        }
        public string message { get; set; }
        public int minutes { get; set; }
        public string response { get; set; }
    }
}
