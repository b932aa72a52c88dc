/*
 * Decides whether a chat message holds a link to a host outside a whitelist, for users who are
 * neither VIPs nor moderators. The whitelist comes from the "twitch_url_whitelist" file, one host
 * per line, with lines starting "//" skipped. ReloadWhitelist is the only place that creates the
 * list, so it must run before IsRestricted meets a link; otherwise IsURL reads a null list.
 * IsRestricted finds link-like text with a regex and asks IsURL about each match's host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AllaVia.Utils;

namespace AllaVia.Services.Chat.Commands
{
    class LinkRestrictions
    {
        static public List<string> m_Whitelist;
        static bool m_HasReadWhitelist = false;
        public static void ReloadWhitelist()
        {
            // The flag is cleared first so that LoadWhitelist, which returns early once the flag
            // is set, parses the file again.
            m_HasReadWhitelist = false;
            if (m_Whitelist == null)
                m_Whitelist = new List<string>();
            m_Whitelist.Clear();
            LoadWhitelist();    
        }

        private static void LoadWhitelist()
        {
            if (m_HasReadWhitelist)
                return;
            m_HasReadWhitelist = true;

            string message = "twitch.tv\n" +
                "clips.twitch.tv\n";

            List<string> lines = FileSystem.ReadFile(FileSystem.FileType.TextType, "twitch_url_whitelist", message);

            foreach (var line in lines)
            {
                if (line.Equals("") || line.StartsWith("//"))
                    continue;
                m_Whitelist.Add(line);
            }
        }

        public static void SaveToFile()
        {
            try
            {
                FileSystem.WriteFile(FileSystem.FileType.TextType, "twitch_url_whitelist", m_Whitelist.ToArray());
            }
            catch
            {
                // We want to do nothing, when this happens.
            }
        }

        static bool IsURL(string message)
        {
            string text = message.ToLower();
            // Remove the header so we're just left with .com
            Common.ReplaceString(ref text, "https://", "");
            Common.ReplaceString(ref text, "http://", "");
            Common.ReplaceString(ref text, "www.", "");

            // The link's host is a whitelisted one or a subdomain of it
            string host = text.Split('/', '?', '#', ':')[0];
            foreach (string item in m_Whitelist)
                if (host.Equals(item.ToLower()) || host.EndsWith("." + item.ToLower()))
                    return true;  

            return false;
        }

        public static bool IsRestricted(CArgumentClient client, string message)
        {
            if (client.IsVIP())
                return false;

            if (client.IsModerator())
                return false;

            // Perform a full check now, each link on its own
            Regex regex = new Regex(@"[(http(s)?):\/\/(www\.)?a-zA-Z0-9@:%._\+~#=]{2,256}\.[a-z]{2,6}\b([-a-zA-Z0-9@:%_\+.~#?&//=]*)");
            List<Match> matches = regex.Matches(message).Cast<Match>().ToList(); ;

            // One match outside the whitelist restricts the whole message, even when other links
            // in it are allowed.
            foreach (Match m in matches)
            {
                if (!m.Success || IsURL(m.Value))
                    continue;
                return true;
            }

            return false;
        }
    }
}
