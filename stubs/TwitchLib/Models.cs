/*
 * Replaces TwitchLib.Client's model and event types: one chat message with its IRCv3 tags parsed
 * (badges, bits, roles, months, colour, emotes), the emote set, the subscription plan, the bot's
 * login, a USERNOTICE event (subs, gifts, raids) and the chat client's event arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TwitchLib.Client.Enums
{
    public enum SubscriptionPlan { NotSet, Prime, Tier1, Tier2, Tier3 }
}

namespace TwitchLib.Client.Models
{
    using TwitchLib.Client.Enums;

    public class ConnectionCredentials
    {
        public string TwitchUsername { get; }
        public string TwitchOAuth { get; }

        public ConnectionCredentials(string username, string oauth)
        {
            TwitchUsername = (username ?? "").ToLowerInvariant();
            oauth = oauth ?? "";
            TwitchOAuth = oauth.StartsWith("oauth:") ? oauth : "oauth:" + oauth;
        }
    }

    public class Emote
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        public string ImageUrl { get; set; }
    }

    public class EmoteSet
    {
        public List<Emote> Emotes { get; set; } = new List<Emote>();

        public EmoteSet() { }

        /// <summary>
        /// Reads an emotes tag ("25:0-4,12-16/1902:6-10"); positions count code points of the message.
        /// The emotes come sorted by their position.
        /// </summary>
        public EmoteSet(string tag, string message)
        {
            if (string.IsNullOrEmpty(tag))
                return;
            var offsets = new List<int>();
            for (int i = 0; i < message.Length; i++)
            {
                offsets.Add(i);
                if (char.IsHighSurrogate(message[i]))
                    i++;
            }
            offsets.Add(message.Length);
            foreach (string entry in tag.Split('/'))
            {
                int colon = entry.IndexOf(':');
                if (colon <= 0)
                    continue;
                string id = entry.Substring(0, colon);
                foreach (string range in entry.Substring(colon + 1).Split(','))
                {
                    string[] se = range.Split('-');
                    if (se.Length != 2 || !int.TryParse(se[0], out int start) || !int.TryParse(se[1], out int end) || start > end || end + 1 >= offsets.Count)
                        continue;
                    Emotes.Add(new Emote
                    {
                        Id = id,
                        StartIndex = start,
                        EndIndex = end,
                        Name = message.Substring(offsets[start], offsets[end + 1] - offsets[start]),
                        ImageUrl = "https://static-cdn.jtvnw.net/emoticons/v2/" + id + "/default/dark/1.0"
                    });
                }
            }
            Emotes = Emotes.OrderBy(e => e.StartIndex).ToList();
        }
    }

    /// <summary>
    /// Only these tags are kept here, while TwitchLib's ChatMessage also carries others, such as
    /// the message Id and RoomId.
    /// </summary>
    public class ChatMessage
    {
        public string Username { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string ColorHex { get; set; } = "";
        public string Message { get; set; } = "";
        public string Channel { get; set; } = "";
        public string UserId { get; set; } = "";
        public bool IsBroadcaster { get; set; }
        public bool IsModerator { get; set; }
        public bool IsVip { get; set; }
        public bool IsSubscriber { get; set; }
        public bool IsPartner { get; set; }
        public bool IsTurbo { get; set; }
        public bool IsSkippingSubMode { get; set; }
        public int Bits { get; set; }
        public double BitsInDollars { get; set; }
        public int SubscribedMonthCount { get; set; }
        public EmoteSet EmoteSet { get; set; } = new EmoteSet();
        public List<KeyValuePair<string, string>> Badges { get; set; } = new List<KeyValuePair<string, string>>();

        public ChatMessage() { }

        internal ChatMessage(IrcMessage m)
        {
            Username = m.Nick.ToLowerInvariant();
            DisplayName = m.Tag("display-name") != "" ? m.Tag("display-name") : Username;
            ColorHex = m.Tag("color");
            Channel = m.Params.Count > 0 ? m.Params[0].TrimStart('#') : "";
            UserId = m.Tag("user-id");
            Message = m.Trailing;
            // A /me message is unwrapped here with nothing left to mark it, where TwitchLib's
            // ChatMessage sets IsMe.
            if (Message.StartsWith("\u0001ACTION ") && Message.EndsWith("\u0001"))
                Message = Message.Substring(8, Message.Length - 9);
            Badges = ParseBadges(m.Tag("badges"));
            var info = ParseBadges(m.Tag("badge-info"));
            bool Has(string badge) => Badges.Any(b => b.Key == badge);
            IsBroadcaster = Has("broadcaster");
            IsModerator = m.Tag("mod") == "1" || Has("moderator");
            IsVip = m.Tags.ContainsKey("vip") || Has("vip");
            IsSubscriber = m.Tag("subscriber") == "1" || Has("subscriber") || Has("founder");
            IsPartner = Has("partner");
            IsTurbo = m.Tag("turbo") == "1" || Has("turbo");
            IsSkippingSubMode = m.Tag("msg-id") == "skip-subs-mode-message";
            int.TryParse(m.Tag("bits"), out int bits);
            Bits = bits;
            BitsInDollars = bits / 100.0; // a streamer gets one cent per bit
            var months = info.FirstOrDefault(b => b.Key == "subscriber" || b.Key == "founder");
            int.TryParse(months.Value, out int count);
            SubscribedMonthCount = count;
            EmoteSet = new EmoteSet(m.Tag("emotes"), Message);
        }

        internal static List<KeyValuePair<string, string>> ParseBadges(string tag)
        {
            var list = new List<KeyValuePair<string, string>>();
            foreach (string b in tag.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int slash = b.IndexOf('/');
                list.Add(slash < 0 ? new KeyValuePair<string, string>(b, "") : new KeyValuePair<string, string>(b.Substring(0, slash), b.Substring(slash + 1)));
            }
            return list;
        }
    }

    /// <summary>
    /// A USERNOTICE: MsgId is sub, resub, subgift, submysterygift, raid, giftpaidupgrade,
    /// anongiftpaidupgrade (or another kind Twitch sends); Tags holds every tag.
    /// </summary>
    public class UserNotice
    {
        public string MsgId { get; set; } = "";
        public string Login { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string Message { get; set; } = "";
        public string SystemMessage { get; set; } = "";
        public SubscriptionPlan Plan { get; set; }
        public int CumulativeMonths { get; set; }
        public string RecipientDisplayName { get; set; } = "";
        public string RecipientUserName { get; set; } = "";
        public int MassGiftCount { get; set; }
        public string ViewerCount { get; set; } = "";
        public Dictionary<string, string> Tags { get; set; } = new Dictionary<string, string>();

        public UserNotice() { }

        internal UserNotice(IrcMessage m)
        {
            Tags = m.Tags;
            MsgId = m.Tag("msg-id");
            Login = m.Tag("login");
            DisplayName = m.Tag("display-name") != "" ? m.Tag("display-name") : Login;
            Message = m.Params.Count > 1 ? m.Trailing : "";
            SystemMessage = m.Tag("system-msg");
            Plan = ParsePlan(m.Tag("msg-param-sub-plan"));
            int.TryParse(m.Tag("msg-param-cumulative-months"), out int months);
            CumulativeMonths = months;
            RecipientUserName = m.Tag("msg-param-recipient-user-name");
            RecipientDisplayName = m.Tag("msg-param-recipient-display-name") != "" ? m.Tag("msg-param-recipient-display-name") : RecipientUserName;
            int.TryParse(m.Tag("msg-param-mass-gift-count"), out int count);
            MassGiftCount = count;
            ViewerCount = m.Tag("msg-param-viewerCount");
        }

        public static SubscriptionPlan ParsePlan(string plan)
        {
            switch (plan)
            {
                case "Prime": return SubscriptionPlan.Prime;
                case "1000": return SubscriptionPlan.Tier1;
                case "2000": return SubscriptionPlan.Tier2;
                case "3000": return SubscriptionPlan.Tier3;
            }
            return SubscriptionPlan.NotSet;
        }
    }
}

namespace TwitchLib.Client.Events
{
    using TwitchLib.Client.Models;

    public class OnMessageReceivedArgs : EventArgs { public ChatMessage ChatMessage { get; set; } }
    /// <summary>
    /// Every USERNOTICE kind arrives as this one argument type through OnUserNotice.
    /// TwitchLib.Client splits these into separate events such as OnNewSubscriber, OnReSubscriber,
    /// OnGiftedSubscription and OnRaidNotification.
    /// </summary>
    public class OnUserNoticeArgs : EventArgs { public string Channel { get; set; } public UserNotice UserNotice { get; set; } }
    /// <summary>A user who joined or left the channel (for OnJoinedChannel, the bot itself).</summary>
    public class OnUserArgs : EventArgs { public string Channel { get; set; } public string Username { get; set; } }
}
