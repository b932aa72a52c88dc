/*
 * Twitch events as TwitchBot and WebServer join them: subs, gifts, raids and cheers from chat and
 * follows from PubSub in the OBS alert box, redemptions in the log, subs adding subathon time, the
 * stream status polled from Helix with its Discord announcement, chat badges, !title and !game;
 * then the rules: alert texts and gifted forms, bits splitting, subathon tier amounts, countdown.
 * FakePubSub plays Twitch's PubSub (Harness points TWITCH_PUBSUB at it).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using AllaVia.Services;
using AllaVia.Services.WebService;
using AllaVia.Utils;
using Newtonsoft.Json.Linq;
using TwitchLib.Client.Enums;
using Xunit;
using static AllaVia.Services.WebServer;

namespace AllaVia.Tests
{
    public class TwitchEventTests
    {
        public TwitchEventTests()
        {
            Harness.Start();
        }

        /// <summary>
        /// Reads a private static field of WebServer by reflection and returns it as an IList.
        /// Callers lock it before clearing it and then read the entries as Logger.AlertBox.
        /// </summary>
        static IList Queue(string name)
        {
            return (IList)typeof(WebServer).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        // The next /alertbox entry of that user, as its lines (other entries are skipped).
        static string[] Alert(string user)
        {
            string entry = "";
            // Polls the alert box until its body starts with the user's name and a newline. The
            // lines are, in order: user, alert text, message, and, for cheers, an image path and
            // more.
            Assert.True(Harness.WaitUntil(() => (entry = Harness.Get("/alertbox")).StartsWith(user + "\n")), "no alert for " + user);
            return entry.Split('\n');
        }

        static void Notice(string msgId, string user, string tags, string message = "")
        {
            // Builds a raw IRC USERNOTICE with the display name, the lowercase login, the msg-id
            // and extra tags. A message is added after " :" only when it is not empty.
            Harness.Chat.Send("@display-name=" + user + ";login=" + user.ToLower() + ";msg-id=" + msgId + ";" + tags + " :tmi.twitch.tv USERNOTICE #" + Harness.Channel + (message == "" ? "" : " :" + message));
        }

        [Fact]
        public void ChatEventsReachTheAlertBoxOneByOne()
        {
            // With the subathon off, these subs add no time.
            Config.Write("Enabled", "false", "Subathon");
            Notice("sub", "EvPrime", "msg-param-sub-plan=Prime");
            Assert.Equal(new[] { "EvPrime", "Subscribed with a Twitch Prime!", "" }, Alert("EvPrime").Take(3));
            Notice("resub", "EvResub", "msg-param-sub-plan=1000;msg-param-cumulative-months=5", "Five months here");
            Assert.Equal(new[] { "EvResub", "is now a Tier 1 subscriber!", "Five months here" }, Alert("EvResub").Take(3));
            Notice("subgift", "EvGifter", "msg-param-sub-plan=2000;msg-param-recipient-display-name=EvLucky;msg-param-recipient-user-name=evlucky");
            // A gifted sub keeps the %msg% placeholder in its text and gives the recipient's
            // display name as the third line.
            Assert.Equal(new[] { "EvGifter", "gifted %msg% a Tier 2 subscription!", "EvLucky" }, Alert("EvGifter").Take(3));
            Notice("submysterygift", "EvCommunity", "msg-param-sub-plan=3000;msg-param-mass-gift-count=5");
            // For a community gift the third line is the gift count, 5.
            Assert.Equal(new[] { "EvCommunity", "has gifted %msg% Tier 3 subscriptions to the community!", "5" }, Alert("EvCommunity").Take(3));
            Notice("raid", "EvRaider", "msg-param-viewerCount=42");
            Assert.Equal(new[] { "EvRaider", "Raided with %msg% viewers!", "42" }, Alert("EvRaider").Take(3));
            Notice("anongiftpaidupgrade", "EvContinue", "msg-param-months=2");
            Assert.Equal(new[] { "EvContinue", "has continued their gifted subscription!", "" }, Alert("EvContinue").Take(3));
            // The bits=100 tag turns a chat message into a cheer; its text becomes "cheered! x100"
            // and the whole message is kept.
            Harness.Say("EvCheer", "Cheer100 nice run", "bits=100");
            var cheer = Alert("EvCheer");
            Assert.Equal(new[] { "EvCheer", "cheered! x100", "Cheer100 nice run", "", "assets/alert/example.webp" }, cheer.Take(5));
            // A cheer entry has seven lines; only the first five are pinned.
            Assert.Equal(7, cheer.Length);
        }

        [Fact]
        public void SubsAddSubathonTimeWhileItIsEnabled()
        {
            // The subathon is on and unpaused, with per-tier amounts and Tier2 worth 17.
            foreach (var setting in new[] { "Enabled=true", "Paused=false", "IncreasePerTier=true", "Tier2=17" })
                Config.Write(setting.Split('=')[0], setting.Split('=')[1], "Subathon");
            // The subathon state is locked while it is reset, because its countdown changes the
            // same fields.
            lock (MySubaton)
            {
                MySubaton.TimerAdd.Clear();
                MySubaton.IsOver = false;
                MySubaton.Timer = 1000;
            }
            Notice("sub", "EvMarathon", "msg-param-sub-plan=2000");
            string[] timer = null;
            Assert.True(Harness.WaitUntil(() => (timer = Harness.Get("/subathontimer").Split('\n'))[0] == "17"), "no subathon time added");
            // The first line is the added amount, 17, and the second is the timer: 1000 + 17 =
            // 1017, less up to seven seconds that may have counted down in the meantime.
            Assert.InRange(int.Parse(timer[1]), 1010, 1017);
            Config.Write("Enabled", "false", "Subathon");
        }

        [Fact]
        public void PubSubRedemptionsAreLoggedAndFollowsReachTheAlertBox()
        {
            // The bot must have sent LISTEN for the follow and channel-points topics of channel
            // 1001 before anything is pushed.
            Assert.True(Harness.WaitUntil(() => FakePubSub.Topics.Contains("following.1001") && FakePubSub.Topics.Contains("channel-points-channel-v1.1001")), "the bot did not listen on PubSub");
            var log = new StringWriter();
            var tee = TextWriter.Synchronized(log);
            var console = Console.Out;
            // Console output goes to a synchronized writer, and IsDebug makes the bot print each
            // redemption field.
            Console.SetOut(tee);
            Program.IsDebug = true;
            try
            {
                FakePubSub.Push("channel-points-channel-v1.1001", new JObject { ["type"] = "reward-redeemed", ["data"] = new JObject { ["redemption"] = new JObject {
                    ["id"] = "r-77", ["user"] = new JObject { ["login"] = "evredeemer", ["display_name"] = "EvRedeemer" }, ["user_input"] = "drink water", ["status"] = "UNFULFILLED",
                    ["reward"] = new JObject { ["id"] = "w-1", ["title"] = "Hydrate", ["prompt"] = "Sip", ["cost"] = 500 } } } });
                // Locking tee waits out any write in progress, since the synchronized writer's
                // methods lock on the writer itself.
                Assert.True(Harness.WaitUntil(() => { lock (tee) return log.ToString().Contains("[e.Status] >> UNFULFILLED"); }), "the redemption was not logged");
            }
            finally
            {
                // Console and debug mode are restored even when the redemption never shows up.
                Console.SetOut(console);
                Program.IsDebug = false;
            }
            // Once the status line is there, every redemption field is checked against the pushed
            // JSON.
            foreach (var field in new[] { "[e.Login] >> evredeemer", "[e.Message] >> drink water", "[e.RewardTitle] >> Hydrate", "[e.RewardCost] >> 500", "[e.RedemptionId] >> r-77" })
                Assert.Contains(field, log.ToString());

            // A PubSub follow message becomes a follower entry in the alert box.
            FakePubSub.Push("following.1001", new JObject { ["display_name"] = "EvFollower", ["username"] = "evfollower", ["user_id"] = "55" });
            Assert.Equal(new[] { "EvFollower", "is now following!", "" }, Alert("EvFollower").Take(3));
        }

        [Fact]
        public void StreamStatusFollowsHelixAndGoingLiveIsAnnouncedOnDiscord()
        {
            Config.Write("ChannelID", "930000000000000002", "Discord-StreamAnnounce");
            // An earlier test may have left the stream live, so it is taken offline first to make
            // going live a fresh change.
            if (TwitchBot.IsStreaming)
            {
                Harness.Helix.Live = false;
                Assert.True(Harness.WaitUntil(() => !TwitchBot.IsStreaming), "still live");
            }
            // The title gets a tick count so the announcement found below belongs to this run.
            Harness.Helix.Title = "Event night " + Environment.TickCount;
            Harness.Helix.Game = "Celeste";
            Harness.Helix.Live = true;
            Assert.True(Harness.WaitUntil(() => TwitchBot.IsStreaming && Program.Bot.TitleText == Harness.Helix.Title && Program.Bot.CategoryText == "Celeste"), "the stream did not go live");
            string announce = null;
            // Takes the latest Discord gateway line with the live text and this run's title.
            Assert.True(Harness.WaitUntil(() => (announce = Harness.Gateway.Received.LastOrDefault(l => l.Contains("is now live! Come say hi!") && l.Contains(Harness.Helix.Title))) != null), "no Discord announcement");
            Assert.Contains("930000000000000002", announce);
            // The announcement carries the channel's live thumbnail at 600x350.
            Assert.Contains("live_testchannel-600x350.jpg", announce);

            Harness.Helix.Live = false;
            Assert.True(Harness.WaitUntil(() => !TwitchBot.IsStreaming), "the stream did not go offline");
        }

        [Fact]
        public void TitleAndGameFromAModeratorReachHelixAndTheAuditLogButNotFromAViewer()
        {
            // The viewer's !title must reach neither Helix nor the audit log.
            Harness.Say("EvViewer", "!title viewer title");
            Harness.Say("EvMod", "!title Moderated title", "badges=moderator/1;mod=1");
            Assert.True(Harness.WaitUntil(() => Harness.Helix.Patches.Contains("{\"title\":\"Moderated title\"}")), "no title change");
            Harness.Say("EvMod", "!game Celeste", "badges=moderator/1;mod=1");
            // The fake Helix maps Celeste to game id 7, so the game change is sent as that id.
            Assert.True(Harness.WaitUntil(() => Harness.Helix.Patches.Contains("{\"game_id\":\"7\"}")), "no game change");
            // The audit log holds the newest entry first, so the game change comes before the
            // title change.
            Assert.Equal(new[] { "evmod Updated the game category to \"Celeste\"", "evmod Updated the stream title to \"Moderated title\"" }, AuditLog._LogData.Take(2).Select(l => l.User + " " + l.Message));
            Assert.DoesNotContain(Harness.Helix.Patches, p => p.Contains("viewer title"));
            Assert.DoesNotContain(AuditLog._LogData, l => l.Message.Contains("viewer title"));
        }

        [Fact]
        public void AlertTextsHaveGiftedFormsForTiersOnlyAndReadTheirSettings()
        {
            for (int tier = 1; tier <= 3; tier++)
            {
                var alert = (AlertBoxValue)Enum.Parse(typeof(AlertBoxValue), "TwitchTier" + tier);
                // Each tier has a gifted form. Follower gives the same text either way, and None
                // gives an empty string.
                Assert.Equal("is now a Tier " + tier + " subscriber!", GrabDefaultAlertMessage(alert, false));
                Assert.Equal("gifted %msg% a Tier " + tier + " subscription!", GrabDefaultAlertMessage(alert, true));
            }
            Assert.Equal("is now following!", GrabDefaultAlertMessage(AlertBoxValue.Follower, true));
            Assert.Equal("", GrabDefaultAlertMessage(AlertBoxValue.None, false));

            var settings = new[] { "TextGift=%msg% got a gift", "Volume=35", "Time=4.5", "Img=assets/alert/gift.webp", "Snd=gift.ogg" };
            foreach (var setting in settings)
                Config.Write("Default_Alert_TwitchTier2_" + setting.Split('=')[0], setting.Split('=')[1], "WebServer");
            // Volume 35 is read as 0.35 and Time as 4.5. The output stays the default, because
            // TextGift only sets the gifted text.
            GetAlertConfigInfo(AlertBoxValue.TwitchTier2, out string img, out string snd, out string output, out string gifted, out float volume, out float time);
            Assert.Equal(new object[] { "assets/alert/gift.webp", "gift.ogg", "is now a Tier 2 subscriber!", "%msg% got a gift", 0.35f, 4.5f }, new object[] { img, snd, output, gifted, volume, time });

            var queue = Queue("m_TodaysAlertLog");
            lock (queue) queue.Clear();
            // A gifted Tier 2 sub uses TextGift and an ungifted one the default text. A raid
            // marked as gifted still gets the raid text, since only tiers have gifted forms.
            SendDisplayAlertBox(AlertBoxValue.TwitchTier2, "EvGiver", "EvFriend", true);
            SendDisplayAlertBox(AlertBoxValue.TwitchTier2, "EvSelf", "", false);
            SendDisplayAlertBox(AlertBoxValue.Raid, "EvRaid", "3", true);
            Assert.Equal(new[] { "%msg% got a gift", "is now a Tier 2 subscriber!", "Raided with %msg% viewers!" }, queue.Cast<Logger.AlertBox>().Select(a => a.Output));
            // Writing empty values brings back the defaults for later tests.
            foreach (var setting in settings)
                Config.Write("Default_Alert_TwitchTier2_" + setting.Split('=')[0], "", "WebServer");
        }

        [Fact]
        public void BitsSplitIntoTheCountAndTheWholeMessage()
        {
            var queue = Queue("m_TodaysAlertLog");
            lock (queue) queue.Clear();
            // The value is split at the first '|' only: "250|left | right" gives the count 250 and
            // the message "left | right".
            SendDisplayAlertBox(AlertBoxValue.Bits, "EvBits", "250|left | right");
            SendDisplayAlertBox(AlertBoxValue.Bits, "EvBits", "1|");
            // A custom Bits text fills %bits% with the count, so "7|hi" gives "threw 7 bits".
            Config.Write("Default_Alert_Bits_Text", "threw %bits% bits", "WebServer");
            SendDisplayAlertBox(AlertBoxValue.Bits, "EvBits", "7|hi");
            Config.Write("Default_Alert_Bits_Text", "", "WebServer");
            Assert.Equal(new[] { "cheered! x250/left | right", "cheered! x1/", "threw 7 bits/hi" }, queue.Cast<Logger.AlertBox>().Select(a => a.Output + "/" + a.Message));
        }

        [Fact]
        public void SubathonTimeTestAddsEachTiersAmount()
        {
            // SubathonTimeTest adds time even while the subathon is disabled.
            Config.Write("Enabled", "false", "Subathon");
            foreach (var setting in new[] { "Tier1=11", "Tier2=22", "Tier3=33" })
                Config.Write(setting.Split('=')[0], setting.Split('=')[1], "Subathon");
            var added = new List<int>();
            foreach (var increasePerTier in new[] { "true", "false" })
            {
                Config.Write("IncreasePerTier", increasePerTier, "Subathon");
                foreach (var plan in new[] { SubscriptionPlan.Prime, SubscriptionPlan.Tier1, SubscriptionPlan.Tier2, SubscriptionPlan.Tier3 })
                {
                    lock (MySubaton) MySubaton.TimerAdd.Clear();
                    SubathonTimeTest(plan);
                    Assert.True(Harness.WaitUntil(() => MySubaton.TimerAdd.Count == 1));
                    added.Add(MySubaton.TimerAdd[0]);
                }
            }
            // With IncreasePerTier on, Prime and Tier1 add 11, Tier2 22 and Tier3 33. With it off,
            // every plan adds the Tier1 amount, 11.
            Assert.Equal(new[] { 11, 11, 22, 33, 11, 11, 11, 11 }, added);
        }

        [Fact]
        public void SubathonCountdownHoldsWhilePausedEndsAtZeroAndStartsAgainWhenReenabled()
        {
            // The configured Timer of 5 is the value the countdown starts again from. The live
            // timer is set to 2 below.
            foreach (var setting in new[] { "Enabled=true", "Paused=true", "Timer=5" })
                Config.Write(setting.Split('=')[0], setting.Split('=')[1], "Subathon");
            lock (MySubaton)
            {
                MySubaton.TimerAdd.Clear();
                MySubaton.IsOver = false;
                MySubaton.Timer = 2;
            }
            // The first line is 0 because no time was added; the timer holds at 2 while paused,
            // even after more than a second.
            Assert.Equal("0\n2", Harness.Get("/subathontimer"));
            Thread.Sleep(1100);
            Assert.Equal("0\n2", Harness.Get("/subathontimer"));

            Config.Write("Paused", "false", "Subathon");
            // Unpaused, the timer counts down to 0, and the code itself turns Enabled off within
            // six seconds.
            Assert.True(Harness.WaitUntil(() => Harness.Get("/subathontimer") == "0\n0" && !Config.Read(true, "Enabled", "Subathon"), 6000), "the countdown did not end");
            Assert.True(MySubaton.IsOver);
            // At the end the live timer is set back to the configured 5.
            Assert.Equal(5, MySubaton.Timer);

            Config.Write("Enabled", "true", "Subathon");
            Config.Write("Paused", "true", "Subathon");
            // Enabling again shows 5 and clears IsOver.
            Assert.Equal("0\n5", Harness.Get("/subathontimer"));
            Assert.False(MySubaton.IsOver);
            Config.Write("Enabled", "false", "Subathon");
        }
    }

    /// <summary>
    /// Twitch's PubSub on a loopback port: a WebSocket server (handshake by hand) that keeps the
    /// topics each LISTEN names and pushes MESSAGE frames to every connected client.
    /// </summary>
    public static class FakePubSub
    {
        /// <summary>
        /// The address of this server; the header says Harness points TWITCH_PUBSUB at it.
        /// </summary>
        public static readonly string Url;
        public static readonly List<string> Topics = new List<string>();
        /// <summary>
        /// The streams of connected clients, added after their handshake and locked on every use.
        /// </summary>
        static readonly List<NetworkStream> Clients = new List<NetworkStream>();

        static FakePubSub()
        {
            // Port 0 lets the operating system choose a free loopback port, which the Url then
            // carries.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "ws://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            // Accepts clients forever on a background thread, serving each on its own background
            // thread.
            new Thread(() =>
            {
                while (true)
                {
                    var stream = listener.AcceptTcpClient().GetStream();
                    new Thread(() => Serve(stream)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        static void Serve(NetworkStream stream)
        {
            try
            {
                string request = "";
                // Reads the HTTP upgrade request one byte at a time until the blank line that ends
                // the headers.
                while (!request.EndsWith("\r\n\r\n"))
                    request += (char)stream.ReadByte();
                // Takes the key after the 18 characters of "Sec-WebSocket-Key:".
                string key = request.Split('\n').First(l => l.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase)).Substring(18).Trim();
                // The accept value is the Base64 of the SHA-1 of the key joined with the fixed
                // WebSocket GUID, as RFC 6455 requires.
                string accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                var reply = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                stream.Write(reply, 0, reply.Length);
                lock (Clients) Clients.Add(stream);
                var reader = new BinaryReader(stream);
                while (true)
                {
                    // A client frame: masked, short or 16-bit length.
                    reader.ReadByte();
                    // The low seven bits of the second byte give the length. The value 126 means a
                    // 16-bit length follows, in big-endian order.
                    long length = reader.ReadByte() & 127;
                    if (length == 126)
                        length = reader.ReadByte() << 8 | reader.ReadByte();
                    var mask = reader.ReadBytes(4);
                    // Client frames are masked, so each byte is XORed with the mask byte at its
                    // position mod 4.
                    var data = reader.ReadBytes((int)length).Select((b, i) => (byte)(b ^ mask[i % 4])).ToArray();
                    var frame = JObject.Parse(Encoding.UTF8.GetString(data));
                    // Only LISTEN frames are recorded: each topic they name is added to Topics.
                    // Other frame types are read and dropped.
                    if ((string)frame["type"] == "LISTEN")
                        lock (Topics) Topics.AddRange(frame["data"]["topics"].Select(t => (string)t));
                }
            }
            catch (Exception) { }
        }

        public static void Push(string topic, JObject message)
        {
            // The message is sent as a JSON string inside data.message, as PubSub frames carry it.
            var frame = new JObject { ["type"] = "MESSAGE", ["data"] = new JObject { ["topic"] = topic, ["message"] = message.ToString(Newtonsoft.Json.Formatting.None) } };
            var data = Encoding.UTF8.GetBytes(frame.ToString(Newtonsoft.Json.Formatting.None));
            // 0x81 marks a final text frame. Lengths under 126 fit in one byte; longer ones use
            // 126 and then two bytes, big-endian.
            var head = data.Length < 126 ? new byte[] { 0x81, (byte)data.Length } : new byte[] { 0x81, 126, (byte)(data.Length >> 8), (byte)data.Length };
            lock (Clients)
            {
                // The loop runs over a copy, so a client can be removed from the list during it.
                foreach (var client in Clients.ToList())
                {
                    try
                    {
                        client.Write(head.Concat(data).ToArray(), 0, head.Length + data.Length);
                    }
                    catch (IOException)
                    {
                        // A client whose write fails is dropped.
                        Clients.Remove(client);
                    }
                }
            }
        }
    }
}
