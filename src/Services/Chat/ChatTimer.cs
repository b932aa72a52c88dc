/*
 * Schedules repeating chat messages: a shared static list of timers is loaded from the
 * "twitchchat_timer" text file, and a background thread sends each timer's text through
 * Program.Bot whenever TwitchBot.IsStreaming is true and the timer's delay in seconds has passed
 * since its last send. AddNew, Modify and Remove change that list, and AddNew and Modify also
 * write an audit log entry. After each change, SaveToFile rewrites the whole file. The list and
 * the read-once flag are static, so every ChatTimer instance shares them. Adding, removing,
 * reloading and the send loop run under lock(TimerList).
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AllaVia.Services.WebService;
using AllaVia.Singleton;
using AllaVia.UI;
using AllaVia.Utils;
using static AllaVia.Utils.FileSystem;

namespace AllaVia.Services.Chat
{
    public class ChatTimer
    {
        #region Singleton
        /// <summary>
        /// Shared by every instance and by the timer thread; entries are addressed by their list
        /// index in Remove and Modify.
        /// </summary>
        public static List<ChatTimerType> TimerList = new List<ChatTimerType>();
        /// <summary>
        /// Turns LoadTimerInfo into a one-time read until Reload clears it, so a second ChatTimer
        /// does not load duplicate entries.
        /// </summary>
        static bool HasReadFile = false;

        static string FileName = "twitchchat_timer";
        #endregion

        Thread TimerThread;

        public ChatTimer()
        {
            // Loading happens before the thread starts, so the thread's first pass already sees
            // the file's timers.
            LoadTimerInfo();

            TimerThread = new Thread(new ThreadStart(Thread_Timer));
            TimerThread.Start();
        }

        /// <summary>
        /// This function is used to close the Timer Thread when the application is being closed.
        /// </summary>
        public void CloseTimer()
        {
            TimerThread.Abort();
        }

        /// <summary>
        /// This function will load the timer information from the file on first initialization.
        /// </summary>
        static void LoadTimerInfo()
        {
            // The flag is set before reading, so a second call returns at once even if this read
            // throws part way through.
            if (HasReadFile)
                return;
            HasReadFile = true;

            foreach (var i in FileSystem.ReadFile(FileType.TextType, FileName))
            {
                // Blank lines and lines starting with "//" are treated as comments in the file.
                if (!i.Equals("") && !i.StartsWith("//"))
                {
                    // Each line is "text;delay". "Follow us;120" gives the text "Follow us" with
                    // 120 seconds. "Hello" gives "Hello" with the default of 30. A message
                    // containing ';' keeps only the part before the first semicolon. A non-numeric
                    // delay makes int.Parse throw out of the constructor or out of Reload.
                    string[] tokens = i.Split(';');
                    int delay = 30; // 30 seconds (default)
                    if(tokens.Length > 1) 
                        delay = int.Parse(tokens[1]);
                    TimerList.Add(new ChatTimerType(tokens[0], delay));
                }
            }
        }

        /// <summary>
        /// Saves the current components of the Chat Timer to file.
        /// </summary>
        public static void SaveToFile()
        {
            try
            {
                List<string> TimerListCreate = new List<string>();
                foreach (var i in TimerList)
                {
                    // Writes the same "text;delay" layout that LoadTimerInfo parses.
                    TimerListCreate.Add(string.Format("{0};{1}", i.text, i.delay));
                }
                FileSystem.WriteFile(FileType.TextType, FileName, TimerListCreate);
            }
            catch
            {

            }
        }

        public static void Remove(int id)
        {
            try
            {
                lock (TimerList)
                {
                    // The id is a list index. An out-of-range id throws, the catch ignores it, and
                    // the file is not rewritten.
                    TimerList.RemoveAt(id);
                }
                SaveToFile();
            }
            catch
            {

            }
        }

        public static void AddNew(string text, int delay, string user = "")
        {
            string DelayString = "";
            // DelayString is used only for the audit log text. For example, a delay of 45 gives
            // "45 seconds".
            if (delay < 60)
            {
                DelayString = string.Format("{0} seconds", delay);
            }
            else
            {
                Utils.Common.IntToTimeString(delay, out int minute, out int hours);

                string MinText = "minute";
                if (minute > 1)
                    MinText = "minutes";

                string HoursText = "hour";
                if (hours > 1)
                    HoursText = "hours";

                // The hours part ends with ", " so that the minutes part can be appended after it,
                // giving for instance "1 hour, 2 minutes".
                if (hours > 0)
                {
                    DelayString = string.Format("{0} {1}, ", hours, HoursText);
                }

                if (minute > 0)
                {
                    DelayString += string.Format("{0} {1}", minute, MinText);
                }
            }

            AuditLog.Write(user, "Chat Timers", "Created a new chat timer \"" + text + "\" with <b>" + DelayString + "</b> of delay");

            lock (TimerList)
            {
                TimerList.Add(new ChatTimerType(text, delay));
            }
            SaveToFile();
        }

        public static void Modify(int id, string text, int delay, string user = "")
        {
            try
            {
                string DelayString = "";
                if (delay < 60)
                {
                    DelayString = string.Format("{0} seconds", delay);
                }
                else
                {
                    Utils.Common.IntToTimeString(delay, out int minute, out int hours);

                    string MinText = "minute";
                    if (minute > 1)
                        MinText = "minutes";

                    string HoursText = "hour";
                    if (hours > 1)
                        HoursText = "hours";

                    if (hours > 0)
                    {
                        DelayString = string.Format("{0} {1}, ", hours, HoursText);
                    }

                    if (minute > 0)
                    {
                        DelayString += string.Format("{0} {1}", minute, MinText);
                    }
                }

                // An invalid id throws here, and the catch skips the log and the save. The timer
                // object is changed in place, so the running thread sees the new text and delay on
                // its next pass. Its last-sent time is kept, so a new delay is counted from the
                // previous send.
                var currenttimer = TimerList[id];
                var oldtext = currenttimer.text;

                // Extra names only the fields that actually changed. If neither changed, the log
                // entry just names the timer.
                string Extra = "";
                if (!currenttimer.text.Equals(text))
                {
                    Extra = "<br />Message changed to \"" + text + "\"";
                }
                if (currenttimer.delay != delay)
                {
                    Extra += "<br />Timer Delay changed to <b>" + DelayString + "</b>";
                }

                currenttimer.text = text;
                currenttimer.delay = delay;

                AuditLog.Write(user, "Chat Timers", "Updated the chat timer \"" + oldtext + "\"" + Extra);
                SaveToFile();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reloads the content of chat timers.<br />
        /// This can be called whenever you want to reload the file-content of chat element.
        /// </summary>
        public void Reload()
        {
            // Clearing the flag lets LoadTimerInfo read the file again.
            HasReadFile = false; // Lets the reader function read more times.
            // Holding the lock keeps the timer thread from iterating the list while it is emptied
            // and refilled.
            lock(TimerList)
            {
                TimerList.Clear();
                LoadTimerInfo();
            }
            UIMainForm.GetSingleton().GetMainForm().ConsolePrint(UI.MainForm.ConsolePrintType.PrintTypeDefault, ">> Reloaded Timers", false);
        }

        #region Thread_Timer
        /// <summary>
        /// A seperated thread that allows the chat message to be printed at good timing.
        /// </summary>
        static void Thread_Timer()
        {
            // Polls every 500 ms until the thread is aborted, so sends can land up to about half a
            // second after the delay expires.
            while (true)
            {
                if (TwitchBot.IsStreaming)
                {
                    try
                    {
                        lock (TimerList)
                        {
                            foreach (var i in TimerList)
                            {
                                // The comparison is strict: with a delay of 30, the message goes
                                // out on the first poll after more than 30 seconds. While not
                                // streaming, no time is reset, so every overdue timer sends on the
                                // first poll once streaming starts.
                                if ((DateTime.Now - i.time).TotalSeconds > i.delay)
                                {
                                    Program.Bot.SendChatMessage(i.text);
                                    i.time = DateTime.Now;
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
                Thread.Sleep(500);
            }
        }
        #endregion
    }

    public class ChatTimerType
    {
        /// <summary>
        /// The text that is going to get printed.
        /// </summary>
        public string text { get; set; }
        /// <summary>
        /// Minimum delay in seconds, before the <c>text</c> will get printed again.
        /// </summary>
        public int delay { get; set; }
        /// <summary>
        /// The date of the last message.
        /// </summary>
        public DateTime time { get; set; }

        /// <summary>
        /// The last-sent time starts at creation, so a new timer's first send waits one full delay.
        /// </summary>
        public ChatTimerType(string text, int delay)
        {
            this.text = text;
            this.delay = delay;
            this.time = DateTime.Now;
        }
    }
}
