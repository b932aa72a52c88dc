/*
 * Replaces TwitchLib.Api: the few Helix calls the bot makes, over HTTP with JSON (user by login,
 * channel title and game read and changed, game id by name, the live stream, chat badges).
 * Address: TWITCH_HELIX (base URL), default https://api.twitch.tv/helix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TwitchLib.Api
{
    public class HelixUser
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("login")] public string Login { get; set; }
        [JsonProperty("display_name")] public string DisplayName { get; set; }
    }

    public class HelixChannel
    {
        [JsonProperty("broadcaster_id")] public string BroadcasterId { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("game_id")] public string GameId { get; set; }
        [JsonProperty("game_name")] public string GameName { get; set; }
    }

    public class HelixStream
    {
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("game_name")] public string GameName { get; set; }
        [JsonProperty("thumbnail_url")] public string ThumbnailUrl { get; set; }
        [JsonProperty("viewer_count")] public int ViewerCount { get; set; }
    }

    public class HelixBadgeVersion
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("image_url_1x")] public string ImageUrl1x { get; set; }
        [JsonProperty("image_url_2x")] public string ImageUrl2x { get; set; }
        [JsonProperty("image_url_4x")] public string ImageUrl4x { get; set; }
    }

    public class HelixBadgeSet
    {
        [JsonProperty("set_id")] public string SetId { get; set; }
        [JsonProperty("versions")] public List<HelixBadgeVersion> Versions { get; set; } = new List<HelixBadgeVersion>();
    }

    public class TwitchAPI
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        readonly string baseUrl, clientId, accessToken;

        /// <summary>
        /// The client id and token come in through the constructor, and the calls sit on this
        /// object itself. TwitchLib.Api's TwitchAPI instead reads them from its Settings and groups
        /// the calls under Helix (Users, Channels, Games, Streams, Chat).
        /// </summary>
        public TwitchAPI(string clientId, string accessToken)
        {
            this.clientId = clientId ?? "";
            accessToken = accessToken ?? "";
            this.accessToken = accessToken.StartsWith("oauth:") ? accessToken.Substring(6) : accessToken;
            string url = Environment.GetEnvironmentVariable("TWITCH_HELIX");
            baseUrl = (string.IsNullOrEmpty(url) ? "https://api.twitch.tv/helix" : url).TrimEnd('/');
        }

        /// <summary>null when no user has that login.</summary>
        public async Task<HelixUser> GetUserAsync(string login)
        {
            return (await GetData<HelixUser>("/users?login=" + Uri.EscapeDataString(login))).FirstOrDefault();
        }

        public async Task<HelixChannel> GetChannelAsync(string broadcasterId)
        {
            return (await GetData<HelixChannel>("/channels?broadcaster_id=" + Uri.EscapeDataString(broadcasterId))).FirstOrDefault();
        }

        /// <summary>A null title, game id or language leaves that field as it is.</summary>
        public async Task ModifyChannelAsync(string broadcasterId, string title, string gameId, string language = null)
        {
            var body = new JObject();
            if (title != null)
                body["title"] = title;
            if (gameId != null)
                body["game_id"] = gameId;
            if (language != null)
                body["broadcaster_language"] = language;
            await Send(new HttpMethod("PATCH"), "/channels?broadcaster_id=" + Uri.EscapeDataString(broadcasterId), body.ToString(Formatting.None));
        }

        /// <summary>null when Twitch knows no game of that name.</summary>
        public async Task<string> GetGameIdAsync(string name)
        {
            var games = await GetData<JObject>("/games?name=" + Uri.EscapeDataString(name));
            return games.Count > 0 ? (string)games[0]["id"] : null;
        }

        /// <summary>The live stream of that login, or null when it is offline.</summary>
        public async Task<HelixStream> GetStreamAsync(string login)
        {
            return (await GetData<HelixStream>("/streams?user_login=" + Uri.EscapeDataString(login))).FirstOrDefault(s => s.Type == "live");
        }

        /// <summary>The global badge sets, or the channel's own when a broadcaster id is given.</summary>
        public Task<List<HelixBadgeSet>> GetChatBadgesAsync(string broadcasterId = null)
        {
            return GetData<HelixBadgeSet>(broadcasterId == null ? "/chat/badges/global" : "/chat/badges?broadcaster_id=" + Uri.EscapeDataString(broadcasterId));
        }

        async Task<List<T>> GetData<T>(string path)
        {
            string json = await Send(HttpMethod.Get, path, null);
            return JObject.Parse(json)["data"]?.ToObject<List<T>>() ?? new List<T>();
        }

        async Task<string> Send(HttpMethod method, string path, string json)
        {
            using (var req = new HttpRequestMessage(method, baseUrl + path))
            {
                req.Headers.Add("Client-Id", clientId);
                req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                if (json != null)
                    req.Content = new StringContent(json, Encoding.UTF8, "application/json");
                using (var resp = await http.SendAsync(req))
                {
                    string text = await resp.Content.ReadAsStringAsync();
                    // Any failed status becomes a plain HttpRequestException that carries the
                    // status code and the response body. TwitchLib.Api instead throws its own
                    // exception types, such as BadRequestException, chosen by the status.
                    if (!resp.IsSuccessStatusCode)
                        throw new HttpRequestException("Helix " + method + " " + path + ": " + (int)resp.StatusCode + " " + text);
                    return text;
                }
            }
        }
    }
}
