/*
 * Keeps the blacklist file's entries in shared static lists. LoadBlacklist empties Blacklist and
 * IgnoreWho, then reads the file and skips blank lines and lines starting with //. Entries
 * starting with ";" go into IgnoreWho with every ";" removed, and the rest go into Blacklist. The
 * two UpdateBlacklist overloads write a given list back to the same file. WatchersList is not
 * touched here.
 */
using System.Collections.Generic;
using static AllaVia.Utils.FileSystem;

namespace AllaVia.Utils
{
    partial class Common
    {
        public static List<string> WatchersList = new List<string>();
        public static List<string> Blacklist = new List<string>();
        public static List<string> IgnoreWho = new List<string>();

        public static void UpdateBlacklist(List<string> list)
        {
            // Any failed write is swallowed, so the caller gets no sign of it.
            try
            {
                WriteFile(FileType.TextType, "blacklist", list.ToArray());
            }
            catch
            {
            }
        }

        public static void UpdateBlacklist(string[] list)
        {
            try
            {
                WriteFile(FileType.TextType, "blacklist", list);
            }
            catch
            {
            }
        }

        public static void LoadBlacklist()
        {
            Blacklist.Clear();
            IgnoreWho.Clear();
            string comment = "// These will not show up on \"who\" and [Watchers: X]\n// Also known as bots\n// If the first string contains \";\" then the said bot won't be auto banned if it shows up.\n";
            var info = ReadFile(FileType.TextType, "blacklist", comment);
            foreach (var i in info)
            {
                if (!i.Equals("") && !i.StartsWith("//"))
                {
                    if(i.StartsWith(";"))
                        IgnoreWho.Add(i.Replace(";", ""));
                    else
                        Blacklist.Add(i);
                }
            }
        }
    }
}
