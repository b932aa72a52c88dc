/*
 * One chat user as the chat commands see them, read from the Twitch chat message they sent.
 */
using TwitchLib.Client.Models;

namespace AllaVia
{
    /// <summary>
    /// Wraps the ChatMessage that TwitchBot.OnMessage receives, so the chat commands, CArguments
    /// and the moderation code can ask who sent a line and with which rights without reaching into
    /// TwitchLib themselves.
    /// </summary>
    public class CArgumentClient
    {
        /// <summary>
        /// Set only by the constructor; every method below reads straight from it, so it must not
        /// be null when they are called.
        /// </summary>
        public ChatMessage Message { get; private set; }

        public CArgumentClient(ChatMessage message)
        {
            Message = message;
        }

        public string GetUsername() { return Message.Username; }
        public string GetDisplayname() { return Message.DisplayName; }
        public bool IsBroadcaster() { return Message.IsBroadcaster; }
        public bool IsModerator() { return Message.IsModerator; }
        public bool IsVIP() { return Message.IsVip; }
        public bool IsSubscriber() { return Message.IsSubscriber; }
        public bool IsPartner() { return Message.IsPartner; }
        public bool IsTurbo() { return Message.IsTurbo; }
        public bool IsSkippingSubMode() { return Message.IsSkippingSubMode; }
        public int Bits() { return Message.Bits; }
        public double BitsInDollars() { return Message.BitsInDollars; }
        public int SubscriberMonthCount() { return Message.SubscribedMonthCount; }
        /// <summary>
        /// A property rather than a method like its neighbours: the sender's chat colour, exactly
        /// as TwitchLib gives it.
        /// </summary>
        public string get_color { get { return Message.ColorHex; } }
    }
}
