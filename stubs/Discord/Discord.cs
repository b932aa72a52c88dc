/*
 * Replaces Discord.Net's core namespace (Discord.Net is served only for net8+): the enums, value
 * types, builders and entity interfaces the bot uses. Embeds and components are carried whole and
 * turned into Discord's JSON shapes for the gateway stand-in (see WebSocket.cs).
 * Also holds Discord.Interactions' EnabledInDmAttribute and Discord.Rest's RestUserMessage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Discord.Audio;
using Newtonsoft.Json.Linq;

namespace Discord
{
    [Flags]
    public enum GatewayIntents
    {
        None = 0, Guilds = 1 << 0, GuildMembers = 1 << 1, GuildBans = 1 << 2, GuildEmojis = 1 << 3,
        GuildIntegrations = 1 << 4, GuildWebhooks = 1 << 5, GuildInvites = 1 << 6, GuildVoiceStates = 1 << 7,
        GuildPresences = 1 << 8, GuildMessages = 1 << 9, GuildMessageReactions = 1 << 10, GuildMessageTyping = 1 << 11,
        DirectMessages = 1 << 12, DirectMessageReactions = 1 << 13, DirectMessageTyping = 1 << 14,
        MessageContent = 1 << 15, GuildScheduledEvents = 1 << 16,
    }

    public enum TokenType { Bearer = 1, Bot = 2 }
    public enum MessageSource { System, User, Bot, Webhook }
    public enum ButtonStyle { Primary = 1, Secondary = 2, Success = 3, Danger = 4, Link = 5 }
    public enum LogSeverity { Critical, Error, Warning, Info, Verbose, Debug }

    public struct LogMessage
    {
        public LogSeverity Severity { get; }
        public string Source { get; }
        public string Message { get; }
        public Exception Exception { get; }

        public LogMessage(LogSeverity severity, string source, string message, Exception exception = null)
        {
            Severity = severity; Source = source; Message = message; Exception = exception;
        }

        /// <summary>
        /// One line with no time stamp, whereas Discord.Net's ToString starts with the local time
        /// by default.
        /// </summary>
        public override string ToString() { return $"{Severity} {Source}: {Message} {Exception}"; }
    }

    public struct Optional<T>
    {
        private readonly T _value;
        public bool IsSpecified { get; }
        public T Value => IsSpecified ? _value : throw new InvalidOperationException("This property has no value set.");

        public Optional(T value) { _value = value; IsSpecified = true; }
        public static Optional<T> Unspecified => default(Optional<T>);
        public static implicit operator Optional<T>(T value) { return new Optional<T>(value); }
        public override string ToString() { return IsSpecified ? _value?.ToString() : "Unspecified"; }
    }

    public struct Color
    {
        public uint RawValue { get; }

        public Color(int r, int g, int b)
        {
            if (r < 0 || r > 255 || g < 0 || g > 255 || b < 0 || b > 255)
                throw new ArgumentOutOfRangeException(nameof(r), "A colour value must be within [0,255].");
            RawValue = ((uint)r << 16) | ((uint)g << 8) | (uint)b;
        }

        public override string ToString() { return "#" + RawValue.ToString("X6"); }
    }

    public class Embed
    {
        public string Title { get; internal set; }
        public string Description { get; internal set; }
        public string Url { get; internal set; }
        public Color? Color { get; internal set; }
        public string ImageUrl { get; internal set; }
        public string ThumbnailUrl { get; internal set; }

        internal JObject ToJson()
        {
            var o = new JObject { ["type"] = "rich" };
            if (Title != null) o["title"] = Title;
            if (Description != null) o["description"] = Description;
            if (Url != null) o["url"] = Url;
            if (Color.HasValue) o["color"] = Color.Value.RawValue;
            if (ImageUrl != null) o["image"] = new JObject { ["url"] = ImageUrl };
            if (ThumbnailUrl != null) o["thumbnail"] = new JObject { ["url"] = ThumbnailUrl };
            return o;
        }
    }

    public class EmbedBuilder
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public Color? Color { get; set; }
        public string ImageUrl { get; set; }
        public string ThumbnailUrl { get; set; }

        /// <summary>
        /// Checks only the title and description lengths; Discord.Net's Build also rejects an embed
        /// whose combined text exceeds 6000 characters.
        /// </summary>
        public Embed Build()
        {
            // Discord's limits on an embed's title and description
            if (Title != null && Title.Length > 256)
                throw new ArgumentException("Title length must be less than or equal to 256.", nameof(Title));
            if (Description != null && Description.Length > 4096)
                throw new ArgumentException("Description length must be less than or equal to 4096.", nameof(Description));
            return new Embed { Title = Title, Description = Description, Url = Url, Color = Color, ImageUrl = ImageUrl, ThumbnailUrl = ThumbnailUrl };
        }
    }

    public class ButtonComponent
    {
        public string Label { get; internal set; }
        public string CustomId { get; internal set; }
        public ButtonStyle Style { get; internal set; }
    }

    public class MessageComponent
    {
        public IReadOnlyList<ButtonComponent> Buttons { get; internal set; }

        // One action row (type 1) holding the buttons (type 2)
        internal JArray ToJson()
        {
            var row = new JArray();
            foreach (var b in Buttons)
                row.Add(new JObject { ["type"] = 2, ["label"] = b.Label, ["custom_id"] = b.CustomId, ["style"] = (int)b.Style });
            return new JArray { new JObject { ["type"] = 1, ["components"] = row } };
        }
    }

    public class ComponentBuilder
    {
        private readonly List<ButtonComponent> _buttons = new List<ButtonComponent>();

        public ComponentBuilder WithButton(string label = null, string customId = null, ButtonStyle style = ButtonStyle.Primary)
        {
            if (string.IsNullOrEmpty(customId) || customId.Length > 100)
                throw new ArgumentException("A button needs a custom id of 1 to 100 characters.", nameof(customId));
            if (_buttons.Exists(b => b.CustomId == customId))
                throw new ArgumentException("Custom ids must be unique within a message.", nameof(customId));
            if (_buttons.Count >= 5)
                throw new InvalidOperationException("An action row holds at most 5 buttons.");
            _buttons.Add(new ButtonComponent { Label = label, CustomId = customId, Style = style });
            return this;
        }

        public MessageComponent Build() { return new MessageComponent { Buttons = _buttons.ToArray() }; }
    }

    public class Emote
    {
        public string Name { get; private set; }
        public ulong Id { get; private set; }
        public bool Animated { get; private set; }

        // Parses a custom emote's text form: <:name:id> or <a:name:id>
        public static bool TryParse(string text, out Emote result)
        {
            result = null;
            if (text == null || text.Length < 6 || text[0] != '<' || text[text.Length - 1] != '>')
                return false;
            var parts = text.Substring(1, text.Length - 2).Split(':');
            if (parts.Length != 3 || (parts[0] != "" && parts[0] != "a") || parts[1] == "" || !ulong.TryParse(parts[2], out var id))
                return false;
            result = new Emote { Name = parts[1], Id = id, Animated = parts[0] == "a" };
            return true;
        }

        public override string ToString() { return $"<{(Animated ? "a" : "")}:{Name}:{Id}>"; }
    }

    public interface IMessage
    {
        ulong Id { get; }
        string Content { get; }
    }

    public interface IUserMessage : IMessage { }

    public interface IChannel
    {
        ulong Id { get; }
        string Name { get; }
    }

    public interface IMessageChannel : IChannel
    {
        Task<IUserMessage> SendMessageAsync(string text = null, bool isTTS = false, Embed embed = null, MessageComponent components = null, Embed[] embeds = null);
    }

    public interface IGuild
    {
        ulong Id { get; }
        string Name { get; }
    }

    public interface IGuildChannel : IChannel
    {
        IGuild Guild { get; }
    }

    public interface IVoiceChannel : IGuildChannel
    {
        Task<IAudioClient> ConnectAsync(bool selfDeaf = false, bool selfMute = false, bool external = false);
    }

    public interface IRole
    {
        ulong Id { get; }
        string Name { get; }
    }

    public interface IUser
    {
        ulong Id { get; }
        string Username { get; }
        bool IsBot { get; }
        string Mention { get; }
        string GetAvatarUrl();
        Task<IUserMessage> SendMessageAsync(string text = null, bool isTTS = false, Embed embed = null, MessageComponent components = null, Embed[] embeds = null);
    }

    public interface IGuildUser : IUser
    {
        IReadOnlyCollection<ulong> RoleIds { get; }
        Task AddRoleAsync(IRole role);
    }

    public interface IVoiceState
    {
        IVoiceChannel VoiceChannel { get; }
    }
}

namespace Discord.Interactions
{
    // Marks whether an application command may be used in direct messages; text commands ignore it.
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class EnabledInDmAttribute : Attribute
    {
        public bool IsEnabled { get; }
        public EnabledInDmAttribute(bool isEnabled) { IsEnabled = isEnabled; }
    }
}

namespace Discord.Rest
{
    // A message the bot sent (what the send calls return)
    public class RestUserMessage : IUserMessage
    {
        public ulong Id { get; internal set; }
        public string Content { get; internal set; }
        public ulong ChannelId { get; internal set; }
    }
}
