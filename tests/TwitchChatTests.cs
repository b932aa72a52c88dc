/*
 * The Twitch chat bot's chat jobs, each through the chat as a viewer sends it: custom commands,
 * !command, quotes, points and !give, slots, duels, auto-bans, link restrictions, custom responses,
 * the emote pyramid and watch-time points; and, with the stream live, chat timers and a boss raid.
 */
using System;
using System.IO;
using System.Linq;
using AllaVia.Services;
using AllaVia.Services.Chat;
using AllaVia.Services.Chat.Commands.PointSystem;
using AllaVia.Utils;
using Xunit;
using static AllaVia.Tests.Harness;

namespace AllaVia.Tests
{
    public class TwitchChatTests
    {
        /// <summary>
        /// IRC tags that Say sends with a message to mark its author as a moderator with a
        /// moderator badge; messages sent without them come from plain viewers.
        /// </summary>
        public const string Mod = "mod=1;badges=moderator/1";

        /// <summary>
        /// xUnit builds a new instance for each test, so Start and these settings run before every
        /// test. They turn the point system on and name the currency "Points", which is the word
        /// every expected reply below contains.
        /// </summary>
        public TwitchChatTests()
        {
            Start();
            Config.Write("Enable", "true", "PointSystem");
            Config.Write("PointsName", "Points", "PointSystem");
            Config.Write("StarterPoints", "100", "PointSystem");
        }

        // Waits until the bot has handled all that the user sent before: its reply to a last command.
        public static void Sync(string user)
        {
            // The "zz" prefix gives a name that no test creates, so the reply is always the "does
            // not have any" text. Waiting for that reply means the bot has reached this message,
            // and so has handled what the user sent before it, as long as it answers in order.
            Say(user, "!points zz" + user.ToLower());
            Assert.NotNull(BotSays(user + ", zz" + user.ToLower() + " does not have any"));
        }

        public static bool Said(string text)
        {
            // Looks through every line the fake chat has received in the run, not only this test's
            // lines, and counts only PRIVMSG lines, so JOIN and other traffic never match.
            return Chat.Received.Any(l => l.StartsWith("PRIVMSG") && l.Contains(text));
        }

        /// <summary>
        /// Uses commands already present in the chat command data (cookie, hug, so, 8ball,
        /// eightball, bucket) and checks that %name%, %target% and random-text placeholders are
        /// filled.
        /// </summary>
        [Fact]
        public void CustomCommandsFillTheirPlaceholders()
        {
            Say("TcUser", "!cookie");
            Assert.NotNull(BotSays("NomNom KannaNom"));
            Say("TcUser", "!hug Buddy");
            Assert.NotNull(BotSays("TcUser gave Buddy a big hug!"));
            Say("TcUser", "!so Streamy");
            Assert.NotNull(BotSays("check out Streamy's stream over at: twitch.tv/Streamy"));
            Say("TcUser", "!8ball will it work?");
            // The 8-ball answer is random, so only its fixed start is matched, and the check that
            // no "%" is left shows that every placeholder in the chosen answer was replaced.
            Assert.DoesNotContain("%", BotSays("TcUser, the 8-ball says... "));
            Say("TcUser", "!eightball again?");
            Assert.DoesNotContain("%", BotSays("TcUser, the 8-ball says... "));
            Say("TcUser", "!bucket Palsy");
            Assert.DoesNotContain("%", BotSays("Palsy"));
        }

