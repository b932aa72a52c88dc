/*
 * Runs an HttpListener web server that serves pages from the web folder, a control panel behind a
 * cookie login, and polling endpoints that hand out queued chat messages, alerts and a subathon
 * countdown. The constructor loads saved users, subathon data, chat styles and the audit log
 * before StartServer registers the page callbacks and starts RequestLoopAsync, which handles one
 * request at a time through HandleIncomingConnections. Chat and alert producers run on new threads
 * and append to shared static lists under locks, and each poll of /chatlog or /alertbox removes
 * the oldest entry, at most once every 350 ms. A login stores a random token per user, and later
 * requests count as logged in only with both cookies, a matching token and the same client
 * address. Pages are plain files whose placeholders are replaced, and SHTML callbacks fill in the
 * rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

// System.Runtime is used for the system of saving/loading users
using System.Runtime.Serialization.Formatters.Binary;
using AllaVia.UI;
using AllaVia.Utils;
using AllaVia.Services.WebService;
using static AllaVia.Services.WebService.SHTMLSystem;
using TwitchLib.PubSub.Events;
using TwitchLib.Client.Enums;
using TwitchLib.Client.Models;
using AllaVia.Services.Audio;
using AllaVia.Singleton;

namespace AllaVia.Services
{
    /// <summary>
    /// Mixes per-instance state (prefixes, poll timers, external address) with static state shared
    /// by every caller (users, queues, session tokens, subathon data, the listener itself), so a
    /// second instance would replace the first one's listener in StartServer.
    /// </summary>
    public class WebServer
    {
        #region Constructors
        #region Public Constructor
        /// <summary>
        /// The order is needed: the prefix must be in httpprefixes before StartServer copies it
        /// into the listener, and the saved data is loaded first so the earliest requests already
        /// see users and chat styles. The constructor then blocks until the external address lookup
        /// finishes.
        /// </summary>
        public WebServer(int port)
        {
            server_port = port;

            // Add ports to listen (allows http://192.168.X.X:8080)
            AddListenerPort("http://*:%port%/", port);

            Program.PrintToConsole(false, "[WebServer] Listening for connections from:");
            // Lists every registered prefix; the constructor adds exactly one.
            foreach (string str in httpprefixes)
            {
                Program.PrintToConsole(false, "\t" + str);
            }


            // News posts are set up before StartServer registers NewsPosts.ReadInformation_Public
            // as the callback for the index and news pages.
            WebService.NewsPosts.SetupNewsPosts();

            // Each loader falls back to an empty default when its file is missing, empty or
            // unreadable, so a first run starts with no users, a fresh subathon and no chat
            // styles.
            LoadUsers();
            LoadSavedSubathonData();
            LoadChatStyles();
            AuditLog.Load();

            // From here the request loop is already running, so requests may be handled while the
            // rest of the constructor still runs.
            StartServer();

            // These start times are what CanGrabLog and the subathon tick compare against, so the
            // first chat or alert entry can be handed out 350 ms after construction.
            SubathonDateTime = DateTime.Now;
            AlertBoxTimer = DateTime.Now;
            ChatLogTimer = DateTime.Now;

            Program.PrintToConsole(false, "[WebServer] Available OBS Browser URLs: ");
            // Result on the next lines blocks until the lookup task has completed.
            Task<IPAddress> t = GetExternalIpAddress();
            GetExternalIpAddress().Wait();
            // A null result (request failed or the reply was not an address) falls back to
            // loopback, so the printed and applied URLs then use 127.0.0.1.
            IPAddress address = t.Result ?? IPAddress.Loopback;

            // Each page is printed twice: once with the LAN address of the outgoing interface and
            // once with the public address.
            Program.PrintToConsole(false, $"http://{WebServer.GetLocalIP()}:{port}/chat");
            Program.PrintToConsole(false, $"http://{address}:{port}/chat");
            Program.PrintToConsole(false, $"http://{WebServer.GetLocalIP()}:{port}/alert");
            Program.PrintToConsole(false, $"http://{address}:{port}/alert");

            // Only the public-address URLs are handed to the main form.
            MainForm.OBSBrowserData data = new MainForm.OBSBrowserData();

            data.chatbox = $"http://{address}:{port}/chat";
            data.alertbox = $"http://{address}:{port}/alert";

            UIMainForm.GetSingleton().GetMainForm().ApplyOBSBrowserInfo(data);

            // Cached for GetExternalIP; it stays null until the constructor reaches this point.
            _externalIpString = address.ToString();
        }
        #endregion

        #region Static - Load and Save

        /// <summary>
        /// Static, so Shutdown and RequestLoopAsync act on whichever listener StartServer created
        /// last.
        /// </summary>
        private static HttpListener listener;
        /// <summary>
        /// GetControlPanelURL reads index 0, so at least one prefix must have been added before it
        /// is called.
        /// </summary>
        private List<string> httpprefixes = new List<string>();

        #endregion

        #endregion

        #region Public  - Methods

        /// <summary>
        /// Asks a public echo service for the caller's public address as plain text, trims
        /// whitespace and line breaks from the reply and parses it. Any network error, timeout or
        /// unparsable reply gives null, never an exception, so callers must handle null.
        /// </summary>
        public static async Task<IPAddress> GetExternalIpAddress()
        {
            try
            {
                bool parsed = IPAddress.TryParse((await new HttpClient().GetStringAsync("http://icanhazip.com")).Replace("\\r\\n", "").Replace("\\n", "").Trim(), out IPAddress address);

                return (parsed) ? address : null;
            }
            catch
            {
                return null;
            }
        }

        #region Load/Save Users

        /// <summary>
        /// Reads the user list with BinaryFormatter. OpenOrCreate creates an empty file on first
        /// run; a zero-length file skips deserialization, so AvailableUsers keeps its current
        /// (initially empty) list. Any read or format error is printed and the method carries on
        /// with whatever list it already had.
        /// </summary>
        public static void LoadUsers()
        {
            var formatter = new BinaryFormatter();
            FileStream stream = null;
            try
            {
                // Grab saved data
                stream = new FileStream(userdata_saveloc, FileMode.OpenOrCreate, FileAccess.Read);
                if (stream.Length > 0)
                {
                    AvailableUsers = (List<LoggedInUser>)formatter.Deserialize(stream);
                }
            }
            catch
            {
                Program.PrintToConsole(false, $"[WebServer] Failed to read userdata file at the destination: [{userdata_saveloc}].");
            }
            finally
            {
                if(stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }
            // A stored list that deserializes to null is replaced by an empty one, so later code
            // can enumerate AvailableUsers without null checks.
            if (AvailableUsers == null)
            {
                AvailableUsers = new List<LoggedInUser>();
            }
            else
            {
                // Return all to default
                foreach (var user in AvailableUsers)
                {
                    // Login state is not carried across restarts: every loaded user starts logged
                    // out with no bound address, and LastOnline is set to now so AutoLogoutUsers
                    // does not act on them at once.
                    user.ResetInfo();
                }
            }
            // DefaultUserData is what LoggedInUser.GetUserData returns for an unknown name, so it
            // is set to empty strings here.
            DefaultUserData.Name = "";
            DefaultUserData.Value = "";
        }

        // Save users to binary
        public static void SaveUsers()
        {
            // File.Create replaces the whole file, so every call writes the full list again;
            // errors are printed and not rethrown. IsLoggedIn and hostlocation are written too,
            // but LoadUsers resets them on the next start.
            var formatter = new BinaryFormatter();
            FileStream stream = null;
            try
            {
                stream = File.Create(userdata_saveloc);
                formatter.Serialize(stream, AvailableUsers);
            }
            catch
            {
                Program.PrintToConsole(false, $"[WebServer] Failed to save to userdata file at the destination: [{userdata_saveloc}].");
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }

        }

        #endregion
        #region Alert Box saving/loading
        /// <summary>
        /// Same load pattern as LoadUsers: an empty or unreadable file leaves MySubaton as it was,
        /// and a null result is replaced by a new SubathonData whose timer comes from the Subathon
        /// config.
        /// </summary>
        public static void LoadSavedSubathonData()
        {
            var formatter = new BinaryFormatter();
            FileStream stream = null;
            try
            {
                // Grab saved data
                stream = new FileStream(subathon_dataloc, FileMode.OpenOrCreate, FileAccess.Read);
                if (stream.Length > 0)
                {
                    MySubaton = (SubathonData)formatter.Deserialize(stream);
                }
            }
            catch
            {
                Program.PrintToConsole(false, $"[WebServer] Failed to read file at the destination: [{subathon_dataloc}].");
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }
            if (MySubaton == null)
            {
                MySubaton = new SubathonData();
            }
        }
        /// <summary>
        /// Writes nothing itself: it pulls the next save deadline to one second from now, and
        /// RequestLoopAsync performs the save once that deadline has passed. For example, a call at
        /// 12:00:00 leads to a save on the first loop pass after 12:00:01, which then pushes the
        /// next deadline five minutes ahead.
        /// </summary>
        public static void TrySaveSubathonData()
        {
            MySubathonSaveTime = DateTime.Now + TimeSpan.FromSeconds(1);
        }
        /// <summary>
        /// Overwrites subathon.dat with the current object; called from RequestLoopAsync when the
        /// save deadline passes.
        /// </summary>
        public static void SaveSubathonData()
        {
            var formatter = new BinaryFormatter();
            FileStream stream = null;
            try
            {
                stream = File.Create(subathon_dataloc);
                formatter.Serialize(stream, MySubaton);
            }
            catch
            {
                Program.PrintToConsole(false, $"[WebServer] Failed to save subathon data at the destination: [{subathon_dataloc}].");
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }
        }
        #endregion

        #region Chat Handling
        /// <summary>
        /// Returns the StyleClass of the first style with non-empty CSS whose Users list holds the
        /// exact, case-sensitive username, or "" when none matches. Styles with empty CSS are
        /// skipped here just as they are skipped when the stylesheet is built, so a user is never
        /// given a class that has no rules. For example, with styles "a" (CSS empty, users [x]) and
        /// "b" (CSS set, users [x]), user x gets "b".
        /// </summary>
        public static void GetUserChatStyle(string username, out string chatStyle)
        {
            chatStyle = "";
            foreach(var style in m_ChatBoxStyles) 
            {
                if (!string.IsNullOrEmpty(style.CSS))
                {
                    foreach(var user in style.Users)
                    {
                        if (user.Equals(username))
                        {
                            chatStyle = style.StyleClass;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the text that /chatlog later sends for one message and queues it. Emotes may be
        /// null, but badges is read without a null check, so a null list ends in the catch and the
        /// message is not queued. Any exception is printed and the message is dropped.
        /// </summary>
        public static void SendChatMessage(CArgumentClient client, string message, EmoteSet emotes, List<KeyValuePair<string, string>> badges)
        {
            try
            {
                string chatStyle = "";
                GetUserChatStyle(client.GetUsername(), out chatStyle);
                string emo = "";

                if (emotes != null)
                {
                    // The counter only decides where separators go, so two emotes become
                    // "a,u1;b,u2" with no trailing ";".
                    int i = 0;
                    foreach (Emote emote in emotes.Emotes)
                    {
                        if (i > 0)
                        {
                            emo += ";";
                        }
                        emo += emote.Name + "," + emote.ImageUrl;
                        i++;
                    }
                }

                string badge = "";
                // Each Twitch badge is a set name and version; it is looked up first by name in
                // the bot's badge list, then by version within that badge's types, and each match
                // adds that type's value. For example, a badge ("subscriber","12") adds the value
                // stored under key "12" of the "subscriber" entry, and unmatched badges add
                // nothing.
                for (int i = 0; i < badges.Count; i++)
                {
                    var badge_twitch = badges[i];
                    foreach (TwitchChatBadges badge_list_all in Program.Bot.ChatBadges)
                    {
                        if (badge_twitch.Key.Equals(badge_list_all.badge_name))
                        {
                            foreach (KeyValuePair<string, string> badge_type in badge_list_all.types)
                            {
                                if (badge_twitch.Value.Equals(badge_type.Key))
                                {
                                    // Joins the values with ";" without a leading separator, as
                                    // the emote string does.
                                    if (string.IsNullOrEmpty(badge))
                                    {
                                        badge = badge_type.Value;
                                    }
                                    else
                                    {
                                        badge += ";" + badge_type.Value;
                                    }
                                }
                            }
                        }
                    }
                }

                // The list is appended to from producer threads while the request handler removes
                // from it, so both sides lock the list itself.
                lock (m_TodaysChatLog)
                {
                    m_TodaysChatLog.Add(new Logger.Chat(client, message, emo, badge, chatStyle));
                }
            }
            catch(Exception ex)
            {
                Program.PrintToConsole(true, "Failed to save the chat message.");
                Program.PrintToConsole(false, $" Exception Error: {ex}");
            }
        }

        /// <summary>
        /// Runs the formatting on a new thread so the chat client's event handler returns at once;
        /// messages from separate threads are queued in whatever order their threads take the lock.
        /// </summary>
        public static void DisplayChatMessage(CArgumentClient client, string message, EmoteSet emotes, List<KeyValuePair<string, string>> badges)
        {
            Thread thread_runnning = new Thread
                (
                    ()=>
                    {
                        WebServer.SendChatMessage(client, message, emotes, badges);
                    }
                );
            thread_runnning.Start();
        }
        #endregion
        #region Alert Box Handling

        /// <summary>
        /// Default alert templates used when no text is configured. "%bits%" is replaced in
        /// SendDisplayAlertBox, while "%msg%" is left in the text. Gifted wording exists only for
        /// the three tiers, and None or any other value gives "".
        /// </summary>
        public static string GrabDefaultAlertMessage(AlertBoxValue alert, bool gifted)
        {
            switch(alert)
            {
                case AlertBoxValue.Follower: return ("is now following!");
                case AlertBoxValue.Bits: return ("cheered! x%bits%");
                case AlertBoxValue.Raid: return ("Raided with %msg% viewers!");
                case AlertBoxValue.TwitchPrime: return ("Subscribed with a Twitch Prime!");
                case AlertBoxValue.TwitchTier1:
                    if (gifted)
                        return ("gifted %msg% a Tier 1 subscription!");
                    return ("is now a Tier 1 subscriber!");
                case AlertBoxValue.TwitchTier2:
                    if (gifted)
                        return ("gifted %msg% a Tier 2 subscription!");
                    return ("is now a Tier 2 subscriber!");
                case AlertBoxValue.TwitchTier3:
                    if (gifted)
                        return ("gifted %msg% a Tier 3 subscription!");
                    return ("is now a Tier 3 subscriber!");
                case AlertBoxValue.GiftedContinued: return ("has continued their gifted subscription!");
                case AlertBoxValue.GiftedCommunityTier1: return ("has gifted %msg% Tier 1 subscriptions to the community!");
                case AlertBoxValue.GiftedCommunityTier2: return ("has gifted %msg% Tier 2 subscriptions to the community!");
                case AlertBoxValue.GiftedCommunityTier3: return ("has gifted %msg% Tier 3 subscriptions to the community!");
            }
            return "";
        }

        /// <summary>
        /// Reads every setting of one alert from the WebServer config section, with keys built from
        /// the enum name, for example "Default_Alert_Bits_Volume". The volume is stored as 0 to 100
        /// and returned as a fraction, so the default 80 becomes 0.8. The defaults are the example
        /// image, no sound, a 2.5 second display and the templates from GrabDefaultAlertMessage.
        /// </summary>
        public static void GetAlertConfigInfo(AlertBoxValue alert, out string img, out string snd, out string output, out string output_gifted, out float snd_vol, out float alert_time)
        {
            img = Config.Read("assets/alert/example.webp", $"Default_Alert_{alert}_Img", "WebServer");
            snd = Config.Read("", $"Default_Alert_{alert}_Snd", "WebServer");
            int con_vol = Config.Read(80, $"Default_Alert_{alert}_Volume", "WebServer");
            snd_vol = con_vol / 100f;
            alert_time = Config.Read(2.5f, $"Default_Alert_{alert}_Time", "WebServer");
            output = Config.Read(GrabDefaultAlertMessage(alert, false), $"Default_Alert_{alert}_Text", "WebServer");
            output_gifted = Config.Read(GrabDefaultAlertMessage(alert, true), $"Default_Alert_{alert}_TextGift", "WebServer");

        }

        // Used for single small displays
        public static void SendDisplayAlertBox(AlertBoxValue alert, string display_name, string message, bool gifted = false)
        {
            string img;
            string snd;
            string output;
            string output_gifted;
            float snd_vol;
            float alert_time;

            // Both normal and gifted text are read for every alert; only the tier cases below use
            // the gifted one.
            GetAlertConfigInfo(alert, out img, out snd, out output, out output_gifted, out snd_vol, out alert_time);

            switch(alert)
            {
                case AlertBoxValue.Bits:
                    {
                        // Bits messages arrive as "count|text" from DisplayAlertBoxBits and
                        // TestAlertBox; splitting into at most two parts keeps any later '|' in
                        // the text, so "100|hi|there" gives "100" and "hi|there". A Bits message
                        // with no '|' has no second part, and reading split[1] then throws on the
                        // alert thread.
                        string[] split = message.Split(new char[] { '|' }, 2);
                        output = output.Replace("%bits%", split[0]);
                        message = split[1];
                        break;
                    }
                case AlertBoxValue.TwitchTier1:
                case AlertBoxValue.TwitchTier2:
                case AlertBoxValue.TwitchTier3:
                    // Only subscription tiers have a gifted variant; for every other alert the
                    // gifted text is read and ignored.
                    if (gifted)
                    {
                        output = output_gifted;
                    }
                    break;
            }

            // The request handler removes from this list under the same lock; the entry keeps
            // everything /alertbox sends, so config changes made later do not alter alerts already
            // queued.
            lock (m_TodaysAlertLog)
            {
                m_TodaysAlertLog.Add(new Logger.AlertBox(display_name, message, output, snd, img, snd_vol, alert_time));
            }
        }

        /// <summary>
        /// Maps the subscription plan to an alert type; a plan not listed stays None, whose text is
        /// "" unless configured. Subathon time is added for every plan, Prime included, whenever
        /// the Subathon section is enabled, independently of the alert thread.
        /// </summary>
        public static void DisplayAlertBox(string display_name, SubscriptionPlan subscriptionPlan, string resubMessage, bool gifted = false)
        {
            AlertBoxValue alert = AlertBoxValue.None;
            switch (subscriptionPlan)
            {
                case SubscriptionPlan.Prime: alert = AlertBoxValue.TwitchPrime; break;
                case SubscriptionPlan.Tier1: alert = AlertBoxValue.TwitchTier1; break;
                case SubscriptionPlan.Tier2: alert = AlertBoxValue.TwitchTier2; break;
                case SubscriptionPlan.Tier3: alert = AlertBoxValue.TwitchTier3; break;
            }
            Thread thread_runnning = new Thread
                (
                    () =>
                    {
                        WebServer.SendDisplayAlertBox(alert, display_name, resubMessage, gifted);
                    }
                );
            thread_runnning.Start();
            if(Config.Read(false, "Enabled", "Subathon"))
            {
                SubathonTimeTest(subscriptionPlan);
            }
        }

        /// <summary>
        /// Only prints the redemption fields when debugging; nothing is queued for the alert box.
        /// </summary>
        public static void DisplayCustomAlert(OnRewardRedeemedArgs reward_event)
        {
            if (Program.IsDebug)
            {
                Program.PrintToConsole(false, "[Twitch API] >> Points Redeemed");
                Program.PrintToConsole(false, "[e.Login] >> " + reward_event.Login);
                Program.PrintToConsole(false, "[e.DisplayName] >> " + reward_event.DisplayName);
                Program.PrintToConsole(false, "[e.Message] >> " + reward_event.Message);
                Program.PrintToConsole(false, $"[e.RewardId] >> {reward_event.RewardId}");
                Program.PrintToConsole(false, "[e.RewardTitle] >> " + reward_event.RewardTitle);
                Program.PrintToConsole(false, "[e.RewardPrompt] >> " + reward_event.RewardPrompt);
                Program.PrintToConsole(false, $"[e.RewardCost] >> {reward_event.RewardCost}");
                Program.PrintToConsole(false, $"[e.RedemptionId] >> {reward_event.RedemptionId}");
                Program.PrintToConsole(false, $"[e.Status] >> " + reward_event.Status);
            }
        }

        /// <summary>
        /// Works out how many seconds a subscription adds to the subathon clock. The Tier1 value
        /// (default 30) applies to every plan unless IncreasePerTier is set, in which case Tier2
        /// and Tier3 read their own keys while Prime and Tier1 keep the Tier1 value. For example,
        /// with IncreasePerTier on and Tier3 set to 90, a Tier 3 sub queues 90.
        /// </summary>
        public static void SubathonTimeTest(SubscriptionPlan subscriptionPlan)
        {
            int SubathonAdd = Config.Read(30, "Tier1", "Subathon");
            if(!Config.Read(false, "IncreasePerTier", "Subathon"))
            {
                SubathonAdd = Config.Read(30, "Tier1", "Subathon");
            }
            else
            switch (subscriptionPlan)
            {
                case SubscriptionPlan.Tier2:
                    SubathonAdd = Config.Read(30, "Tier2", "Subathon");
                    break;
                case SubscriptionPlan.Tier3:
                    SubathonAdd = Config.Read(30, "Tier3", "Subathon");
                    break;
                default:
                    break;
            }
            Thread thread_runnning = new Thread
                (
                    () =>
                    {
                        // The amount is only queued; /subathontimer applies one queued amount per
                        // poll while the clock is running. The lock matches the one the request
                        // handler takes on the same object.
                        lock (MySubaton)
                        {
                            MySubaton.TimerAdd.Add(SubathonAdd);
                        }
                        // Requests a save about a second later instead of writing from this
                        // thread.
                        TrySaveSubathonData();
                    }
                );
            thread_runnning.Start();
        }

        /// <summary>
        /// The viewer count travels in the message field of the alert.
        /// </summary>
        public static void DisplayAlertBoxRaid(string displayName, string msgParamViewerCount)
        {
            Thread thread_runnning = new Thread
                (
                    () =>
                    {
                        WebServer.SendDisplayAlertBox(AlertBoxValue.Raid, displayName, msgParamViewerCount, false);
                    }
                );
            thread_runnning.Start();
           
        }

        /// <summary>
        /// A continued gift carries no message text.
        /// </summary>
        public static void DisplayAlertBoxContinuedGifted(string displayName)
        {
            Thread thread_runnning = new Thread
                (
                    () =>
                    {
                        WebServer.SendDisplayAlertBox(AlertBoxValue.GiftedContinued, displayName, "", false);
                    }
                );

            thread_runnning.Start();
        }

        /// <summary>
        /// The gift count is sent as text in the message field; Prime or any plan not listed leaves
        /// the alert as None.
        /// </summary>
        public static void DisplayAlertBoxGiftSubCommunity(string displayName, SubscriptionPlan msgParamSubPlan, int msgParamMassGiftCount)
        {
            AlertBoxValue alert = AlertBoxValue.None;
            switch (msgParamSubPlan)
            {
                case SubscriptionPlan.Tier1: alert = AlertBoxValue.GiftedCommunityTier1; break;
                case SubscriptionPlan.Tier2: alert = AlertBoxValue.GiftedCommunityTier2; break;
                case SubscriptionPlan.Tier3: alert = AlertBoxValue.GiftedCommunityTier3; break;
            }
            Thread thread_runnning = new Thread
                (
                    () =>
                    {
                        WebServer.SendDisplayAlertBox(alert, displayName, $"{msgParamMassGiftCount}", false);
                    }
                );
            thread_runnning.Start();
          
        }

        public static void DisplayAlertBoxBits(string displayName, int bits, string message)
        {
            Thread thread_runnning = new Thread
                (
                    () =>
                    {
                        // Packs the count and message with '|' so SendDisplayAlertBox can split
                        // them back apart.
                        WebServer.SendDisplayAlertBox(AlertBoxValue.Bits, displayName, $"{bits}|{message}", false);
                    }
                );
            thread_runnning.Start();
            
        }

        internal static void DisplayAlertBoxFollower(string displayName)
        {
            Thread thread_runnning = new Thread
                (
                    () =>
                    {
                        // Followers have no message text.
                        WebServer.SendDisplayAlertBox(AlertBoxValue.Follower, displayName, "", false);
                    }
                );
            thread_runnning.Start();
           
        }

        /// <summary>
        /// Always packs "bits|message", whatever the alert type; only Bits splits it, so testing
        /// any other type shows the packed string, for example "0|hi" as the message of a Follower
        /// test.
        /// </summary>
        internal static void TestAlertBox(AlertBoxValue alert, string displayName, int bits, string message)
        {
            Thread thread_runnning = new Thread
                (
                    () =>
                    {
                        WebServer.SendDisplayAlertBox(alert, displayName, $"{bits}|{message}", false);
                    }
                );
            thread_runnning.Start();
        }
        #endregion

        /// <summary>
        /// Matches stored users case-insensitively, so "Alice" and "alice" find the same account.
        /// "root" is answered by RootAdmin only when no stored user has that name and
        /// DisableRootAdmin is false. Returns null when nothing matches; the username must not be
        /// null, since ToLower is called on it.
        /// </summary>
        public static LoggedInUser GetUser(string username)
        {
            foreach (LoggedInUser user in AvailableUsers)
            {
                if (user.username.ToLower().Equals(username.ToLower()))
                {
                    return user;
                }
            }
            if (!Config.Read(false, "DisableRootAdmin", "WebServer"))
            {
                if (username.ToLower().Equals("root"))
                {
                    return RootAdmin;
                }
            }
            return null;
        }

        /// <summary>
        /// The argument is a position in AvailableUsers, not a stored id: removing one user shifts
        /// every later user down by one, and an index out of range is silently ignored. The change
        /// is not written until SaveUsers runs.
        /// </summary>
        public static void RemoveUser(int AccountID)
        {
            try {
                AvailableUsers.RemoveAt(AccountID);
            }
            catch { }
        }

        /// <summary>
        /// True for the machine's own outgoing LAN address or any loopback address; IPAddress.Parse
        /// throws for text that is not an address.
        /// </summary>
        private static bool IsLocalIP(string ip)
        {
            // Check if this is the root user, we must check if it's localhost
            if (WebServer.GetLocalIP().Equals(ip))
            {
                return true;
            }
            else if (IPAddress.IsLoopback(IPAddress.Parse(ip)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A user counts as logged in only when flagged so and bound to exactly the requesting
        /// address, so a login from a second address moves the binding away from the first. Root is
        /// refused outright from any address that is not local, whatever its flags. The session
        /// cookie is checked separately by HasValidSession.
        /// </summary>
        public static bool IsUserLoggedIn(string username, string iphost)
        {
            var user = GetUser(username);
            if(user != null)
            {
                if (username.ToLower().Equals("root"))
                {
                    if(!IsLocalIP(iphost))
                    {
                        return false;
                    }
                }
                if(user.IsLoggedIn && user.hostlocation.Equals(iphost))
                {
                    return true;
                }
            }
            return false;
        }

        // Create a user
        public static void CreateUser(string username, string password, UserType Type)
        {
            // "root" is kept for RootAdmin, compared case-insensitively, so "Root" is refused as
            // well.
            if (username.ToLower().Equals("root"))
            {
                Program.PrintToConsole(false, "[WebServer::Users] This username cannot be applied!");
                return;
            }

            // GetUser compares case-insensitively, so a name differing from an existing one only
            // in case counts as a duplicate.
            if (GetUser(username) != null)
            {
                Program.PrintToConsole(false, "[WebServer::Users] The username \"" + username + "\" already exist!");
                return;
            }
           
            
            Program.PrintToConsole(false, "[WebServer::Users] \""+username+"\" has now been created!");
            // The new user lives only in memory until SaveUsers is called.
            AvailableUsers.Add(new LoggedInUser(username, password, Type));

        }

        // Create Listening Ports since we want external connections
        private void AddListenerPort(string prefix, int port)
        {
            Common.ReplaceString(ref prefix, "%port%", port.ToString());
            httpprefixes.Add(prefix);
        }

        public string GetControlPanelURL()
        {
            return httpprefixes[0] + "cp";
        }

        string _externalIpString;

        public string GetExternalIP()
        {
            return _externalIpString;
        }

        public static string GetLocalIP()
        {
            //----------- Locate domestic ip addresses
            string localIP;
            try
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
                {
                    socket.Connect(Config.Read("8.8.8.8", "LocalIPProbeAddress", "WebServer"), 65530);
                    IPEndPoint endPoint = socket.LocalEndPoint as IPEndPoint;
                    localIP = endPoint.Address.ToString();
                }
            }
            catch(Exception ex)
            {
                Program.PrintToConsole(true, "[ERROR] Failed to grab local IP, reverting to 127.0.0.1");
                Program.PrintToConsole(false, "Exception: "+ex.Message);
                localIP = "127.0.0.1";
            }
            return localIP;
        }
        /// <summary>
        /// Times of the last hand-out attempt for /chatlog and /alertbox, and of the last subathon
        /// tick; each is reset when its endpoint acts.
        /// </summary>
        public DateTime ChatLogTimer { get; private set; }
        public DateTime AlertBoxTimer { get; private set; }
        public DateTime SubathonDateTime { get; private set; }

        /// <summary>
        /// Stopping the listener makes RequestLoopAsync's loop condition false.
        /// </summary>
        public void Shutdown()
        {
            listener.Stop();
            listener.Abort();
            UIMainForm.GetSingleton().GetMainForm().ConsolePrint(MainForm.ConsolePrintType.PrintTypeDefault, "Shutting down Webserver...", false);

        }

        #region Chat Styles
        /// <summary>
        /// Same load pattern as LoadUsers, filling the static style list used by GetUserChatStyle
        /// and by the stylesheet built for each response.
        /// </summary>
        void LoadChatStyles()
        {
            var formatter = new BinaryFormatter();
            FileStream stream = null;
            try
            {
                // Grab saved data
                stream = new FileStream(chatstyle_data, FileMode.OpenOrCreate, FileAccess.Read);
                if (stream.Length > 0)
                {
                    m_ChatBoxStyles = (List<ChatStyle>)formatter.Deserialize(stream);
                }
            }
            catch
            {
                Program.PrintToConsole(false, $"[WebServer] Failed to read chatstyle file at the destination: [{chatstyle_data}].");
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }
            if (m_ChatBoxStyles == null)
            {
                m_ChatBoxStyles = new List<ChatStyle>();
            }
        }

        /// <summary>
        /// Replaces chatstyles.dat with the current list; errors are printed, not thrown.
        /// </summary>
        public static void SaveChatStyles()
        {
            var formatter = new BinaryFormatter();
            FileStream stream = null;
            try
            {
                stream = File.Create(chatstyle_data);
                formatter.Serialize(stream, m_ChatBoxStyles);
            }
            catch
            {
                Program.PrintToConsole(false, $"[WebServer] Failed to save to chatstyle file at the destination: [{chatstyle_data}].");
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }
        }
        #endregion
        // Prints the exception error... figures it would be useful
        void PrintInnerExceptions(Exception ex, int inner)
        {
            // Recursion ends at the innermost exception; the outer exception's own message is not
            // printed here.
            if (ex.InnerException == null)
                return;

            string message = "";
            // Builds the indent for the current depth: depth 1 gives just "⨽", depth 3 gives two
            // spaces then "⨽", so deeper causes step further right.
            for (int i = 0; i < inner; i++)
            {
                if (i == inner - 1)
                {
                    message += "⨽";
                }
                else
                {
                    message += " ";
                }
            }
            Program.PrintToConsole(true, message + ex.InnerException.Message + "\n");
            inner++;
            PrintInnerExceptions(ex.InnerException, inner);
        }
        /// <summary>
        /// Creates the listener, registers the SHTML page handlers, makes the folders for the
        /// generated files, then starts listening and launches the request loop. It returns early,
        /// without registering anything, when HttpListener is not supported on the platform.
        /// </summary>
        void StartServer()
        {
            if (!HttpListener.IsSupported)
            {
                UIMainForm.GetSingleton().GetMainForm().ConsolePrint(MainForm.ConsolePrintType.PrintTypeDefault, "Windows XP SP2 or Server 2003 is required to use the HttpListener class.", false);
                return;
            }

            // Any earlier listener is dropped so the new one gets a fresh prefix list.
            if (listener != null)
            {
                GC.SuppressFinalize(listener);
                listener = null;
            }
            if (listener == null)
            {
                listener = new HttpListener();
            }

            // Add Prefixes (listeners)
            foreach (string s in httpprefixes)
            {
                listener.Prefixes.Add(s);
            }

            // Show SHTM Callbacks
            SHTML shtml = new SHTML(new string[] { "index.shtml", "news.shtml" }, AllaVia.Services.WebService.NewsPosts.ReadInformation_Public, null, false);
            shtml.IsDefault = true;
            AllaVia.Services.WebService.SHTMLSystem.SHTMLs.Add(shtml);
            AllaVia.Services.WebService.SHTMLSystem.SHTMLs.Add(new SHTML(new string[] { "commands.shtml" }, ChatCommands.ReadInformation, null, false));
            AllaVia.Services.WebService.SHTMLSystem.SHTMLs.Add(new SHTML(new string[] { "leaderboard.shtml" }, PointSystem.DisplayUsers, null, false));

            SHTML cpShtml = new SHTML(new string[] { "/cp" }, ControlPanel.ReadInformation_Public, null, true);
            // MustEqual is set only for this entry, whose name is a bare path rather than a file
            // name.
            cpShtml.MustEqual = true;
            AllaVia.Services.WebService.SHTMLSystem.SHTMLs.Add(cpShtml);

            AllaVia.Services.WebService.SHTMLSystem.SHTMLs.Add(new SHTML(new string[] { "cp/index.shtml" }, ControlPanel.ReadInformation, null, true));

            AllaVia.Services.WebService.SHTMLSystem.SHTMLs.Add(new SHTML(new string[] { "cp/newsposts" }, NewsPosts.ReadInformation_CP, NewsPosts.CallPostFunction, true));

            AllaVia.Services.WebService.SHTMLSystem.SHTMLs.Add(new SHTML(new string[] { "cp/spamprotection" }, SpamProtection.ReadInformation, SpamProtection.CallPostFunction, true));

            // Point System
            AllaVia.Services.WebService.SHTMLSystem.SHTMLs.Add(new SHTML(new string[] { "cp/pointsystem" }, PointSystem.ReadInformation, PointSystem.CallPostFunction, true));

            // Logs
            AllaVia.Services.WebService.SHTMLSystem.SHTMLs.Add(new SHTML(new string[] { "cp/logs.shtml" }, AuditLog.ReadInformation, null, true));

            // Quotes
            AllaVia.Services.WebService.SHTMLSystem.SHTMLs.Add(new SHTML(new string[] { "cp/quotes.shtml", "cp/quotes_settings.shtml", "cp/quote_edit.shtml" }, ControlPanel.ReadQuotes, ControlPanel.PostQuoteInfo, true));

            // Commands
            AllaVia.Services.WebService.SHTMLSystem.SHTMLs.Add(new SHTML(new string[] { "cp/commands.shtml", "cp/commands_edit.shtml" }, ControlPanel.ReadCommandList, ControlPanel.PostCommandsInfo, true));

            // Chat timers
            AllaVia.Services.WebService.SHTMLSystem.SHTMLs.Add(new SHTML(new string[] { "cp/chattimers" }, ChatTimers.ReadInformation, null, true));

            // User data
            AllaVia.Services.WebService.SHTMLSystem.SHTMLs.Add(new SHTML(new string[] { "cp/user.shtml" }, ControlPanel.ReadInformation, ControlPanel.PostUserInfo, true));

            // Accounts
            AllaVia.Services.WebService.SHTMLSystem.SHTMLs.Add(new SHTML(new string[] { "cp/accounts.shtml", "cp/accounts_edit.shtml" }, AllaVia.Services.WebService.Accounts.ReadInformation, null, true));

            // Discord
            AllaVia.Services.WebService.SHTMLSystem.SHTMLs.Add(new SHTML(new string[] { "cp/discord.shtml" }, AllaVia.Services.WebService.Discord.ReadInformation, null, true));

            // Twitch
            AllaVia.Services.WebService.SHTMLSystem.SHTMLs.Add(new SHTML(new string[] { "cp/twitch.shtml" }, Twitch.ReadInformation, null, true));
            AllaVia.Services.WebService.SHTMLSystem.SHTMLs.Add(new SHTML(new string[] { "cp/chat.shtml" }, Twitch.ChatReadInformation, null, true));

            // The /alertbox and /chatlog handlers rewrite files in these folders on every poll,
            // and File.WriteAllText throws if the folder does not exist.
            Directory.CreateDirectory($"{FileSystem.GetWebFolder()}alertbox/");
            Directory.CreateDirectory($"{FileSystem.GetWebFolder()}chatlog/");

            // Finally, list the server
            try
            {
                Program.PrintToConsole(false, "[WebServer] Starting Web Interface...");
                // Wildcard prefixes can need elevated rights; the catch treats an "Access is
                // denied" message as that case and pauses two seconds after printing advice.
                listener.Start();

                if (listener.IsListening)
                {
                    Program.PrintToConsole(false, "[WebServer] Succesfully started to listen to available ports...");
                    UIMainForm.GetSingleton().GetMainForm().UpdateSericeStatus(MainForm.ThreadType.WebServer, true);
                }
                else
                {
                    Program.PrintToConsole(false, "[WebServer] Failed to listen to ports...");
                }

                // Threaded loop
                RequestLoopAsync().Start();
            }
            catch (Exception ex)
            {
                // Calling Start on the task returned by an async method raises exactly this
                // message; the method is already running by then, so the message is not printed
                // and the loop carries on.
                if (!ex.Message.Equals("Start may not be called on a promise-style task."))
                {
                    if (ex.Message.Equals("Access is denied"))
                    {
                        Program.PrintToConsole(true, "[WebServer] Permission Error: ");
                        Program.PrintToConsole(true, "Start the application in Administrator Mode.\n");
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        Program.PrintToConsole(true, "[WebServer] Exception Error: ");
                        Program.PrintToConsole(true, ex.Message + "\n");
                    }

                }
                // Inner exceptions are printed for every caught exception, including the one
                // skipped above.
                PrintInnerExceptions(ex, 1);
            }
        }

        /// <summary>
        /// Handles requests strictly one after another, awaiting each before accepting the next, so
        /// a slow page also delays the chat and alert polls. The subathon save check runs once per
        /// pass, after each handled request and before waiting for the next.
        /// </summary>
        async Task RequestLoopAsync()
        {
            while (listener.IsListening)
            {
                // The deadline starts one minute after the type is initialized, moves five minutes
                // ahead after each save and is pulled to one second ahead by TrySaveSubathonData.
                if ((DateTime.Now - MySubathonSaveTime).TotalSeconds > 0)
                {
                    MySubathonSaveTime = DateTime.Now + TimeSpan.FromMinutes(5);
                    SaveSubathonData();
                }
                HttpListenerContext context = await listener.GetContextAsync();
                await HandleIncomingConnections(context);
            }
        }

        /// <summary>
        /// Returns the text after "find=" in the first argument that starts with it, or "" when
        /// none does. Values come back still percent-encoded; FixOutputStrings decodes them.
        /// Callers pass both form-body pairs and the '?'-split URL, so a query string is only found
        /// when it is exactly "find=...".
        /// </summary>
        public static void GetPostInformation(string[] args, string find, out string output)
        {
            output = "";

            foreach (string arg in args)
            {
                string data = arg;
                string prefix = find + "=";
                if (data.StartsWith(prefix))
                {
                    Common.ReplaceString(ref data, prefix, "");
                    output = data;
                    break;
                }
            }
        }

        /// <summary>
        /// Same lookup as GetPostInformation, but the return value tells a missing key apart from
        /// an empty one: "a=" gives true and "".
        /// </summary>
        public static bool GrabPostInformation(string[] args, string find, out string output)
        {
            output = "";

            foreach (string arg in args)
            {
                string data = arg;
                string prefix = find + "=";
                if (data.StartsWith(prefix))
                {
                    Common.ReplaceString(ref data, prefix, "");
                    output = data;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks a type by checking whether the lowercased path contains each extension, in order,
        /// with later matches overriding earlier ones. A path with none of them, or with ".shtml"
        /// only, gets the HTML content type at the end. For example "/web/style.css" becomes
        /// TypeFileCSS with "text/css".
        /// </summary>
        public static string GetContentType(string file, out FileTypes type)
        {
            FileTypes fileType = FileTypes.TypeText;

            // Types
            if (file.ToLower().Contains(".shtml"))
            {
                fileType = FileTypes.TypeHTML;
            }

            // Images
            if (file.ToLower().Contains(".png"))
            {
                fileType = FileTypes.TypeImagePNG;
            }
            if (file.ToLower().Contains(".jpg"))
            {
                fileType = FileTypes.TypeImageJPEG;
            }
            if (file.ToLower().Contains(".jpeg"))
            {
                fileType = FileTypes.TypeImageJPEG;
            }
            if (file.ToLower().Contains(".ico"))
            {
                fileType = FileTypes.TypeImageICON;
            }
            if (file.ToLower().Contains(".gif"))
            {
                fileType = FileTypes.TypeImageGIF;
            }

            // Video and Sound
            if (file.ToLower().Contains(".webp"))
            {
                fileType = FileTypes.TypeImageWEBP;
            }
            if (file.ToLower().Contains(".webm"))
            {
                fileType = FileTypes.TypeImageWEBM;
            }
            if (file.ToLower().Contains(".wav"))
            {
                fileType = FileTypes.TypeImageWAVE;
            }
            if (file.ToLower().Contains(".ogg"))
            {
                fileType = FileTypes.TypeImageOGG;
            }
            if (file.ToLower().Contains(".mp3"))
            {
                fileType = FileTypes.TypeImageMPEG3;
            }
            if (file.ToLower().Contains(".mp4"))
            {
                fileType = FileTypes.TypeImageMPEG4;
            }
                      
            // Files
            if (file.ToLower().Contains(".css"))
            {
                fileType = FileTypes.TypeFileCSS;
            }
            if(file.ToLower().Contains(".js"))
            {
                fileType = FileTypes.TypeFileJavascript;
            }

            // Fonts
            if (file.ToLower().Contains(".woff2"))
            {
                fileType = FileTypes.TypeFontWoff2;
            }
            else if (file.ToLower().Contains(".woff"))
            {
                fileType = FileTypes.TypeFontWoff;
            }
            if (file.ToLower().Contains(".ttf"))
            {
                fileType = FileTypes.TypeFontTTF;
            }


            // The caller uses the type to decide whether the body is treated as text or sent as
            // raw bytes.
            type = fileType;
            switch (fileType)
            {
                // Types    
                case FileTypes.TypeImagePNG:
                    return "image/png";
                case FileTypes.TypeImageJPEG:
                    return "image/jpeg";
                case FileTypes.TypeImageGIF:
                    return "image/gif";
                case FileTypes.TypeImageWEBP:
                    return "image/webp";
                case FileTypes.TypeImageWEBM:
                    return "video/webm";
                case FileTypes.TypeImageWAVE:
                    return "audio/wav";
                case FileTypes.TypeImageOGG:
                    return "audio/ogg";
                case FileTypes.TypeImageMPEG3:
                    return "audio/mpeg";
                case FileTypes.TypeImageMPEG4:
                    return "video/mp4";
                case FileTypes.TypeImageICON:
                    return "image/vnd.microsoft.icon";
                case FileTypes.TypeFileJavascript:
                    return "text/javascript";
                case FileTypes.TypeFileCSS:
                    return "text/css";
                case FileTypes.TypeFontTTF:
                    return "font/ttf";
                case FileTypes.TypeFontWoff:
                    return "font/woff";
                case FileTypes.TypeFontWoff2:
                    return "font/woff2";
            }
            // Both TypeText and TypeHTML reach this default.
            return "text/HTML; charset=utf-8";
        }

        /// <summary>
        /// Removes the dashes that BitConverter.ToString puts between bytes and converts each pair
        /// of hex digits, so "0A-FF" gives { 0x0A, 0xFF }. An odd final digit is dropped by the
        /// integer division, and a non-hex pair throws FormatException.
        /// </summary>
        public static byte[] FromHex(string hex)
        {
            hex = hex.Replace("-", "");
            byte[] raw = new byte[hex.Length / 2];
            for (int i = 0; i < raw.Length; i++)
            {
                raw[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return raw;
        }

        /// <summary>
        /// Decodes form-encoded text in place for a fixed set of escapes only. "+" is handled first
        /// so that an encoded plus survives, and "%25" comes after most others, so "%253C" ends as
        /// "%3C" and is not decoded twice. For example "a+b%2Bc%3D1" becomes "a b+c=1".
        /// </summary>
        public static void FixOutputStrings(ref string output)
        {
            // A "+" is a space; the decoded %2B below must stay a "+"
            Common.ReplaceString(ref output, "+", " ");
            Common.ReplaceString(ref output, "%0A", "\n");
            Common.ReplaceString(ref output, "%0D", "\r");
            Common.ReplaceString(ref output, "%3B", ";");
            Common.ReplaceString(ref output, "%3C", "<");
            Common.ReplaceString(ref output, "%3D", "=");
            Common.ReplaceString(ref output, "%3E", ">");
            Common.ReplaceString(ref output, "%5B", "[");
            Common.ReplaceString(ref output, "%5D", "]");
            Common.ReplaceString(ref output, "%2B", "+");
            Common.ReplaceString(ref output, "%2C", ",");
            Common.ReplaceString(ref output, "%2F", "/");
            Common.ReplaceString(ref output, "%3A", ":");
            Common.ReplaceString(ref output, "%7E", "~");
            Common.ReplaceString(ref output, "%21", "!");
            Common.ReplaceString(ref output, "%22", "\"");
            Common.ReplaceString(ref output, "%23", "#");
            Common.ReplaceString(ref output, "%25", "%");
            Common.ReplaceString(ref output, "%27", "'");
            Common.ReplaceString(ref output, "%3F", "?");
            Common.ReplaceString(ref output, "%28", "(");
            Common.ReplaceString(ref output, "%29", ")");
            Common.ReplaceString(ref output, "%F0%9F%8C%B8", "&#x1F338;");
        }
        #region Error Handling

        /// <summary>
        /// Pairs a path prefix with the status code used when a request under it finds no file.
        /// </summary>
        private struct ErrorStruct
        {
            public string path;
            public HttpStatusCode code;
            public ErrorStruct(string path, HttpStatusCode code)
            {
                this.path = path;
                this.code = code;
            }
        }

        /// <summary>
        /// Missing files under these prefixes answer 401 rather than 404.
        /// </summary>
        private static ErrorStruct[] __ErrorStruct = new ErrorStruct[] 
        {
            new ErrorStruct("/images", HttpStatusCode.Unauthorized),  // Unauthorised
            new ErrorStruct("/assets", HttpStatusCode.Unauthorized),  // Unauthorised
        };

        /// <summary>
        /// Case-sensitive prefix test, so "/imagesX" matches "/images" too; anything unmatched is
        /// 404. Used only when no file and no generated endpoint answered.
        /// </summary>
        public static HttpStatusCode GetStatusCode(string localpath)
        {
            foreach (var e in __ErrorStruct)
            {
                if (localpath.StartsWith(e.path))
                {
                    return e.code;
                }
            }
            return HttpStatusCode.NotFound;
        }

        /// <summary>
        /// Fills the error placeholders of a page. Bad Gateway and HTTP Version Not Supported have
        /// a title but no description, and any other code, such as 200 on a normal page, gives
        /// empty title and description with only the number set.
        /// </summary>
        public static void GetErrorCode(HttpStatusCode statusCode, out int code, out string title, out string desc)
        {
            code = (int)statusCode;
            title = "";
            desc = "";
            switch (statusCode)
            {
                case HttpStatusCode.BadRequest:
                    {
                        title = "Bad Request";
                        desc = "<p>Request had bad syntax or was impossible to fulfill.</p>";
                        break;
                    }
                case HttpStatusCode.Unauthorized:
                    {
                        title = "Unauthorized";
                        desc = "<p>You do not have the correct authorization to access this page and/or file.</p>";
                        break;
                    }
                case HttpStatusCode.NotFound:
                    {
                        title = "Not Found";
                        desc = "<p>Sorry, but the page and/or file you were trying to get to access does not exist or have been moved.</p>" +
                            "<p>It looks like this was the result of either a mistyped address or an out-of-date bookmark in your web browser.</p>";
                        break;
                    }
                case HttpStatusCode.BadGateway:
                    {
                        title = "Bad Gateway";
                        break;
                    }
                case HttpStatusCode.ServiceUnavailable:
                    {
                        title = "Service Unavailable";
                        desc = "<p>Server cannot process the request due to a system overload.</p>";
                        break;
                    }
                case HttpStatusCode.GatewayTimeout:
                    {
                        title = "Gateway Time-Out";
                        desc = "<p>Service did not respond within the time frame that the gateway was willing to wait.</p>";
                        break;
                    }
                case HttpStatusCode.HttpVersionNotSupported:
                    {
                        title = "HTTP Version Not Supported";
                        break;
                    }
            }
        }
        #endregion

        /// <summary>
        /// Name and value pair stored per user and saved with the user list.
        /// </summary>
        [Serializable]
        public struct UserData
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// A struct, so GetUserData hands callers a copy and changing that copy leaves this default
        /// untouched.
        /// </summary>
        static UserData DefaultUserData = new UserData();

        [Serializable]
        public enum UserType
        {
            FullAccess,
            Moderator,
            None
        };

        /// <summary>
        /// Saved as part of userdata.dat by BinaryFormatter, which stores the auto-property backing
        /// fields. Renaming or retyping these properties makes older files fail to load, and
        /// LoadUsers would then keep its empty list.
        /// </summary>
        [Serializable]
        public class LoggedInUser
        {
            public bool IsLoggedIn { get; set; }
            public string username { get; set; }
            public string DisplayName { get; set; }
            public string password { get; set; }
            public string hostlocation { get; set; }
            public List<UserData> userdata { get; set; }
            public DateTime LastOnline { get; set; }
            public UserType Type { get; set; }
            /// <summary>
            /// A new account starts logged out with no bound address and its display name equal to
            /// the username.
            /// </summary>
            public LoggedInUser(string username, string password, UserType Type)
            {
                IsLoggedIn = false;
                this.username = username;
                this.DisplayName = username;
                this.password = password;
                this.hostlocation = "";
                LastOnline = DateTime.Now;
                userdata = new List<UserData>();
                this.Type = Type;
            }

            /// <summary>
            /// Exact, case-sensitive lookup of the first entry with that name, falling back to the
            /// blank default.
            /// </summary>
            public UserData GetUserData(string data)
            {
                for(int i = 0; i < userdata.Count; i++)
                {
                    var int_data = userdata[i];
                    if(int_data.Name.Equals(data))
                    {
                        return int_data;
                    }
                }
                return WebServer.DefaultUserData;
            }

            /// <summary>
            /// Replaces by name: the first entry with the same name is removed and the new one
            /// appended, so an updated entry moves to the end of the list.
            /// </summary>
            public void SetUserData(UserData data)
            {
                for (int i = 0; i < userdata.Count; i++)
                {
                    var int_data = userdata[i];
                    if (int_data.Name.Equals(data.Name))
                    {
                        userdata.Remove(int_data);
                        break;
                    }
                }
                userdata.Add(data);
            }

            /// <summary>
            /// Clears login state and restarts the idle clock used by AutoLogoutUsers.
            /// </summary>
            public void ResetInfo()
            {
                IsLoggedIn = false;
                this.hostlocation = "";
                LastOnline = DateTime.Now;
            }
        }

        /// <summary>
        /// Timer is the remaining seconds, TimerAdd holds queued amounts waiting to be added one
        /// per poll, and IsOver marks a run that reached zero.
        /// </summary>
        [Serializable]
        public class SubathonData
        {
            public List<int> TimerAdd { get; set; }
            public int Timer { get; set; }
            public bool IsOver { get; set; }
            /// <summary>
            /// BinaryFormatter does not run constructors, so a loaded object keeps its saved Timer
            /// instead of the configured start value.
            /// </summary>
            public SubathonData()
            {
                TimerAdd = new List<int>();
                IsOver = false;
                ResetTimer();
            }

            public void ResetTimer()
            {
                Timer = Config.Read(300, "Timer", "Subathon");
            }

            /// <summary>
            /// Called on every /subathontimer poll while the subathon is enabled: a finished run is
            /// restarted from the configured time, and a run still in progress keeps its clock.
            /// </summary>
            public void OnSubathonBegin()
            {
                if (IsOver)
                {
                    ResetTimer();
                }
                IsOver = false;
            }
        }

        static string userdata_saveloc = FileSystem.GetDataFolder() + "userdata.dat";
        /// <summary>
        /// The password is read once when the type is initialized; RootAdmin is not in
        /// AvailableUsers, so SaveUsers never writes it.
        /// </summary>
        public static LoggedInUser RootAdmin = new LoggedInUser(
            "root",
            Config.Read("Password", "WebServer"),
            UserType.FullAccess
            );
        // List of available users
        public static List<LoggedInUser> AvailableUsers = new List<LoggedInUser>
        {
        };

        #region Alert Box
        /// <summary>
        /// Enum names are built into the alert config keys, so renaming a member changes which
        /// settings it reads.
        /// </summary>
        public enum AlertBoxValue
        {
            None,
            Follower,
            Bits,
            Raid,
            TwitchPrime,
            TwitchTier1,
            TwitchTier2,
            TwitchTier3,
            GiftedContinued,
            GiftedCommunityTier1,
            GiftedCommunityTier2,
            GiftedCommunityTier3,
        }
        #endregion
        static int server_port = 0;
        /// <summary>
        /// The order is relied on: the response code sends every type from TypeImagePNG through
        /// TypeFontWoff2 as raw bytes and re-encodes the rest as text, so TypeText and TypeHTML
        /// must stay before TypeImagePNG.
        /// </summary>
        public enum FileTypes
        {
            TypeText,
            TypeHTML,
            TypeImagePNG,
            TypeImageJPEG,
            TypeImageGIF,
            TypeImageICON,
            TypeImageWEBP,
            TypeImageWEBM,
            TypeImageWAVE,
            TypeImageOGG,
            TypeImageMPEG3,
            TypeImageMPEG4,
            TypeFileJavascript,
            TypeFileCSS,
            TypeFontTTF,
            TypeFontWoff,
            TypeFontWoff2
        }
        #region Chat and Alert Box
        /// <summary>
        /// FIFO queues filled by the producer threads and emptied one entry per allowed poll; each
        /// entry goes to only one poller.
        /// </summary>
        static List<Logger.AlertBox> m_TodaysAlertLog = new List<Logger.AlertBox>();
        static List<Logger.Chat> m_TodaysChatLog = new List<Logger.Chat>();
        /// <summary>
        /// Public and read without a lock on every request to build the stylesheet.
        /// </summary>
        public static List<ChatStyle> m_ChatBoxStyles = new List<ChatStyle>();
        #endregion
        #region Subathon
        /// <summary>
        /// Also the lock object for both the subathon thread and the /subathontimer handler.
        /// </summary>
        public static SubathonData MySubaton = new SubathonData();
        static DateTime MySubathonSaveTime = DateTime.Now + TimeSpan.FromMinutes(1);
        static string subathon_dataloc = FileSystem.GetDataFolder() + "subathon.dat";
        #endregion
        static string chatstyle_data = FileSystem.GetDataFolder() + "chatstyles.dat";

        /// <summary>
        /// One token per lowercased username: a new login replaces the old token, so only the
        /// latest browser's session stays valid. Tokens live in memory only, so every session ends
        /// when the process restarts.
        /// </summary>
        static Dictionary<string, string> m_SessionTokens = new Dictionary<string, string>();

        private static string CreateSessionToken(string username)
        {
            // 32 random bytes become 64 uppercase hex characters once BitConverter's dashes are
            // removed.
            byte[] data = new byte[32];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(data);
            }
            string token = BitConverter.ToString(data).Replace("-", "");
            lock (m_SessionTokens)
            {
                m_SessionTokens[username.ToLower()] = token;
            }
            return token;
        }

        // Mono's HttpListener sends only the last cookie of the response's Cookies, so each one goes out as a header of its own
        private static void AppendCookie(HttpListenerResponse resp, Cookie cookie)
        {
            // The expiry is written in UTC in the "R" (RFC 1123) format, Path=/ makes the cookie
            // apply to every path, and HttpOnly is added only when set on the cookie.
            resp.Headers.Add("Set-Cookie", $"{cookie.Name}={cookie.Value}; Expires={cookie.Expires.ToUniversalTime():R}; Path=/" + (cookie.HttpOnly ? "; HttpOnly" : ""));
        }

        private static void RemoveSessionToken(string username)
        {
            lock (m_SessionTokens)
            {
                m_SessionTokens.Remove(username.ToLower());
            }
        }

        /// <summary>
        /// Needs a usersession cookie, a non-empty username and a stored token. After the lengths
        /// match, every character pair is XORed into diff and the loop always runs the full length,
        /// so where a mismatch sits does not change the amount of work. For example "AB" against
        /// "AC" leaves diff at 1, so the result is false; the comparison is case-sensitive.
        /// </summary>
        private static bool HasValidSession(HttpListenerRequest req, string username)
        {
            Cookie sessionCookie = req.Cookies["usersession"];
            if (sessionCookie == null || string.IsNullOrEmpty(username) || sessionCookie.Value == null)
                return false;
            string token;
            lock (m_SessionTokens)
            {
                if (!m_SessionTokens.TryGetValue(username.ToLower(), out token))
                    return false;
            }
            if (token.Length != sessionCookie.Value.Length)
                return false;
            int diff = 0;
            for (int i = 0; i < token.Length; i++)
            {
                diff |= token[i] ^ sessionCookie.Value[i];
            }
            return diff == 0;
        }

        /// <summary>
        /// Logs out anyone idle for more than an hour and restarts their idle clock; it runs at the
        /// start of every request, and /cp/ requests refresh LastOnline for active users.
        /// </summary>
        private static void AutoLogoutUsers()
        {
            foreach (LoggedInUser user in AvailableUsers)
            {
                if ((DateTime.Now - user.LastOnline).TotalHours > 1)
                {
                    user.IsLoggedIn = false;
                    user.hostlocation = "";
                    user.LastOnline = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Resolves the caller's login, handles login, logout and POST callbacks, guards /cp/
        /// paths, then chooses a body: a file in the web folder, its ".shtml" variant, one of the
        /// generated endpoints, or the 404 page. Text and HTML bodies then get their placeholders
        /// replaced and SHTML callbacks run before the bytes are written and the response closed.
        /// Any exception is answered with 500.
        /// </summary>
        public async Task HandleIncomingConnections(HttpListenerContext ctx)
        {
            try
            {
                // Clear auto log-outs
                WebServer.AutoLogoutUsers();

                HttpListenerRequest req = ctx.Request;
                string clientAddress = req.RemoteEndPoint.Address.ToString();
                HttpListenerResponse resp = ctx.Response;
                // Placeholder only; ContentType is set again from the file type before the body is
                // written.
                resp.ContentType = "gzip,deflate,sdch";


                bool isUserLoggedIn = false;
                string Post_Response = "";

                string url_request = req.Url.AbsolutePath;
                string localPath;

                LoggedInUser loggedInUser = null;

                try
                {
                    var cookieData = req.Cookies["userdata"];
                    // A user is recognised only when the userdata cookie names a user logged in
                    // from this address and the session token matches; any exception here simply
                    // leaves loggedInUser null.
                    if (cookieData != null && IsUserLoggedIn(cookieData.Value, clientAddress) && HasValidSession(req, cookieData.Value))
                    {
                        loggedInUser = GetUser(cookieData.Value);
                    }
                }
                catch
                {
                }
                // Only "%20" is decoded in the path, then the query string is split off:
                // "/cp/a%20b?x=1" becomes "/cp/a b", with sep[1] = "x=1".
                localPath = req.RawUrl.Replace("%20", " ");

                var sep = localPath.Split(new char[] { '?' });

                if (sep.Length > 1)
                {
                    localPath = sep[0];
                }

                #region POST Methods
                // Collect post information
                if (req.HttpMethod == "POST")
                {
                    // Send and Read POST information
                    using (System.IO.Stream body = req.InputStream)
                    {
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(body, req.ContentEncoding))
                        {
                            // The body is read whole and treated as form data, split on '&' into
                            // "key=value" pairs.
                            Post_Response = reader.ReadToEnd();
                        }
                    }
                    // AbsolutePath excludes the query string, so "/cp?redirect=..." still counts
                    // as a login attempt.
                    if (url_request == "/cp")
                    {
                        try
                        {
                            // This is a login attempt
                            string[] RawInfo = Post_Response.Split(new char[] { '&' });
                            bool username_exist = false;
                            bool password_match = false;

                            string login_username;
                            WebServer.GetPostInformation(RawInfo, "username", out login_username);
                            string login_password;
                            WebServer.GetPostInformation(RawInfo, "password", out login_password);


                            var loginsearch = GetUser(login_username);
                            if (loginsearch != null)
                            {
                                username_exist = true;
                                // The username matches case-insensitively through GetUser, while
                                // the password must match exactly.
                                password_match = loginsearch.password.Equals(login_password);
                            }

                            if (username_exist && password_match)
                            {
                                // Binds the login to the posting address, which IsUserLoggedIn
                                // then requires on every later request.
                                loginsearch.IsLoggedIn = true;
                                loginsearch.hostlocation = clientAddress;
                                loginsearch.LastOnline = DateTime.Now;

                                // The name cookie carries the username as typed; the token cookie
                                // below is HttpOnly, so page scripts cannot read it.
                                Cookie cookie = new Cookie("userdata", login_username);
                                cookie.Expires = DateTime.Now.AddHours(1);
                                AppendCookie(resp, cookie);

                                Cookie sessionCookie = new Cookie("usersession", CreateSessionToken(login_username));
                                sessionCookie.Expires = DateTime.Now.AddHours(1);
                                sessionCookie.HttpOnly = true;
                                AppendCookie(resp, sessionCookie);

                                string redirectto;
                                WebServer.GetPostInformation(sep, "redirect", out redirectto);

                                // A target such as "redirect=/cp/quotes.shtml" becomes
                                // "quotes.shtml" and the browser is sent to "cp/quotes.shtml";
                                // with no target it goes to the control panel index.
                                Common.ReplaceString(ref redirectto, "/cp/", "");
                                if (redirectto.Equals(""))
                                {
                                    redirectto = "index.shtml";
                                }
                                // A refresh header with a 0.1 second delay sends the browser on
                                // while the page body is still delivered.
                                resp.AddHeader("refresh", "0.1; URL=cp/" + redirectto);

                            }
                        }
                        catch { }
                    }

                    // Runs for every POST, login included; loggedInUser was resolved before the
                    // login above, so a fresh login reaches the callbacks with null.
                    WebService.SHTMLSystem.RunPostCallBack(url_request, loggedInUser, Post_Response, req);
                }
                else if (url_request == "/cp")
                {
                    bool logged_in = false;
                    // This is a login attempt
                    Cookie cookieInfo = req.Cookies["userdata"];
                    if (cookieInfo != null)
                    {
                        if (IsUserLoggedIn(cookieInfo.Value, clientAddress) && HasValidSession(req, cookieInfo.Value))
                        {
                            logged_in = true;
                        }
                    }

                    if (logged_in)
                    {
                        // We are already logged in, so lets redirect ourselves if available
                        string redirectto; WebServer.GetPostInformation(sep, "redirect", out redirectto);

                        Common.ReplaceString(ref redirectto, "/cp/", "");
                        if (redirectto.Equals(""))
                        {
                            redirectto = "index.shtml";
                        }
                        resp.AddHeader("refresh", "0.1; URL=cp/" + redirectto);
                    }
                }
                else if (url_request == "/logout" && loggedInUser != null)
                {
                    loggedInUser.IsLoggedIn = false;
                    loggedInUser.hostlocation = "";
                    loggedInUser.LastOnline = DateTime.Now;
                    RemoveSessionToken(loggedInUser.username);

                    var cookieInfo = req.Cookies["userdata"];
                    if (cookieInfo != null)
                    {
                        cookieInfo.Expired = true;
                        cookieInfo.Discard = true;
                    }
                    string redirectto = "index.shtml";

                    resp.AddHeader("refresh", "0.1; URL=cp/" + redirectto);
                }
                #endregion
                // Every control panel path rechecks both cookies and the address. A valid session
                // is extended by an hour with both cookies reissued; otherwise the browser is sent
                // to the login page with the path in "ret". The page is still built below, with
                // isUserLoggedIn passed as false.
                if (url_request.StartsWith("/cp/"))
                {
                    bool noaccess = true;

                    var cookieInfo = req.Cookies["userdata"];
                    if (cookieInfo != null)
                    {
                        if (IsUserLoggedIn(cookieInfo.Value, clientAddress) && HasValidSession(req, cookieInfo.Value))
                        {
                            LoggedInUser User = GetUser(cookieInfo.Value);
                            User.IsLoggedIn = true;
                            User.hostlocation = clientAddress;
                            User.LastOnline = DateTime.Now;

                            Cookie cookie = cookieInfo;
                            cookie.Expires = DateTime.Now.AddHours(1);
                            AppendCookie(resp, cookie);
                            // HasValidSession only succeeds when a usersession cookie is present,
                            // so reading it here cannot hit a missing cookie.
                            AppendCookie(resp, new Cookie("usersession", req.Cookies["usersession"].Value) { Expires = cookie.Expires, HttpOnly = true });

                            noaccess = false;
                        }
                    }
                    if (noaccess)
                    {
                        resp.AddHeader("refresh", $"0.1; URL=../cp?ret={url_request}");
                    }
                    else
                    {
                        isUserLoggedIn = true;
                    }

                    // Debug
                    if (isUserLoggedIn && Program.IsDebug)
                    {

                        // LastOnline was just set to now, so this difference is close to zero and
                        // only its seconds component is printed.
                        var lastdate = loggedInUser.LastOnline - DateTime.Now;
                        Program.PrintToConsole(false, "[IsUserLoggedIn] hostlocation: \"" + loggedInUser.hostlocation + "\"");
                        Program.PrintToConsole(false, "[IsUserLoggedIn] username: \"" + loggedInUser.username + "\"");
                        Program.PrintToConsole(false, $"[IsUserLoggedIn] Type: \"{loggedInUser.Type}\"");
                        Program.PrintToConsole(false, $"[IsUserLoggedIn] LastOnline: \"{lastdate.Seconds}\"");
                        Program.PrintToConsole(false, $"[IsUserLoggedIn] userdata: \"{loggedInUser.userdata.Count}\"");
                        foreach (var userdata in loggedInUser.userdata)
                        {
                            Program.PrintToConsole(false, userdata.Name + ": \"" + userdata.Value + "\"");
                        }
                    }
                }
                // Directory is not specified, must look for the index page
                if (req.Url.AbsolutePath.Equals("/"))
                {
                    // The site root is served from "/index", which the ".shtml" fallback below
                    // turns into the index page.
                    localPath = "/index";
                }

                // Local and Actual path setup
                string filePath = FileSystem.GetBaseRoot() + "Web" + localPath;
                byte[] buf = null;

                // Read file, only from inside the web folder
                bool inWebFolder = Path.GetFullPath(filePath).StartsWith(Path.GetFullPath(FileSystem.GetWebFolder()));
                if (inWebFolder && File.Exists(filePath))
                {
                    buf = File.ReadAllBytes(filePath);
                }
                else if (inWebFolder && File.Exists(filePath + ".shtml"))
                {
                    buf = File.ReadAllBytes(filePath + ".shtml");
                }
                #region Subathon Timer Update
                else if (url_request.Equals("/subathontimer"))
                {
                    // Answers two lines, the seconds added by this poll and the seconds left, for
                    // example "30\n130" when 30 was queued on a running clock at 100.
                    string output = "";
                    lock (MySubaton)
                    {
                        int time = MySubaton.Timer;

                        int time_add = 0;

                        bool isEnabled = Config.Read(false, "Enabled", "Subathon");
                        bool isPaused = Config.Read(false, "Paused", "Subathon");
                        // While disabled the clock shows 0 and queued additions wait until it is
                        // enabled again.
                        if (!isEnabled)
                        {
                            isPaused = true;
                            time = 0;
                        }
                        else
                            MySubaton.OnSubathonBegin();
                        if (MySubaton.IsOver)
                        {
                            isPaused = true;
                        }
                        // Applies at most one queued amount per poll, and only while the clock is
                        // running.
                        if (MySubaton.TimerAdd.Count > 0 && !isPaused)
                        {
                            time_add = MySubaton.TimerAdd.ElementAt(0);
                            MySubaton.TimerAdd.RemoveAt(0);

                            MySubaton.Timer += time_add;
                            time = MySubaton.Timer;
                            TrySaveSubathonData();
                        }
                        


                        output = $"{time_add}\n{time}";

                        var finalcount = DateTime.Now - SubathonDateTime;
                        // Seconds is only the seconds component of the gap, so a gap of 1.2 s
                        // ticks once; each tick removes one second however long the gap was, and a
                        // gap of exactly one minute does not tick at all.
                        if (finalcount.Seconds > 0)
                        {
                            SubathonDateTime = DateTime.Now;
                            if (MySubaton.Timer > 0)
                            {
                                if (!isPaused)
                                {
                                    MySubaton.Timer -= 1;
                                }
                            }
                            else
                            {
                                // At zero the subathon is switched off in config, marked over and
                                // reset to the configured start, so the next enabled poll begins a
                                // new run through OnSubathonBegin.
                                Config.Write("Enabled", "False", "Subathon");
                                Config.Save();
                                MySubaton.IsOver = true;
                                MySubaton.ResetTimer();
                                TrySaveSubathonData();

                            }
                        }
                    }

                    resp.StatusCode = 200;

                    // Overwrite data
                    localPath = FileSystem.GetWebFolder() + "subathon_timer.shtml";
                    // The text is written to a file and read back, so the response takes the same
                    // path as a static page, typed as HTML by its ".shtml" name.
                    File.WriteAllText(localPath, output);
                    buf = File.ReadAllBytes(localPath);
                }
                #endregion
                #region Chat Log
                else if (url_request.Equals("/chatlog"))
                {
                    resp.StatusCode = 200;
                    string output = "";

                    // Hands out at most one message per 350 ms across all pollers; polls inside
                    // that window get an empty body, and the timer is reset even when the queue
                    // was empty.
                    if (CanGrabLog(ChatLogTimer))
                    {
                        lock (m_TodaysChatLog)
                        {
                            if (m_TodaysChatLog.Count > 0)
                            {
                                Logger.Chat chat = m_TodaysChatLog.ElementAt(0);

                                // Sixteen lines in a fixed order beginning with a constant "0";
                                // the page script reads them by position, so fields may only be
                                // added at the end.
                                output =
                                    "0\n" +
                                    chat.Client.GetUsername() + "\n" +
                                    chat.Client.GetDisplayname() + "\n" +
                                    $"{chat.Client.Bits()}\n" +
                                    $"{chat.Client.BitsInDollars()}\n" +
                                    $"{chat.Client.IsPartner()}\n" +
                                    $"{chat.Client.IsTurbo()}\n" +
                                    $"{chat.Client.IsModerator()}\n" +
                                    $"{chat.Client.IsSkippingSubMode()}\n" +
                                    $"{chat.Client.IsSubscriber()}\n" +
                                    $"{chat.Client.SubscriberMonthCount()}\n" +
                                    chat.Message + "\n" +
                                    chat.Client.get_color + "\n" +
                                    chat.Emotes + "\n" +
                                    chat.Badges + "\n" +
                                    chat.ChatStyle;
                                // Removed only after the text is built, while still holding the
                                // lock.
                                m_TodaysChatLog.RemoveAt(0);
                            }
                        }

                        ChatLogTimer = DateTime.Now;
                    }

                    localPath = FileSystem.GetWebFolder() + "chatlog/log.shtml";
                    File.WriteAllText(localPath, output);
                    buf = File.ReadAllBytes(localPath);

                }
                #endregion
                #region Alert Box
                else if (url_request.Equals("/alertbox"))
                {
                    resp.StatusCode = 200;
                    string output = "";

                    // Same throttle as /chatlog, with its own timer, sending seven lines in the
                    // order display name, text, message, sound, image, volume and seconds.
                    if (CanGrabLog(AlertBoxTimer))
                    {
                        lock (m_TodaysAlertLog)
                        {
                            if (m_TodaysAlertLog.Count > 0)
                            {
                                var entry = m_TodaysAlertLog.ElementAt(0);

                                output =
                                    entry.DisplayName + "\n" +
                                    entry.Output + "\n" +
                                    entry.Message + "\n" +
                                    entry.Sound + "\n" +
                                    entry.Image + "\n" +
                                    $"{entry.Volume}\n" +
                                    $"{entry.Length}";
                                m_TodaysAlertLog.RemoveAt(0);
                            }
                        }
                        AlertBoxTimer = DateTime.Now;
                    }
                    localPath = FileSystem.GetWebFolder() + "alertbox/index.shtml";
                    File.WriteAllText(localPath, output);
                    buf = File.ReadAllBytes(localPath);
                }
                #endregion

                // 404 Not Found
                else
                {
                    // The status comes from GetStatusCode, for example 401 under /assets and 404
                    // elsewhere; the page itself shows the code through the %err_code%
                    // placeholders filled below.
                    resp.StatusCode = (int)WebServer.GetStatusCode(req.Url.LocalPath);
                    // Yes. fingers crossed that this path exist
                    localPath = FileSystem.GetBaseRoot() + "Web/404.shtml";
                    buf = File.ReadAllBytes(localPath);
                }

                // File Type handle
                FileTypes type;
                // For generated endpoints localPath now names the ".shtml" file, so their content
                // type is HTML; for files it is still the request path.
                string contentType = WebServer.GetContentType(localPath, out type);

                // Send back server information response
                string serverInfo = Encoding.UTF8.GetString(buf, 0, buf.Length);
                // For a request to port 8080 on host h this gives "//h:8080/", a scheme-relative
                // base for links in the page.
                string hostString = $"//{req.Url.Host}:{req.Url.Port}/";
                Common.ReplaceString(ref serverInfo, "%url_local%", hostString);
                Common.ReplaceString(ref serverInfo, "%url_full%", req.Url.ToString());
                string chatStyles = "";
                // Every style with CSS becomes an id rule: StyleClass "vip" with CSS "color: red;"
                // gives "#vip {\ncolor: red;\n}\n".
                foreach(var chatstyle in m_ChatBoxStyles)
                {
                    if (!string.IsNullOrEmpty(chatstyle.CSS))
                    {
                        chatStyles += "#" + chatstyle.StyleClass + " {\n" + chatstyle.CSS + "\n}\n";
                    }
                }
                Common.ReplaceString(ref serverInfo, "%chatstyles%", chatStyles);
                Common.ReplaceString(ref serverInfo, "%channel%", TwitchBot.twitch_channel);
                // These config values are strings, so the defaults are given as text.
                Common.ReplaceString(ref serverInfo, "%twitch_alertbox_time%", Config.Read("2.5", "AlertTime", "TwitchChat"));
                Common.ReplaceString(ref serverInfo, "%twitch_chatbox_time%", Config.Read("5", "ChatTime", "TwitchChat"));
                Common.ReplaceString(ref serverInfo, "%twitch_seventv%", Config.Read("", "SevenTV", "TwitchChat"));

                // Only bother if its not a picture or video!
                if (type == FileTypes.TypeHTML || type == FileTypes.TypeText || req.HttpMethod == "POST")
                {
                    WebService.SHTMLSystem.RunCallBack(
                        url_request,
                        ref serverInfo,
                        sep,
                        isUserLoggedIn,
                        req,
                        resp,
                        Post_Response,
                        loggedInUser
                        );

                    Navigation.ReadInformation(ref serverInfo, req, resp, Post_Response);
                    int code;
                    string title;
                    string desc;
                    // Uses the status code as set by now; a normal page still at 200 gets its code
                    // with empty title and description.
                    WebServer.GetErrorCode((HttpStatusCode)resp.StatusCode, out code, out title, out desc);
                    Common.ReplaceString(ref serverInfo, "%err_code%", $"{code}");
                    Common.ReplaceString(ref serverInfo, "%err_code_txt%", title ?? "");
                    Common.ReplaceString(ref serverInfo, "%err_code_desc%", desc ?? "");
                }
                // alertbox requires this
                if (type < FileTypes.TypeImagePNG || type > FileTypes.TypeFontWoff2)
                    buf = Encoding.UTF8.GetBytes(serverInfo);

                resp.ContentType = contentType;
                // The length is set before writing so the response is sent with that exact size.
                resp.ContentLength64 = buf.Length;
                await resp.OutputStream.WriteAsync(buf, 0, buf.Length);

                resp.Close();

            }
            catch (Exception exe)
            {
                Program.PrintToConsole(true, "[WebServer::HandleIncomingConnections] Warning: ");
                Program.PrintToConsole(true, exe.Message + "\n");
                // The client gets an error instead of waiting for an answer
                try
                {
                    // The client gets a 500 instead of a dropped request; if closing the response
                    // throws as well, Abort ends the connection.
                    ctx.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    ctx.Response.Close();
                }
                catch
                {
                    ctx.Response.Abort();
                }
            }
        }
		/// <summary>
		/// True when more than 350 ms have passed: with the last hand-out at 10:00:00.000, a poll
		/// at .300 gets false and one at .400 gets true.
		/// </summary>
		private bool CanGrabLog(DateTime LogTimer)
        {
            if ((DateTime.Now - LogTimer).TotalMilliseconds > 350)
            {
                return true;
            }
            return false;
        }
        private void PlayAlertSound(string sound)
        {
            // Passes the sound to the shared audio engine instance.
            AudioPlaybackEngine.Instance.PlaySound(sound);
        }

        #endregion
    }
}
