/*
 * Rules the chat jobs rest on: a command line's arguments, point amounts and leaderboard ranks,
 * link restrictions and their whitelist, who is spared by auto-bans, and quote numbering.
 */
using System;
using System.IO;
using System.Linq;
using AllaVia.Services.Chat.Commands;
using AllaVia.Services.Chat.Commands.PointSystem;
using AllaVia.Utils;
using TwitchLib.Client.Models;
using Xunit;
using static AllaVia.Tests.Harness;

namespace AllaVia.Tests
{
    /// <summary>
    /// Checks chat rules against the shared state that Harness.Start sets up. Argument splitting,
    /// point parsing, ranks and link checks are called directly; auto-bans and quotes go through
    /// whole chat lines sent with Say, and the bot's replies are awaited with BotSays. Tests that
    /// change shared lists, players or the blacklist file put them back in a finally block, so
    /// later tests see the state they started from.
    /// </summary>
    public class ChatRuleTests
    {
        /// <summary>
        /// Builds a sender from a chat message with only its name, display name and badge flags
        /// set.
        /// </summary>
        static CArgumentClient Client(string user, bool mod = false, bool vip = false, bool broadcaster = false)
        {
            return new CArgumentClient(new ChatMessage { Username = user, DisplayName = user, IsModerator = mod, IsVip = vip, IsBroadcaster = broadcaster });
        }

        [Fact]
        public void ArgumentsSplitTheLineAndKnowModerators()
        {
            // Runs of spaces, leading and trailing ones included, add no empty arguments, and the
            // leading "!" is not part of argument 0. An index past the end or below zero gives ""
            // instead of throwing, and GetArgC joins from its index to the end with single spaces.
            var args = new CArguments("  !give   bob  1k extra  words ", Client("viewer"));
            Assert.Equal("give", args.GetArg(0));
            Assert.Equal("bob", args.GetArg(1));
            Assert.Equal("1k", args.GetArg(2));
            Assert.Equal("", args.GetArg(5));
            Assert.Equal("", args.GetArg(-1));
            Assert.Equal("1k extra words", args.GetArgC(2));
            Assert.Equal("", args.GetArgC(5));
            Assert.False(args.IsModerator());
            // A moderator and the broadcaster count as moderators, a VIP does not, and a null
            // client is simply not one.
            Assert.True(new CArguments("!x", Client("m", mod: true)).IsModerator());
            Assert.True(new CArguments("!x", Client("b", broadcaster: true)).IsModerator());
            Assert.False(new CArguments("!x", Client("v", vip: true)).IsModerator());
            Assert.False(new CArguments("!x", null).IsModerator());
        }

        [Fact]
        public void PointAmountsAndLeaderboardRanks()
        {
            Start();
            // The player holds 70 points, which is what "all" resolves to below.
            var player = new Points("rp", 70, 0);
            // Suffixes multiply: k by 1000, h by 100 and m by 1000000, so "3m" is 3000000. Commas
            // are dropped, and a word that is neither "all" nor a number gives 0.
            Assert.Equal(1000, Base.ParsePoints("1k", player));
            Assert.Equal(200, Base.ParsePoints("2h", player));
            Assert.Equal(3000000, Base.ParsePoints("3m", player));
            Assert.Equal(1500, Base.ParsePoints("1,500", player));
            Assert.Equal(70, Base.ParsePoints("all", player));
            Assert.Equal(0, Base.ParsePoints("lots", player));

            // Adding 1000 to the highest balance, or to 0 when the list is empty, puts both new
            // players strictly above everyone else and tied with each other.
            int top = Base.PlayerList.Select(p => p.GetPoints()).DefaultIfEmpty(0).Max() + 1000;
            Base.GetPlayer("rankhigh").SetPoints(top);
            Base.GetPlayer("rankhigh2").SetPoints(top);
            try
            {
                string all = "/" + Base.PlayerList.Count;
                // Tied players share rank 1, so a score one below them ranks 3, not 2.
                // int.MinValue ranks last, and a name that is not in the list is placed last even
                // with the top score.
                Assert.Equal("1" + all, Base.GetLeaderboardRank(Client("rankhigh"), top));
                Assert.Equal("3" + all, Base.GetLeaderboardRank(Client("rankhigh"), top - 1));
                Assert.Equal(Base.PlayerList.Count + all, Base.GetLeaderboardRank(Client("rankhigh"), int.MinValue));
                Assert.Equal(Base.PlayerList.Count + all, Base.GetLeaderboardRank(Client("rankghost"), top));
            }
            finally
            {
                // Both test players start with "rankhigh", so one prefix check removes them and
                // leaves the shared list as it was.
                Base.PlayerList.RemoveAll(p => p.GetUser().StartsWith("rankhigh"));
            }
        }