        [Fact]
        public void ModeratorsAddEditAndDeleteCommands()
        {
            // %name% comes out as the sender's display name and %target% as the first argument, so
            // TmView's "!tclurk Bob" gives "TmView lurks near Bob".
            Say("TmMod", "!command add tclurk %name% lurks near %target%", Mod);
            Say("TmView", "!tclurk Bob");
            Assert.NotNull(BotSays("TmView lurks near Bob"));
            // The command file keeps one command per line as name;text, with the placeholders left
            // unfilled.
            Assert.Contains("tclurk;%name% lurks near %target%", File.ReadAllText(Root + "Data/chatcommands.txt"));
            Say("TmMod", "!command edit tclurk %user% is gone", Mod);
            Say("TmView", "!tclurk");
            // After the edit, %user% comes out as the lowercase login "tmview", unlike %name%.
            Assert.NotNull(BotSays("tmview is gone"));
            // "rename" is not a subcommand the bot accepts, so it answers with the incorrect-value
            // message.
            Say("TmMod", "!command rename tclurk", Mod);
            Assert.NotNull(BotSays("TmMod, the value is incorrect."));
            // This add comes from a viewer without the Mod tags; the check for "pwned" below shows
            // it was ignored.
            Say("TmView", "!command add tchack pwned");
            Say("TmMod", "!command delete tclurk", Mod);
            Say("TmView", "!tclurk");
            Say("TmView", "!tchack");
            // Sync waits until both commands above have been handled; without it the negative
            // checks could pass only because the bot had not answered yet.
            Sync("TmView");
            Assert.False(Said("is gone") || Said("pwned"));
            Assert.DoesNotContain("tclurk", File.ReadAllText(Root + "Data/chatcommands.txt"));
        }

        [Fact]
        public void QuotesAreAddedShownAndRemoved()
        {
            Say("TqMod", "!quote add tq never lose at slots", Mod);
            string added = BotSays("]: tq never lose at slots");
            Assert.NotNull(added);
            // Takes the quote number from the bot's reply, the text between "[#" and the next "]",
            // so the test does not depend on how many quotes already exist.
            string number = added.Split(new[] { "[#" }, 2, StringSplitOptions.None)[1].Split(']')[0];
            Say("TqView", "!quote " + number);
            Assert.NotNull(BotSays("[#" + number + "] tq never lose at slots"));
            // A viewer's add without the Mod tags must not be stored; the file check below shows
            // that no "tq " quote is left.
            Say("TqView", "!quote add tq sneaky");
            Say("TqMod", "!quote remove " + number, Mod);
            Assert.NotNull(BotSays("Removed quote tq never lose"));
            // Sync makes sure the viewer's add has been handled before the quotes file is read.
            Sync("TqView");
            Assert.DoesNotContain("tq ", File.ReadAllText(Root + "Data/quotes.txt"));
        }

        [Fact]
        public void PointsAndGive()
        {
            Say("TpA", "!points");
            // A new user's first balance shows as 115 here. tpb, created by its "hi", ends at 165,
            // which is 115 plus the 50 given, so none of the failed !give attempts moved any
            // points.
            Assert.NotNull(BotSays("TpA has 115 Points and their rank is "));
            Say("TpB", "hi");
            Say("TpA", "!give tpb 50");
            Assert.NotNull(BotSays("TpA has given 50 amount of Points to tpb"));
            Say("TpA", "!give tpb");
            Assert.NotNull(BotSays("TpA, you need to input something. !give <user> <amount>"));
            Say("TpA", "!give tpnobody 10");
            Assert.NotNull(BotSays("TpA, tpnobody is not a valid user."));
            // TpA holds 65 after giving 50 of its 115, and the amount "1k" is refused with the
            // not-enough-points reply.
            Say("TpA", "!give tpb 1k");
            Assert.NotNull(BotSays("TpA, you do not have enough Points for that boyo."));
            Say("TpA", "!points tpb");
            Assert.NotNull(BotSays("tpb has 165 Points"));
        }

        [Fact]
        public void SlotsWinAndLoseAsTheChanceSays()
        {
            try
            {
                // SlotChance 100 with a multiplier range of exactly 3 forces a win: a wager of 10
                // comes back as 30.
                Config.Write("SlotChance", "100", "PointSystem");
                Config.Write("SlotChanceMin", "3", "PointSystem");
                Config.Write("SlotChanceMax", "3", "PointSystem");
                Say("TsA", "!slots 10");
                Assert.NotNull(BotSays("TsA waged 10 of Points and won a hefty price of 30!!"));
                // A chance of -1 forces a loss.
                Config.Write("SlotChance", "-1", "PointSystem");
                Say("TsA", "!slots 10");
                Assert.NotNull(BotSays("TsA waged 10 of Points... Results are in, they lost!"));
                Say("TsA", "!slots");
                Assert.NotNull(BotSays("TsA, you need to input something. !slots <amount|all>"));
                Say("TsA", "!points");
                // The balance check pins the net effect of the win, the loss and the empty !slots,
                // which costs nothing.
                Assert.NotNull(BotSays("TsA has 170 Points"));
            }
            finally
            {
                // The configuration is shared by every test, so the usual chance is put back even
                // when an assertion fails.
                Config.Write("SlotChance", "10", "PointSystem");
            }
        }

