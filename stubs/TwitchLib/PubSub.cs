/*
 * Replaces TwitchLib.PubSub: Twitch's PubSub over a WebSocket, for channel-point redemptions
 * ("channel-points-channel-v1.ID") and follows ("following.ID"). Sends LISTEN for the topics, a
 * PING every four minutes, and raises an event for each MESSAGE.
 * Address: TWITCH_PUBSUB (URL), default wss://pubsub-edge.twitch.tv.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TwitchLib.PubSub.Events;

namespace TwitchLib.PubSub.Events
{
    public class OnRewardRedeemedArgs : EventArgs
    {
        public string ChannelId { get; set; }
        public string Login { get; set; }
        public string DisplayName { get; set; }
        public string Message { get; set; }
        public string RewardId { get; set; }
        public string RewardTitle { get; set; }
        public string RewardPrompt { get; set; }
        public int RewardCost { get; set; }
        public string RedemptionId { get; set; }
        public string Status { get; set; }
        public string TimeStamp { get; set; }
    }

    public class OnFollowArgs : EventArgs
    {
        public string FollowedChannelId { get; set; }
        public string DisplayName { get; set; }
        public string Username { get; set; }
        public string UserId { get; set; }
    }

    public class OnListenResponseArgs : EventArgs
    {
        /// <summary>
        /// These args name no topic, unlike TwitchLib.PubSub's, which also give the Topic the
        /// answer is for.
        /// </summary>
        public bool Successful { get; set; }
        public string Error { get; set; }
    }
}

namespace TwitchLib.PubSub
{
    public class TwitchPubSub
    {
        public event EventHandler<OnRewardRedeemedArgs> OnRewardRedeemed;
        public event EventHandler<OnFollowArgs> OnFollow;
        public event EventHandler<OnListenResponseArgs> OnListenResponse;
        public event EventHandler OnPubSubServiceClosed;

        readonly List<string> topics = new List<string>();
        ClientWebSocket socket;
        CancellationTokenSource cancel;

        public bool IsConnected => socket != null && socket.State == WebSocketState.Open;

        public void ListenToChannelPoints(string channelId) { topics.Add("channel-points-channel-v1." + channelId); }
        public void ListenToFollows(string channelId) { topics.Add("following." + channelId); }

        /// <summary>
        /// Connects and sends LISTEN for the topics with the token; throws when it can't connect.
        /// Messages arrive on a background task until Disconnect or the server closes.
        /// </summary>
        public void Connect(string authToken, int timeoutSeconds = 30)
        {
            // Connect blocks until the socket opens and sends LISTEN itself, and there is no
            // OnPubSubServiceConnected event. TwitchLib.PubSub connects without blocking, raises
            // that event, and leaves sending the topics to the caller through SendTopics.
            Disconnect();
            string url = Environment.GetEnvironmentVariable("TWITCH_PUBSUB");
            var ws = new ClientWebSocket();
            var cts = new CancellationTokenSource();
            if (!ws.ConnectAsync(new Uri(string.IsNullOrEmpty(url) ? "wss://pubsub-edge.twitch.tv" : url), cts.Token).Wait(timeoutSeconds * 1000))
            {
                ws.Abort();
                throw new TimeoutException("Could not reach Twitch PubSub");
            }
            socket = ws;
            cancel = cts;
            if (authToken != null && authToken.StartsWith("oauth:"))
                authToken = authToken.Substring(6);
            var listen = new JObject { ["type"] = "LISTEN", ["nonce"] = Guid.NewGuid().ToString("N"), ["data"] = new JObject { ["topics"] = new JArray(topics.ToArray()), ["auth_token"] = authToken } };
            Send(ws, listen.ToString(Formatting.None));
            Task.Run(() => ReadLoop(ws, cts.Token));
            Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested && ws.State == WebSocketState.Open)
                {
                    await Task.Delay(TimeSpan.FromMinutes(4), cts.Token);
                    Send(ws, "{\"type\":\"PING\"}");
                }
            });
        }

        public void Disconnect()
        {
            var ws = socket;
            socket = null;
            cancel?.Cancel();
            ws?.Abort();
        }

        static void Send(ClientWebSocket ws, string text)
        {
            lock (ws)
                ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }

        async Task ReadLoop(ClientWebSocket ws, CancellationToken token)
        {
            var buffer = new byte[8192];
            try
            {
                while (ws.State == WebSocketState.Open)
                {
                    using (var ms = new MemoryStream())
                    {
                        WebSocketReceiveResult r;
                        do
                        {
                            r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                            ms.Write(buffer, 0, r.Count);
                        } while (!r.EndOfMessage);
                        if (r.MessageType == WebSocketMessageType.Close)
                            break;
                        try
                        {
                            Handle(Encoding.UTF8.GetString(ms.ToArray()));
                        }
                        catch (JsonException)
                        {
                            // a frame that is not the JSON PubSub sends is skipped
                        }
                    }
                }
            }
            catch (Exception)
            {
                // closed by the server or by Disconnect
            }
            if (socket == ws)
            {
                socket = null;
                OnPubSubServiceClosed?.Invoke(this, EventArgs.Empty);
            }
        }

        void Handle(string text)
        {
            var frame = JObject.Parse(text);
            switch ((string)frame["type"])
            {
                case "RESPONSE":
                    string error = (string)frame["error"] ?? "";
                    OnListenResponse?.Invoke(this, new OnListenResponseArgs { Successful = error == "", Error = error });
                    break;
                case "MESSAGE":
                    string topic = (string)frame["data"]?["topic"] ?? "";
                    var msg = JObject.Parse((string)frame["data"]?["message"] ?? "{}");
                    if (topic.StartsWith("channel-points-channel-v1.") && (string)msg["type"] == "reward-redeemed")
                    {
                        var red = msg["data"]?["redemption"];
                        if (red == null)
                            return;
                        OnRewardRedeemed?.Invoke(this, new OnRewardRedeemedArgs
                        {
                            ChannelId = (string)red["channel_id"],
                            Login = (string)red["user"]?["login"],
                            DisplayName = (string)red["user"]?["display_name"],
                            Message = (string)red["user_input"] ?? "",
                            RewardId = (string)red["reward"]?["id"],
                            RewardTitle = (string)red["reward"]?["title"],
                            RewardPrompt = (string)red["reward"]?["prompt"],
                            RewardCost = (int?)red["reward"]?["cost"] ?? 0,
                            RedemptionId = (string)red["id"],
                            Status = (string)red["status"],
                            TimeStamp = (string)red["redeemed_at"]
                        });
                    }
                    else if (topic.StartsWith("following."))
                    {
                        OnFollow?.Invoke(this, new OnFollowArgs
                        {
                            FollowedChannelId = topic.Substring(10),
                            DisplayName = (string)msg["display_name"],
                            Username = (string)msg["username"],
                            UserId = (string)msg["user_id"]
                        });
                    }
                    break;
            }
        }
    }
}