        [Fact]
        public void LinksAreRestrictedUnlessWhitelistedOrFromVipsAndModerators()
        {
            Start();
            var viewer = Client("linker");
            // Any word shaped like a domain counts as a link, with or without a scheme or www and
            // whatever its ending. One bad link restricts the message even beside an allowed one,
            // and "nottwitch.tv" is not taken for twitch.tv.
            Assert.True(LinkRestrictions.IsRestricted(viewer, "look at evil-site.com/free"));
            Assert.True(LinkRestrictions.IsRestricted(viewer, "see https://www.example.org/page"));
            Assert.True(LinkRestrictions.IsRestricted(viewer, "i like pie.lol"));
            Assert.True(LinkRestrictions.IsRestricted(viewer, "look at evil-site.com/free, not twitch.tv"));
            Assert.True(LinkRestrictions.IsRestricted(viewer, "see nottwitch.tv/x"));
            // Twitch links pass, subdomains such as clips included, while dotted numbers such as a
            // version are not links at all.
            Assert.False(LinkRestrictions.IsRestricted(viewer, "my clip https://clips.twitch.tv/abc"));
            Assert.False(LinkRestrictions.IsRestricted(viewer, "follow twitch.tv/somebody"));
            Assert.False(LinkRestrictions.IsRestricted(viewer, "version 1.2.3 is out"));
            Assert.False(LinkRestrictions.IsRestricted(viewer, "just chatting"));
            Assert.False(LinkRestrictions.IsRestricted(Client("v", vip: true), "evil-site.com"));
            Assert.False(LinkRestrictions.IsRestricted(Client("m", mod: true), "evil-site.com"));
            // A whitelisted domain also covers its www form. The entry is removed again because
            // every test shares the whitelist.
            LinkRestrictions.m_Whitelist.Add("example.org");
            try
            {
                Assert.False(LinkRestrictions.IsRestricted(viewer, "see https://www.example.org/page"));
            }
            finally
            {
                LinkRestrictions.m_Whitelist.Remove("example.org");
            }
        }

        [Fact]
        public void AutoBansSpareModeratorsVipsTheBroadcasterAndIgnoredUsers()
        {
            Start();
            // The blacklist file's text is kept so it can be written back unchanged. The appended
            // line is what puts TaIgnored on the ignore list here.
            string blacklist = Root + "Data/blacklist.txt", kept = File.ReadAllText(blacklist);
            File.AppendAllText(blacklist, "\n;TaIgnored\n");
            Common.LoadBlacklist();
            // In this rule the 5 becomes a 300-second timeout. The phrase matches whatever its
            // case, and %name% becomes the display name.
            var timed = new AutoBanVariable("ta timed phrase", 5, "%name% waits five minutes");
            AutoBans.List.Add(timed);
            try
            {
                // TaPlain below is banned for this phrase, so these four lines show who is spared:
                // a moderator, a VIP, the broadcaster and the ignored user.
                Say("TaMod", "buy followers here", TwitchChatTests.Mod);
                Say("TaVip", "buy followers here", "badges=vip/1");
                Say("TaCaster", "buy followers here", "badges=broadcaster/1");
                Say("TaIgnored", "buy followers here");
                Say("TaTimed", "a TA TIMED PHRASE here");
                // The command uses the lowercased login, while the message keeps the display name.
                Assert.NotNull(BotSays("/timeout tatimed 300 TaTimed waits five minutes"));
                Say("TaPlain", "buy followers here");
                Assert.NotNull(BotSays("/ban taplain "));
                Assert.DoesNotContain(Chat.Received, l => l.Contains("/ban ta") || l.Contains("/timeout ta"));
            }
            finally
            {
                AutoBans.List.Remove(timed);
                File.WriteAllText(blacklist, kept);
                Common.LoadBlacklist();
            }
        }

        [Fact]
        public void QuoteNumbersAreClampedAndShiftAfterRemoval()
        {
            Start();
            Say("TnMod", "!quote add tn first", TwitchChatTests.Mod);
            string first = BotSays("]: tn first");
            Say("TnMod", "!quote add tn second", TwitchChatTests.Mod);
            string second = BotSays("]: tn second");
            // Splits after "[#" and cuts at "]", so "Added quote [#12]: tn first" gives 12 for n.
            // The second quote must then be n + 1.
            int n = int.Parse(first.Split(new[] { "[#" }, 2, StringSplitOptions.None)[1].Split(']')[0]);
            Assert.Contains("Added quote [#" + (n + 1) + "]: tn second", second);
            // A number below 1 is clamped to the first quote, and one past the end to the last,
            // here n + 1.
            Say("TnView", "!quote 0");
            Assert.NotNull(BotSays(":[#1] "));
            Say("TnView", "!quote 99999");
            Assert.NotNull(BotSays("[#" + (n + 1) + "] tn second"));
            Say("TnMod", "!quote remove 99999", TwitchChatTests.Mod);
            // Removing n moves the later quote down to n, so the same number then removes the
            // second quote.
            Say("TnMod", "!quote remove " + n, TwitchChatTests.Mod);
            Assert.NotNull(BotSays("Removed quote tn first"));
            Say("TnView", "!quote " + n);
            Assert.NotNull(BotSays("[#" + n + "] tn second"));
            Say("TnMod", "!quote remove " + n, TwitchChatTests.Mod);
            Assert.NotNull(BotSays("Removed quote tn second"));
            // No further "Removed quote" line is left, so removing 99999 removed nothing, unlike
            // viewing 99999, which is clamped.
            Assert.False(TwitchChatTests.Said("Removed quote"));
        }
    }
}