        [Fact]
        public void DuelsAreFoughtDeclinedAndRefused()
        {
            // Saying "hi" creates each user as a player before any duel.
            foreach (var user in new[] { "TdA", "TdB", "TdC", "TdD" })
                Say(user, "hi");
            Say("TdA", "!duel tdghost 10");
            Assert.NotNull(BotSays("TdA, tdghost does not exist."));
            // tdd is given 5000 points, so the refusal below comes from the challenger TdC's own
            // balance being too low, not from tdd's.
            Base.GetPlayer("tdd").UpdatePoints(5000);
            Say("TdC", "!duel tdd 5000");
            Assert.NotNull(BotSays("TdC, you do not have enough Points for that boyo."));
            Say("TdC", "!duel tdd 5");
            Assert.NotNull(BotSays("TdC, has challenged tdd."));
            // The challenger cannot accept their own challenge; only the challenged user has a
            // pending duel.
            Say("TdC", "!accept");
            Assert.NotNull(BotSays("TdC, you are not being challenged to a duel."));
            Say("TdD", "!decline");
            Assert.NotNull(BotSays("tdc, tdd has declined your duel offer."));
            // The first decline cleared the pending duel, so a second one finds nothing.
            Say("TdD", "!decline");
            Assert.NotNull(BotSays("TdD, you are not being challenged to a duel."));

            Say("TdA", "!duel tdb 10");
            Assert.NotNull(BotSays("TdA, has challenged tdb."));
            Say("TdB", "!accept");
            Assert.NotNull(BotSays("tda, tdb has accepted your duel offer."));
            // The balances are read once the duel has been accepted, so the final check measures
            // only the duel's outcome.
            int a = Base.GetPlayer("tda").GetPoints(), b = Base.GetPlayer("tdb").GetPoints();
            string outcome = null;
            // The outcome is announced after a delay, so BotSays is polled again and again by
            // WaitUntil for up to 25 seconds.
            Assert.True(WaitUntil(() => (outcome = BotSays("amount of Points!", 0)) != null, 25000));
            // The winner is random: if tda won, tda gains 10 and tdb loses 10; otherwise it is the
            // other way round.
            int won = outcome.Contains("tda won 10") ? 10 : -10;
            // Points are updated after the announcement, so both balances are polled for up to
            // three seconds.
            Assert.True(WaitUntil(() => Base.GetPlayer("tda").GetPoints() == a + won && Base.GetPlayer("tdb").GetPoints() == b - won, 3000));
        }

        [Fact]
        public void AutoBannedPhraseBansTheAuthor()
        {
            Say("TbSpam", "Cheap! Buy Followers here");
            // The phrase matches inside a longer message. The bot sends a /ban for the lowercase
            // login with the reason, and then posts the reason as its own chat message.
            Assert.NotNull(BotSays("/ban tbspam How about you buy yourself a ban!"));
            Assert.NotNull(BotSays(":How about you buy yourself a ban!"));
        }

        [Fact]
        public void NonWhitelistedLinkTimesTheAuthorOut()
        {
            Say("TlA", "look at evil-site.com/free");
            // A bare domain with a path, without a scheme, counts as a link and gets a 60-second
            // timeout. Twitch clip links below pass.
            Assert.NotNull(BotSays("/timeout tla 60 TlA, links are not allowed in this chat."));
            Say("TlB", "my clip https://clips.twitch.tv/abc");
            Sync("TlB");
            Assert.False(Said("/timeout tlb"));
        }

        [Fact]
        public void CustomResponseAnswersTheExactMessage()
        {
            Say("TrA", "uwu");
            Assert.NotNull(BotSays("OhISee"));
            // The response needs the whole message to match, so "uwu" inside a longer message gets
            // nothing.
            Say("TrA", "I said uwu");
            Sync("TrA");
            Assert.False(Said("OhISee"));
        }

