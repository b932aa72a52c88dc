// The control panel's spam protection page (cp/spamprotection.shtml): it shows and saves the
// auto-ban list (Data/autobans.txt), the link whitelist (Data/twitch_url_whitelist.txt), the bot
// blacklist (Data/blacklist.txt, ";" before a name keeps that bot from being auto banned) and the
// AntiSpam settings of Config.ini. Every change is written to the audit log.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using AllaVia.Utils;
using AllaVia.Services.Chat.Commands;

namespace AllaVia.Services.WebService
{
    /// <summary>
    /// Fills the spam protection page's placeholders with the current auto bans, link whitelist and
    /// bot blacklist, and applies posted edits back to those shared lists. ReadInformation loads
    /// any list not yet in memory, joins each list one entry per line and HTML-encodes it into the
    /// template. CallPostFunction splits the form body on "&amp;" and turns each posted textarea
    /// into trimmed lines with GrabList. Each list is replaced, saved and written to the audit log
    /// only when its new lines differ in content or order from what is held. The auto ban list is
    /// locked while it is read or replaced; the other two lists are not.
    /// </summary>
    class SpamProtection : PageModule
    {
        // One entry per line, empty lines and "//" comments left out
        static List<string> GetLines(string text)
        {
            // Removing "\r" first handles Windows line endings, so "a\r\n\r\n// note\r\n b "
            // becomes ["a", "b"].
            return text.Replace("\r", "").Split('\n').Select(x => x.Trim()).Where(x => !x.Equals("") && !x.StartsWith("//")).ToList();
        }

        static string BanLine(AutoBanVariable item)
        {
            // Uses the same "message;minutes;response" form that the post handler splits on ";",
            // so a list shown on the page and posted back unchanged compares equal.
            return item.message + ";" + item.minutes + ";" + item.response;
        }

        // Bots first, then the ones kept from auto bans with their ";"
        static IEnumerable<string> GetBlacklist()
        {
            // The order matters because the post handler compares the posted lines to this
            // sequence item by item.
            return Common.Blacklist.Concat(Common.IgnoreWho.Select(x => ";" + x));
        }

        static bool GrabList(string[] postItems, string find, out List<string> lines)
        {
            // Stays null when the field is absent; callers read it only after a true result.
            lines = null;
            if (!WebServer.GrabPostInformation(postItems, find, out string value))
                return false;

            // The value is URL-decoded before splitting, which turns "+" into spaces and "%0A"
            // into the newlines that GrabLines splits on.
            lines = GetLines(WebUtility.UrlDecode(value));
            return true;
        }

        public static void ReadInformation(ref string utfString, string[] urlfragments, bool validCookie, HttpListenerRequest req, HttpListenerResponse resp, string post, WebServer.LoggedInUser user)
        {
            if (!validCookie)
                return;

            // The lists are read by the Twitch bot at its start; read them here when it has not started
            AutoBans.ReadFile();
            if (LinkRestrictions.m_Whitelist == null)
                LinkRestrictions.ReloadWhitelist();
            if (Common.Blacklist.Count == 0 && Common.IgnoreWho.Count == 0)
                Common.LoadBlacklist();

            string autobans;
            lock (AutoBans.List)
            {
                autobans = string.Join("\n", AutoBans.List.Select(BanLine));
            }

            string whitelist = string.Join("\n", LinkRestrictions.m_Whitelist);
            string blacklist = string.Join("\n", GetBlacklist());

            Common.ReplaceString(ref utfString, "%spam_autobans%", WebUtility.HtmlEncode(autobans));
            Common.ReplaceString(ref utfString, "%spam_whitelist%", WebUtility.HtmlEncode(whitelist));
            Common.ReplaceString(ref utfString, "%spam_blacklist%", WebUtility.HtmlEncode(blacklist));
            Common.ReplaceString(ref utfString, "%spam_response_audio_delay%", Config.Read(5, "ResponseAudioDelay", "AntiSpam").ToString());
        }

        public static void CallPostFunction(string path, WebServer.LoggedInUser user, string post, HttpListenerRequest req)
        {
            // Only for signed-in users; the web server hands on no user otherwise
            if (user == null)
                return;

            try
            {
                string[] postItems = post.Split('&');

                // Auto bans: Message ; Minutes ; Text Response
                if (GrabList(postItems, "autobans", out List<string> lines))
                {
                    List<AutoBanVariable> bans = new List<AutoBanVariable>();
                    foreach (var line in lines)
                    {
                        string[] tokens = line.Split(';');
                        // For example, "spam link;10;No links" gives a 10 minute ban with the
                        // response "No links". "spam;5" falls back to "Default Response.", while
                        // "spam;ten" or "spam" alone is skipped. Any text after a third ";" is
                        // dropped.
                        if (tokens.Length < 2 || !int.TryParse(tokens[1].Trim(), out int minutes))
                            continue;

                        bans.Add(new AutoBanVariable(tokens[0], minutes, tokens.Length > 2 ? tokens[2] : "Default Response."));
                    }

                    lock (AutoBans.List)
                    {
                        // Comparing the formatted lines means a page saved without edits causes no
                        // file write and no audit entry.
                        if (!bans.Select(BanLine).SequenceEqual(AutoBans.List.Select(BanLine)))
                        {
                            AutoBans.List.Clear();
                            AutoBans.List.AddRange(bans);
                            AutoBans.SaveToFile();
                            AuditLog.Write(user.username, "Spam Protection", "Updated the auto bans to: " + string.Join(", ", bans.Select(x => x.message)));
                        }
                    }
                }

                // Link whitelist
                if (GrabList(postItems, "whitelist", out lines))
                {
                    // The whitelist may never have been loaded if the page was not opened first,
                    // so an empty list is created here.
                    if (LinkRestrictions.m_Whitelist == null)
                        LinkRestrictions.m_Whitelist = new List<string>();

                    if (!lines.SequenceEqual(LinkRestrictions.m_Whitelist))
                    {
                        LinkRestrictions.m_Whitelist.Clear();
                        LinkRestrictions.m_Whitelist.AddRange(lines);
                        LinkRestrictions.SaveToFile();
                        AuditLog.Write(user.username, "Spam Protection", "Updated the link whitelist to: " + string.Join(", ", lines));
                    }
                }

                // Bot blacklist
                if (GrabList(postItems, "blacklist", out lines) && !lines.SequenceEqual(GetBlacklist()))
                {
                    Common.UpdateBlacklist(lines);
                    Common.LoadBlacklist();
                    AuditLog.Write(user.username, "Spam Protection", "Updated the bot blacklist to: " + string.Join(", ", lines));
                }

                // AntiSpam settings
                if (WebServer.GrabPostInformation(postItems, "ResponseAudioDelay", out _))
                {
                    UpdateConfig(user, postItems, "ResponseAudioDelay", "AntiSpam", "Response Audio Delay");
                    ConsoleCommandsHooks.SaveConfigFile();
                }
            }
            catch (System.Exception e)
            {
                // Only the exception message is logged. Any sections already applied before the
                // failure stay saved.
                Program.PrintToConsole(false, "[WebServer] [Spam Protection] Exception: " + e.Message);
            }
        }
    }
}
