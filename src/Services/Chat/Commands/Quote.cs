/*
 * Stores chat quotes in the "quotes" file, one per line, and loads them into a static list the
 * first time it is needed. Chat uses 1-based quote numbers, while the list and the id parameters
 * of ModifyQuote and Remove are 0-based. OnCallback lets moderators add or remove quotes, and it
 * shows a numbered or random quote for everyone else and for other arguments. AddNewQuote fills a
 * template from the config, or the quote itself for web adds, with channel, stream and date
 * values. Every change rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AllaVia.Services.WebService;
using AllaVia.Utils;

namespace AllaVia.Services.Chat.Commands
{
    class Quote
    {
        static bool HasReadQuotes = false;
        static List<string> Quotes = new List<string>();

        public static List<string> GetQuotes()
        {
            ReadQuotes();
            return Quotes;
        }

        static void ReadQuotes()
        {
            if (HasReadQuotes)
                return;
            HasReadQuotes = true;

            List<string> lines = FileSystem.ReadFile(FileSystem.FileType.TextType, "quotes", "");

            foreach (var line in lines)
            {
                if (line.Equals(""))
                    continue;
                Quotes.Add(line);
            }
        }

        static void SaveToFile()
        {
            try
            {
                FileSystem.WriteFile(FileSystem.FileType.TextType, "quotes", Quotes.ToArray());
            }
            catch
            {
                // We want to do nothing, when this happens.
            }
        }

        public static void OnCallback(CArguments args)
        {
            ReadQuotes();

            try
            {
                string command = args.GetArg(1);
                string messageString = args.GetArg(2);

                // A non-moderator sending "add" or "remove" falls through to DisplayQuote. There
                // int.Parse throws on the word, the catch below swallows it, and nothing is
                // posted.
                if (command.Equals("add") && args.IsModerator())
                {
                    messageString = args.GetArgC(2);
                    AddNewQuote(messageString, false);
                }
                else if (command.Equals("remove") && args.IsModerator())
                {
                    RemoveQuote(messageString);
                }
                else
                {
                    DisplayQuote(command);
                }
            }
            catch
            {
            }
        }

        public static void AddNewQuote(string quote, bool TroughWeb, string user = "", bool logQoute = true)
        {
            string text = Config.Read("%quote% [%stream_game%] [%date%]", "Syntax", "Quotes");
            // For web adds the quote text itself is the template, so placeholders written into it
            // are still substituted.
            if (TroughWeb)
                text = quote;

            // Substatute the piped text.
            Common.ReplaceString(ref text, "%quote%", quote);
            Common.ReplaceString(ref text, "%stream_user%", Program.GetTwitchChannel());

            if (Program.Bot != null)
            {
                Common.ReplaceString(ref text, "%stream_title%", Program.Bot.TitleText);
                Common.ReplaceString(ref text, "%stream_game%", Program.Bot.CategoryText);
            }

            var _date = DateTime.Now;
            int day = _date.Day;
            int month = _date.Month;
            int year = _date.Year;

            // Day and month are padded to two digits. For example, day 5 of month 3 gives "05/03/"
            // followed by the year.
            string date = day.ToString("D2") + "/" + month.ToString("D2") + "/" + year;

            Common.ReplaceString(ref text, "%date%", date);

            Quotes.Add(text);

            if (Program.Bot != null)
            {
                // With n quotes after the add, GetQuoteNumber(n + 1) clamps n to n - 1, and adding
                // 1 gives n. For example, with 4 quotes the message shows "#4", the new quote.
                int idnum = GetQuoteNumber(Quotes.Count() + 1) + 1;
                Program.Bot.SendChatMessage("Added quote [#" + idnum + "]: " + text);
            }

            SaveToFile();

            if (logQoute)
                AuditLog.Write(user, "Quotes", "Created the quote \"" + text + "\"");
        }

        public static void ModifyQuote(int id, string quote, string user = "")
        {
            try
            {
                string originalQoute = Quotes[id];

                Quotes[id] = quote;
                SaveToFile();

                AuditLog.Write(user, "Quotes", $"Modified the quote ID {id}." +
                    $"<br/>\"{originalQoute}\" was changed to \"{quote}\"");
            }
            catch
            {
            }
        }

        public static void Remove(int id)
        {
            try
            {
                Quotes.RemoveAt(id);
                SaveToFile();
            }
            catch
            {
            }
        }

        static string GetQuoteText(int id)
        {
            return "[#" + (id + 1) + "] " + Quotes[id];
        }

        /// <summary>
        /// Takes a 1-based number: "3" removes list index 2. An empty argument becomes -1, which
        /// yields id -2 and returns. Text that is not a number makes int.Parse throw, and
        /// OnCallback's catch swallows it.
        /// </summary>
        static void RemoveQuote(string quote)
        {
            if (quote.Equals(""))
                quote = "-1";

            int id = int.Parse(quote) - 1;
            if (id < 0)
                return;

            if (id >= Quotes.Count())
                return;

            Program.Bot.SendChatMessage("Removed quote " + Quotes[id]);
            Quotes.RemoveAt(id);
            SaveToFile();
        }

        /// <summary>
        /// Maps a 1-based number to a valid index. -1 picks a random number from 1 up to count.
        /// Out-of-range values are clamped: with 4 quotes, 10 gives index 3 and 0 gives index 0.
        /// </summary>
        static int GetQuoteNumber(int number)
        {
            int count = Quotes.Count();
            if (number == -1)
                number = Utils.Math.Random(1, count);

            return Utils.Math.Clamp(number - 1, 0, count - 1);
        }

        static void DisplayQuote(string quote)
        {
            // The empty check must come first, because with no quotes the clamp range would be 0
            // to -1.
            if (Quotes.Count() == 0)
            {
                Program.Bot.SendChatMessage("We have no quotes :(");
                return;
            }

            if (quote.Equals(""))
                quote = "-1";

            int id = GetQuoteNumber(int.Parse(quote));

            Program.Bot.SendChatMessage(GetQuoteText(id));
        }
    }
}