        [Fact]
        public void EmotePyramidIsCheered()
        {
            // Each "Kappa" is five characters followed by a space, so emote i covers characters
            // i*6 to i*6+4. For width 3 the tag is "emotes=25:0-4,6-10,12-16".
            foreach (int width in new[] { 1, 2, 3, 4, 3, 2, 1 })
                Say("TePyra", string.Join(" ", Enumerable.Repeat("Kappa", width)), "emotes=25:" + string.Join(",", Enumerable.Range(0, width).Select(i => i * 6 + "-" + (i * 6 + 4))));
            Assert.NotNull(BotSays("EMOTE PYRAMID !!! Pog"));
            // The second pyramid is broken by another user's row at width 3.
            foreach (int width in new[] { 1, 2, 3, 4, 3, 2, 1 })
                Say(width == 3 ? "TeOther" : "TePyro", string.Join(" ", Enumerable.Repeat("Kappa", width)), "emotes=25:" + string.Join(",", Enumerable.Range(0, width).Select(i => i * 6 + "-" + (i * 6 + 4))));
            Sync("TePyro");
            Assert.False(Said("EMOTE PYRAMID"));
        }

        [Fact]
        public void WatchersEarnTimePoints()
        {
            // Raw IRC JOIN and PART lines, as Twitch would send them, add a viewer to the watchers
            // list and remove them from it.
            Chat.Send(":twjoin!twjoin@twjoin.tmi.twitch.tv JOIN #" + Channel);
            // While twbot is on the blacklist, its JOIN must not make it a watcher.
            Common.Blacklist.Add("twbot");
            Chat.Send(":twbot!twbot@twbot.tmi.twitch.tv JOIN #" + Channel);
            Assert.True(WaitUntil(() => Common.WatchersList.Contains("twjoin")));
            Chat.Send(":twjoin!twjoin@twjoin.tmi.twitch.tv PART #" + Channel);
            Assert.True(WaitUntil(() => !Common.WatchersList.Contains("twjoin")));
            Common.Blacklist.Remove("twbot");
            Assert.DoesNotContain("twbot", Common.WatchersList);

            // Chatting through Sync also makes twtime a watcher.
            Sync("TwTime");
            Assert.Contains("twtime", Common.WatchersList);
            int before = Base.GetPlayer("twtime").GetPoints();
            try
            {
                Config.Write("TimePoints", "1000", "PointSystem");
                Config.Write("EnableTimePoints", "true", "PointSystem");
                // 1000 points per award makes one award easy to see. The wait of up to 70 seconds
                // leaves room for one full award round.
                Assert.True(WaitUntil(() => Base.GetPlayer("twtime").GetPoints() == before + 1000, 70000));
                // A single award also adds 60 to the watcher's time spent.
                Assert.Equal(60UL, Base.GetPlayer("twtime").GetTimeSpent());
            }
            finally
            {
                // Time points are switched off again, because the shared configuration would
                // otherwise keep giving points in later tests.
                Config.Write("EnableTimePoints", "false", "PointSystem");
            }
        }
    }

    /// <summary>
    /// The stream goes live (through Helix) for these tests, and offline after them.
    /// </summary>
    public class LiveStream : IDisposable
    {
        /// <summary>
        /// xUnit creates this fixture once for LiveStreamTests. It shortens the boss threat and
        /// fight delays, marks the fake Helix stream as live and waits up to 20 seconds for
        /// TwitchBot's polling to notice.
        /// </summary>
        public LiveStream()
        {
            Start();
            Config.Write("BossThreatDelay", "200", "PointSystem");
            Config.Write("BossFightDelay", "4000", "PointSystem");
            Helix.Live = true;
            Assert.True(WaitUntil(() => TwitchBot.IsStreaming, 20000));
        }

        public void Dispose()
        {
            // Taking the stream offline brings later tests back to the offline state; the wait's
            // result is not asserted here.
            Helix.Live = false;
            WaitUntil(() => !TwitchBot.IsStreaming, 20000);
        }
    }

    public class LiveStreamTests : IClassFixture<LiveStream>
    {
        [Fact]
        public void ChatTimerPostsWhileLive()
        {
            // A timer with interval 1; %points% is filled with the PointsName, so it posts
            // "Points".
            ChatTimer.AddNew("tt timer says hi to %points%", 1, "tests");
            try
            {
                Assert.NotNull(BotSays("tt timer says hi to Points"));
                // A second post of the same text shows that the timer repeats while the stream is
                // live.
                Assert.NotNull(BotSays("tt timer says hi to Points"));
                // Timers are stored in the file as text;interval.
                Assert.Contains("tt timer says hi to %points%;1", File.ReadAllText(Root + "Data/twitchchat_timer.txt"));
            }
            finally
            {
                // The list is locked while the test timer is removed, and saving afterwards drops
                // it from the file too.
                lock (ChatTimer.TimerList)
                    ChatTimer.TimerList.RemoveAll(t => t.text.StartsWith("tt timer"));
                ChatTimer.SaveToFile();
            }
        }

        [Fact]
        public void BossRaidWithBuffsIsWonAndLost()
        {
            // StarterPoints is 5000 only while TbsA and TbsB are created, enough for the
            // 1200-point buff and the 500-point debuff. Sync waits until both exist before the
            // value goes back to 100.
            Config.Write("StarterPoints", "5000", "PointSystem");
            Say("TbsA", "hi");
            Say("TbsB", "hi");
            TwitchChatTests.Sync("TbsB");
            Config.Write("StarterPoints", "100", "PointSystem");
            Assert.True(WaitUntil(() => Boss.RaidBoss != null));
            var raid = Boss.RaidBoss;
            // The test takes control of the raid: level 0, boss 0 next, and boss 1's difficulty
            // raised to int.MaxValue. The old difficulty is kept so the finally block can restore
            // it.
            raid.RaidLevel = 0;
            Assert.True(WaitUntil(() => raid.CurrentBossIndex != -1));
            raid.CurrentBossIndex = 0;
            int difficulty = raid.BossList[1].GetDifficulty();
            raid.BossList[1].SetDifficulty(int.MaxValue);
            try
            {
                Say("TbsA", "!buffs");
                Assert.NotNull(BotSays("TbsA, Here are the available buffs: dmg, def"));
                Say("TbsA", "!buffinfo dmg");
                Assert.NotNull(BotSays("TbsA, the buff Damage Buff cost 1200 Points."));
                Assert.NotNull(BotSays("ATT: +15"));
                Say("TbsA", "!buff dmg");
                // A buff is refused before the user has joined the raid.
                Assert.NotNull(BotSays("TbsA, you need to join the boss raid to buff yourself."));

                // Boss 0 has difficulty 0: the win chance is infinite.
                Say("TbsA", "!boss");
                Assert.NotNull(BotSays("TbsA wants to fight against " + raid.BossList[0].GetBossName()));
                Say("TbsB", "!boss");
                Say("TbsA", "!buff dmg");
                Say("TbsB", "!debuff");
                // The second debuff is refused because each raider can debuff only once.
                Say("TbsB", "!debuff");
                Assert.NotNull(BotSays("TbsB joins the boss raid..."));
                Assert.NotNull(BotSays("TbsA, spent 1200 amount of Points for Damage Buff."));
                Assert.NotNull(BotSays("TbsB, spent 500 amount of Points to debuff the raid boss."));
                Assert.NotNull(BotSays("TbsB, you have already debuffed the boss."));
                // Waits up to 25 seconds for the fight. The win line lists each raider's loot with
                // their lowercase login followed by " [".
                string loot = BotSays(raid.BossList[0].GetWinText() + " Loot: ", 25000);
                Assert.Contains("tbsa [", loot);
                Assert.Contains("tbsb [", loot);
                Assert.NotNull(BotSays("The boss raid level has been increased to 1."));

                // Boss 1 now has the largest difficulty: the win chance is next to nothing.
                Config.Write("BossFightDelay", "500", "PointSystem");
                // After the level rises to 1, the bot offers the next boss, index 1.
                Assert.NotNull(BotSays("Type !boss to fight against " + raid.BossList[1].GetBossName()));
                Say("TbsB", "!boss");
                Assert.NotNull(BotSays(raid.BossList[1].GetFailText(), 25000));
                // A lost fight resets the raid level to 0, which the next line checks on the raid
                // object itself.
                Assert.NotNull(BotSays("Due to failure, the raid level has been reset."));
                Assert.Equal(0, raid.RaidLevel);
            }
            finally
            {
                // Boss 1's difficulty is restored even if an assertion fails, since the raid
                // object is shared.
                raid.BossList[1].SetDifficulty(difficulty);
            }
        }
    }
}
