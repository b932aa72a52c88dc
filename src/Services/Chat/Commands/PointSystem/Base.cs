/*
 * Keeps a per-user point ledger for chat commands and runs the games that spend it: slots, duels,
 * gifts and boss commands. PlayerList is loaded once from a binary data file by ReadFile and
 * written back by SaveToFile, and name lookups add new users on demand. CheckDuels starts two
 * endless background loops. One pays timed points to watchers each minute; the other expires
 * unanswered duel challenges and starts a fight thread for each accepted one. A duel enters
 * DuelList on a chat challenge, is marked accepted by its target, and leaves when it expires, is
 * declined or its fight ends, with DuelList locked around each change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using AllaVia.Utils;
using Math = AllaVia.Utils.Math;

namespace AllaVia.Services.Chat.Commands.PointSystem
{
    class Base
    {
        /// <summary>
        /// Set before the enabled check, so a call made while the system is disabled still blocks
        /// later reads until ReloadSystem clears it.
        /// </summary>
        private static bool HasReadFile = false;
        /// <summary>
        /// The file name is appended straight to the folder string returned by
        /// FileSystem.GetDataFolder, with no separator added here.
        /// </summary>
        private static string dataloc = FileSystem.GetDataFolder() + "pointsystem.dat";
        /// <summary>
        /// Both name-based GetPlayer overloads lock this list while they search and add, so
        /// together they never add the same user twice.
        /// </summary>
        public static List<Points> PlayerList = new List<Points>();
        /// <summary>
        /// An entry stays here from the challenge until it expires, is declined or its fight ends.
        /// For that whole time both players fail the IsDuelPlayer checks in the duel and slot
        /// handlers.
        /// </summary>
        public static List<Duel> DuelList = new List<Duel>();
        /// <summary>
        /// Started by CheckDuels; its loop has no exit.
        /// </summary>
        private static Thread PlayerDuelThread = new Thread(Thread_Duels);
        /// <summary>
        /// Started by CheckDuels; its loop has no exit.
        /// </summary>
        private static Thread TimerThread = new Thread(Thread_Timer);
        /// <summary>
        /// Time of the last timed-points payout; Thread_Timer compares against it so it pays at
        /// most once a minute.
        /// </summary>
        private static DateTime CurrentTimeCheck = DateTime.Now;
        private static Boss BossGame = new Boss();

        // only lets the point data types through when reading the data file
        private sealed class PointDataBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the named type without throwing when it is not found. A null result, or a
            /// type outside the allowed set, ends deserialization with a SerializationException,
            /// which ReadFile catches.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null && IsAllowed(type))
                    return type;

                throw new SerializationException("Unexpected type in point data: " + typeName);
            }

            /// <summary>
            /// Allows arrays and List&lt;T&gt; whose element type is itself allowed, primitives,
            /// string, decimal, DateTime, TimeSpan, and any type from the assembly that defines
            /// Points. For example, List&lt;Points&gt; passes through the generic branch and then
            /// the assembly check.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());

                if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan))
                    return true;

                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    return IsAllowed(type.GetGenericArguments()[0]);

                return type.Assembly == typeof(Points).Assembly;
            }
        }

        /// <summary>
        /// Loads PlayerList at most once until ReloadSystem resets the flag. An empty or newly
        /// created file leaves the current list as it is. On any failure the list is also left as
        /// it is, and if the file was opened it is copied beside itself with an ".unreadable"
        /// suffix, replacing any earlier copy.
        /// </summary>
        public static void ReadFile()
        {
            if (HasReadFile)
                return;
            HasReadFile = true;

            if (!IsEnabled())
                return;

            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new PointDataBinder();
            FileStream file = null;
            try
            {
                // OpenOrCreate makes an empty file on first run, and the length check then skips
                // deserializing it.
                file = new FileStream(dataloc, FileMode.OpenOrCreate, FileAccess.Read);
                if (file.Length > 0)
                {
                    PlayerList =
                            (List<Points>)bf.Deserialize(file);
                }
            }
            catch
            {
                Program.PrintToConsole(false, "[WebServer] Failed to read  file at the destination: [" + dataloc + "].");
                // Kept aside, so that the next save doesn't overwrite the points it holds
                if (file != null)
                {
                    // The copy is only attempted when the stream opened, since only then is the
                    // file known to exist.
                    File.Copy(dataloc, dataloc + ".unreadable", true);
                    Program.PrintToConsole(false, "[WebServer] Kept it as [" + dataloc + ".unreadable].");
                }
            }
            finally
            {
                if (file != null)
                {
                    file.Close();
                    file.Dispose();
                }
            }

            // Deserializing can yield null; replacing it keeps later lookups and saves working on
            // a list.
            if (PlayerList == null)
                PlayerList = new List<Points>();
        }

        /// <summary>
        /// Both lists are cleared before rereading, so users missing from the file start again with
        /// starter points on their next lookup.
        /// </summary>
        public static void ReloadSystem()
        {
            lock (DuelList)
            {
                DuelList.Clear();
            }
            PlayerList.Clear();
            HasReadFile = false;
            ReadFile();
        }

        /// <summary>
        /// Writes the whole PlayerList. File.Create truncates any existing file before serializing,
        /// and failures are only logged.
        /// </summary>
        public static void SaveToFile()
        {
            if (!IsEnabled())
                return;

            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = null;
            try
            {
                file = System.IO.File.Create(dataloc);
                bf.Serialize(file, PlayerList);
            }
            catch
            {
                Program.PrintToConsole(false, "[WebServer] Failed to save data at the destination: [" + dataloc + "].");
            }
            finally
            {
                if (file != null)
                {
                    file.Close();
                    file.Dispose();
                }
            }
        }

        // returns null if not in a duel state
        public static Duel IsDuelPlayer(string client)
        {
            // Returns the first duel in which the name is either the challenger or the target,
            // compared case-sensitively with Equals.
            lock (DuelList)
            {
                foreach (var player in DuelList)
                {
                    if (player.user.Equals(client))
                        return player;
                    else if (player.target.Equals(client))
                        return player;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the entry whose user equals the client's username, or adds one holding the
        /// StarterPoints setting (default 100). The search and the add happen under one lock. A new
        /// entry exists only in memory until SaveToFile runs.
        /// </summary>
        public static Points GetPlayer(CArgumentClient client)
        {
            lock (PlayerList)
            {
                foreach (var player in PlayerList)
                {
                    if (player.GetUser().Equals(client.GetUsername()))
                    {
                        return player;
                    }
                }

                Points info = new Points(client.GetUsername(), Config.Read(100, "StarterPoints", "PointSystem"), 0);
                PlayerList.Add(info);
                return info;
            }
        }

        /// <summary>
        /// Removes by list index. An invalid index throws inside the try and is ignored, so the
        /// file is saved only when the removal succeeded.
        /// </summary>
        public static void RemoveUser(int id)
        {
            try
            {
                PlayerList.RemoveAt(id);
                SaveToFile();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Sets the points of the entry at a list index; an out-of-range index is ignored.
        /// </summary>
        public static void UpdateUser(int id, int points)
        {
            try
            {
                PlayerList[id].SetPoints(points);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns null for an out-of-range index instead of throwing.
        /// </summary>
        public static Points GetPlayer(int id)
        {
            try
            {
                return PlayerList[id];
            }
            catch
            {

            }
            return null;
        }

        // returns null if non existant without creating a new entry
        public static Points GetPlayer(string client, bool create = true)
        {
            // The name must match the stored user exactly. With create set to false, an unknown
            // name returns null and nothing is added.
            lock (PlayerList)
            {
                foreach (var player in PlayerList)
                {
                    if (player.GetUser().Equals(client))
                    {
                        return player;
                    }
                }

                if (create)
                {
                    Points info = new Points(client, Config.Read(100, "StarterPoints", "PointSystem"), 0);
                    PlayerList.Add(info);
                    return info;
                }
            }

            return null;
        }

        /// <summary>
        /// Rank is one plus the number of entries with strictly more points, so tied users share a
        /// rank. Example: 300 points among entries holding 500, 300 and 100 gives "2/3". If the
        /// calling client's username is not in the list, the rank shown is the total count, and a
        /// rank above the count is capped at it.
        /// </summary>
        public static string GetLeaderboardRank(CArgumentClient client, int points)
        {
            bool foundClient = false;
            int pos = 1;
            int TotalPositions = PlayerList.Count();
            foreach (var player in PlayerList)
            {
                if (player.GetPoints() > points)
                    ++pos;

                if (player.GetUser().Equals(client.GetUsername()))
                    foundClient = true;
            }

            if (!foundClient)
                pos = TotalPositions;

            return pos > TotalPositions ? TotalPositions.ToString() + '/' + TotalPositions.ToString() : pos.ToString() + '/' + TotalPositions.ToString();
        }

        /// <summary>
        /// Gives one point for each started block of 20 bits by counting the indices 0, 20, 40 and
        /// so on below bits. For example, 1 bit gives 1, 20 bits give 1, 21 bits give 2, and zero
        /// or a negative count gives 0.
        /// </summary>
        private static int CheckBitPoints(int bits)
        {
            if (bits <= 0)
                return 0;

            int points = 0;
            for (int i = 0; i < bits; ++i)
            {
                if (i % 20 == 0)
                    ++points;
            }

            return points;
        }

        // just process the points, output is not needed
        public static void GiveMessagePoints(CArgumentClient client)
        {
            var player = GetPlayer(client);
            // The per-message reward is 15 plus the bit points; subscribers also get 20 plus their
            // month count. Example: 45 bits from a 3-month subscriber give 15 + 3 + 20 + 3 = 41.
            int amount = 15 + CheckBitPoints(client.Bits());
            if (client.IsSubscriber())
            {
                amount += 20 + client.SubscriberMonthCount();
            }
            player.UpdatePoints(amount);
        }

        // just process the points, output is not needed
        public static void GivePoints(string client, int points)
        {
            // The lookup does not create entries, so unknown names get nothing.
            var player = GetPlayer(client, false);
            if (player == null)
                return;
            player.UpdatePoints(points);
        }

        // just process the time, output is not needed
        public static void UpdateTimeSpent(string client)
        {
            // Only existing entries have their time increased.
            var player = GetPlayer(client, false);
            if (player == null)
                return;
            player.IncreaseTimeSpent();
        }

        // just process the points, output is not needed
        public static void GivePoints(CArgumentClient client, int points)
        {
            // Unlike the string overload, this one creates the entry when it is missing.
            var player = GetPlayer(client);
            player.UpdatePoints(points);
        }

        // just process the points, output is not needed
        public static void RemovePoints(CArgumentClient client, int points)
        {
            var player = GetPlayer(client);
            // Passing false to UpdatePoints subtracts the amount instead of adding it.
            player.UpdatePoints(points, false);
        }

        // just process the points, output is not needed
        public static void RemovePoints(string client, int points)
        {
            // Unknown names are left alone rather than created.
            var player = GetPlayer(client, false);
            if (player == null)
                return;
            player.UpdatePoints(points, false);
        }

        public static bool IsEnabled()
        {
            // Config.Read is called on every check, and each handler and loop pass calls this
            // method.
            return Config.Read(true, "Enable", "PointSystem");
        }

        public static void OnCallback_Boss(CArgumentClient client, CArguments args)
        {
            if (!IsEnabled())
                return;

            try
            {
                BossGame.BeginBossFight(client);
            }
            catch (Exception ex)
            {
                Program.Error(ex.Message);
            }
        }

        public static void OnCallback_Boss_Buff(CArgumentClient client, CArguments args)
        {
            if (!IsEnabled())
                return;

            try
            {
                BossGame.ClientWantsBuff(client, args);
            }
            catch (Exception ex)
            {
                Program.Error(ex.Message);
            }
        }

        public static void OnCallback_Boss_BuffInfo(CArgumentClient client, CArguments args)
        {
            // There is no enabled check here or in OnCallback_Boss_Buffs, so both of these run
            // while the system is disabled.
            try
            {
                BossGame.PrintBuffInfo(client, args);
            }
            catch (Exception ex)
            {
                Program.Error(ex.Message);
            }
        }

        public static void OnCallback_Boss_Buffs(CArgumentClient client, CArguments args)
        {
            try
            {
                BossGame.PrintAvailableBuffs(client);
            }
            catch (Exception ex)
            {
                Program.Error(ex.Message);
            }
        }

        public static void OnCallback_Boss_Debuff(CArgumentClient client, CArguments args)
        {
            if (!IsEnabled())
                return;

            try
            {
                BossGame.BossGetsDebuffed(client);
            }
            catch (Exception ex)
            {
                Program.Error(ex.Message);
            }
        }

        public static string GetRandomEmote(List<string> emotes, string SkipEmote = "")
        {
            // If the first draw equals SkipEmote, that emote is removed from the caller's own list
            // and a second draw is made from what remains, so the second draw cannot return it.
            string result = emotes[Math.Random(0, emotes.Count - 1)];
            if (result.Equals(SkipEmote))
            {
                emotes.Remove(SkipEmote);
                result = emotes[Math.Random(0, emotes.Count - 1)];
            }
            return result;
        }

        public static void OnCallback_SlotMachine(CArgumentClient client, CArguments args)
        {
            if (!IsEnabled())
                return;

            // Players listed in DuelList are refused here, which keeps the balance checked at
            // challenge time from being spent on slots.
            if (IsDuelPlayer(client.GetUsername()) != null)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you are in a duel, you can't wage away your %points% on slotmachines until its over.");
                return;
            }

            Points player = GetPlayer(client);
            string arg1 = args.GetArg(1);
            if (arg1.Equals(""))
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you need to input something. !slots <amount|all>");
                return;
            }

            // ParsePoints returns 0 for input it cannot read, and the next check rejects that.
            int amount = ParsePoints(arg1, player);

            if (amount <= 0)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you can't wage nothing.");
                return;
            }

            if (player.GetPoints() <= 0)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", how about you get some %points% first KEKW");
                return;
            }

            if (amount > player.GetPoints())
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you do not have enough %points% for that boyo.");
                return;
            }

            try
            {
                // The stake is taken before the roll, and a win pays back the whole multiplied
                // amount. For example, a stake of 100 with a multiplier of 5 nets +400.
                RemovePoints(client, amount);
                // The player wins when this roll is at or below SlotChance (default 10).
                int winrate = Math.Random(0, 100);
                int winnings = 0;
                string message = "";
                string[] Res = { "Pog", "Pog", "Pog" };
                // The emote set comes from the semicolon-separated SlotEmotes setting.
                string[] SlotMachineEmotes = Config.Read("Pog;LUL;Kappa", "SlotEmotes", "PointSystem").Split(';');
                List<string> slotEmotes = new List<string>();
                for (int i = 0; i < SlotMachineEmotes.Length; ++i) { slotEmotes.Add(SlotMachineEmotes[i]); }
                if (winrate <= Config.Read(10, "SlotChance", "PointSystem"))
                {
                    Res[0] = Res[1] = Res[2] = slotEmotes[Math.Random(0, slotEmotes.Count - 1)];
                    // The multiplier is drawn between SlotChanceMin and SlotChanceMax (defaults 3
                    // and 10).
                    winnings = amount * Math.Random(Config.Read(3, "SlotChanceMin", "PointSystem"), Config.Read(10, "SlotChanceMax", "PointSystem"));
                    message = Config.Read("%user% waged %amount% of %points% and won a hefty price of %amount_win%!! Pog", "SlotResponse_Win", "PointSystem");
                    GivePoints(client, winnings);
                }
                else
                {
                    string result_0 = GetRandomEmote(slotEmotes);
                    string result_1 = GetRandomEmote(slotEmotes);
                    // Passing result_1 as the skip value makes the third reel differ from the
                    // second whenever another emote remains, so a loss never shows three matching
                    // reels.
                    string result_2 = GetRandomEmote(slotEmotes, result_1);

                    Res[0] = result_0;
                    Res[1] = result_1;
                    Res[2] = result_2;
                    message = Config.Read("%user% waged %amount% of %points%... Results are in, they lost! KEKW", "SlotResponse_Fail", "PointSystem");
                }

                string SlotRes = Res[0] + " | " + Res[1] + " | " + Res[2];

                // Fills the placeholders of whichever config message was chosen, including the
                // reel line.
                Utils.Common.ReplaceString(ref message, "%slots_emote%", SlotRes);
                Utils.Common.ReplaceString(ref message, "%user%", client.GetDisplayname());
                Utils.Common.ReplaceString(ref message, "%amount%", amount.ToString());
                Utils.Common.ReplaceString(ref message, "%amount_win%", winnings.ToString());
                Program.Bot.SendChatMessage(message);
            }
            catch (Exception ex)
            {
                Program.PrintToConsole(false, "Slot Machine had a problem.");
                Program.PrintToConsole(false, "Exception: " + ex.Message);
            }
        }

        public static void OnCallback_Duel(CArgumentClient client, CArguments args)
        {
            // Validates the input, checks that neither side is already in a duel, that the target
            // exists and that both can cover the stake, then adds a pending Duel. No points are
            // set aside at this point; they move only when the fight ends.
            Points player = GetPlayer(client);
            // The target name is lowercased and then must match a stored user name exactly.
            string arg1 = args.GetArg(1).ToLower();
            string arg2 = args.GetArg(2);
            if (arg2.Equals("") || arg1.Equals(""))
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you need to input something. !duel <user> <amount>");
                return;
            }

            if (IsDuelPlayer(client.GetUsername()) != null)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you are already in a duel.");
                return;
            }

            Points player2 = GetPlayer(arg1, false);
            if (player2 == null)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", " + arg1 + " does not exist.");
                return;
            }

            if (IsDuelPlayer(arg1) != null)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", " + arg1 + " is already being challenged to a duel.");
                return;
            }

            // "all" resolves to the challenger's own balance, which is then checked against the
            // target's.
            int amount = ParsePoints(arg2, player);

            if (amount > 0)
            {
                if (player2.GetPoints() <= 0)
                {
                    Program.Bot.SendChatMessage(client.GetDisplayname() + ", " + arg1 + " is broke. Has the total %points% of a round ZERO.");
                    return;
                }

                if (amount > player2.GetPoints())
                {
                    Program.Bot.SendChatMessage(client.GetDisplayname() + ", " + arg1 + " do not have enough %points% for that boyo.");
                    return;
                }

                if (amount > player.GetPoints())
                {
                    Program.Bot.SendChatMessage(client.GetDisplayname() + ", you do not have enough %points% for that boyo.");
                    return;
                }

                lock (DuelList)
                {
                    // The challenger is stored by username and the target by the lowercased
                    // argument, and IsDuelPlayer matches both later.
                    DuelList.Add(new Duel(client.GetUsername(), arg1, amount));
                }
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", has challenged " + arg1 + ". " + arg1 + ", write !accept to accept the duel challenge, or !decline to decline the challenge.");
            }
            else
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", You can't wage nothing.");
        }

        public static void OnCallback_Duel_Accept(CArgumentClient client, CArguments args)
        {
            // Only the target may accept, so a challenger calling this gets the first message.
            // Setting State_Accepted hands the duel to Thread_Duels, which starts the fight on its
            // next pass.
            Points player = GetPlayer(client);
            Duel duel = IsDuelPlayer(client.GetUsername());
            if (duel == null || !duel.target.Equals(client.GetUsername()))
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you are not being challenged to a duel.");
                return;
            }

            // States are compared by their order, so both Accepted and Duel count as already
            // accepted.
            if (duel.state >= Duel.DuelState.State_Accepted)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you have already accepted the duel.");
                return;
            }

            duel.state = Duel.DuelState.State_Accepted;
            Program.Bot.SendChatMessage(duel.user + ", " + duel.target + " has accepted your duel offer.");
        }

        public static void OnCallback_Duel_Decline(CArgumentClient client, CArguments args)
        {
            Points player = GetPlayer(client);
            // IsDuelPlayer matches either participant, so the challenger can also end the duel
            // here. The message names the target as the one declining in both cases.
            Duel duel = IsDuelPlayer(client.GetUsername());
            if (duel == null)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you are not being challenged to a duel.");
                return;
            }

            Program.Bot.SendChatMessage(duel.user + ", " + duel.target + " has declined your duel offer.");
            lock (DuelList)
            {
                DuelList.Remove(duel);
            }
        }

        public static void CheckDuels()
        {
            // Each loop thread is started only if it is not running; neither loop has an exit, so
            // later calls start nothing.
            if (!PlayerDuelThread.IsAlive)
                PlayerDuelThread.Start();

            if (!TimerThread.IsAlive)
                TimerThread.Start();
        }

        /// <summary>
        /// Runs on its own thread for each accepted duel: a series of timed chat messages, then the
        /// outcome. The challenger wins when the final HasRandomPercentage(35.0f) roll succeeds;
        /// otherwise the target wins. Points move only after the result message, and the duel
        /// leaves DuelList last, so both players stay blocked until then.
        /// </summary>
        private static void Thread_DuelFight(Duel duel)
        {
            if (duel == null)
                return;

            Thread.Sleep(Math.Random(1500, 2500));
            Program.Bot.SendChatMessage(duel.user + " duel against " + duel.target + " has begun...");

            Thread.Sleep(3000);
            // Only the wording differs between these branches; both wait the same range.
            if (Math.HasRandomPercentage(25.0f))
            {
                Program.Bot.SendChatMessage("The duel becomes quite fierce...");
                Thread.Sleep(Math.Random(1500, 2500));
            }
            else
            {
                Program.Bot.SendChatMessage("The fight becomes quite fierce...");
                Thread.Sleep(Math.Random(1500, 2500));
            }

            if (Math.HasRandomPercentage(35.0f))
            {
                Program.Bot.SendChatMessage(duel.target + " is still going strong...");
                Thread.Sleep(Math.Random(1500, 2500));
            }

            Program.Bot.SendChatMessage("And the outcome of " + duel.user + " duel is:");
            Thread.Sleep(Math.Random(1500, 2500));
            if (Math.HasRandomPercentage(35.0f))
            {
                Program.Bot.SendChatMessage(duel.target + " lost the duel! " + duel.user + " won " + duel.points + " amount of %points%!");
                Thread.Sleep(1000);
                GivePoints(duel.user, duel.points);
                RemovePoints(duel.target, duel.points);
            }
            else
            {
                Program.Bot.SendChatMessage(duel.target + " won against the duel! " + duel.user + " lost " + duel.points + " amount of %points%!");
                Thread.Sleep(1000);
                GivePoints(duel.target, duel.points);
                RemovePoints(duel.user, duel.points);
            }
            lock (DuelList)
            {
                DuelList.Remove(duel);
            }
        }

        private static void Thread_Timer()
        {
            // Checks every 500 ms. Once more than 60 seconds have passed, it resets the mark
            // first, then gives each name in Common.WatchersList the TimePoints setting (default
            // 150) and one time-spent increase. Watchers without an entry get neither, since
            // neither call creates one.
            while (true)
            {
                if (IsEnabled())
                {
                    if (Config.Read(false, "EnableTimePoints", "PointSystem"))
                    {
                        try
                        {
                            TimeSpan spann = DateTime.Now - CurrentTimeCheck;
                            if (spann.TotalSeconds > 60)
                            {
                                CurrentTimeCheck = DateTime.Now;
                                foreach (var watcher in Common.WatchersList)
                                {
                                    GivePoints(watcher, Config.Read(150, "TimePoints", "PointSystem"));
                                    UpdateTimeSpent(watcher);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Program.PrintToConsole(true, "[PointSystem] Failed to give the time points: " + ex.Message);
                        }
                    }
                }
                Thread.Sleep(500);
            }
        }

        private static void Thread_Duels()
        {
            // Every 800 ms it scans all duels while holding the DuelList lock, so chat handlers
            // wait until the pass ends.
            while (true)
            {
                if (IsEnabled())
                {
                    lock (DuelList)
                    {
                        for (int i = 0; i < DuelList.Count; ++i)
                        {
                            var duel = DuelList[i];
                            TimeSpan ts = DateTime.Now - duel.time;
                            // Challenges not accepted within DuelWaitTimer seconds (default 20)
                            // are announced and dropped.
                            if (ts.TotalSeconds > Config.Read(20, "DuelWaitTimer", "PointSystem") && duel.state < Duel.DuelState.State_Accepted) // time has passed and user has not accepted
                            {
                                Program.Bot.SendChatMessage(duel.target + " failed to accept " + duel.user + " duel challenge.");
                                // Decrementing i keeps the loop on the element that moved into
                                // this slot after the removal.
                                DuelList.RemoveAt(i--);
                            }
                            else if (duel.state == Duel.DuelState.State_Accepted) // else if user accepted, put him in duel state!
                            {
                                // Moving the duel to State_Duel before starting the thread makes
                                // later passes skip it, so each fight starts once.
                                duel.state = Duel.DuelState.State_Duel;
                                var duelThread = new Thread(() => Thread_DuelFight(duel));
                                duelThread.Start();
                            }
                        }
                    }
                }
                Thread.Sleep(800);
            }
        }

        public static void OnCallback_Points(CArgumentClient client, CArguments args)
        {
            if (!IsEnabled())
                return;

            // The caller's own entry is created even when another user's points are requested.
            Points player = GetPlayer(client);
            string username = client.GetDisplayname();
            // With a name argument, that user is reported instead; unknown names are not created.
            string name = args.GetArg(1).ToLower();
            if (!name.Equals(""))
            {
                var nPlayer = GetPlayer(name, false);
                if (nPlayer == null)
                {
                    Program.Bot.SendChatMessage(client.GetDisplayname() + ", " + name + " does not have any %points%.");
                    return;
                }

                player = nPlayer;
                username = nPlayer.GetUser();
            }

            // The wording depends on the count: 0 is "broke", 1 is singular and anything higher is
            // plural.
            string pointsText = " is broke. A total of 0 %points%";
            int playerPoints = player.GetPoints();
            if (playerPoints > 0)
            {
                if (playerPoints == 1)
                    pointsText = " has 1 single %point% remaining";
                else
                    pointsText = " has " + playerPoints + " %points%";
            }

            // The rank counts entries above the shown player's points, while the in-list check
            // inside GetLeaderboardRank looks for the caller.
            string leaderboardRank = GetLeaderboardRank(client, playerPoints);

            Program.Bot.SendChatMessage(username + pointsText + " and their rank is " + leaderboardRank);
        }

        /// <summary>
        /// Expands suffixes by plain text replacement before parsing: "2k" becomes 2000, "3m"
        /// becomes 3000000 and "1,500" becomes 1500. Every occurrence is replaced, so "1kk" becomes
        /// 1000000, while "1.5k" becomes "1.5000" and fails to parse. Anything int.Parse rejects,
        /// including values beyond int range, gives 0, except "all", which gives the player's
        /// balance.
        /// </summary>
        public static int ParsePoints(string arg, Points player)
        {
            // check for aliases
            if (arg.Contains("m")) // million
                arg = arg.Replace("m", "000000");

            if (arg.Contains("k")) // thousand
                arg = arg.Replace("k", "000");

            if (arg.Contains("h")) // hundred
                arg = arg.Replace("h", "00");

            // remove all , but allow it
            if (arg.Contains(","))
                arg = arg.Replace(",", "");

            int amount = 0;
            try
            {
                amount = int.Parse(arg);
            }
            catch
            {
                if (arg.Equals("all"))
                {
                    amount = player.GetPoints();
                }
            }
            return amount;
        }


        public static void OnCallback_Give(CArgumentClient client, CArguments args)
        {
            if (!IsEnabled())
                return;

            // Moves points from the caller to another existing user after checking the amount, the
            // caller's balance and the target.
            Points player = GetPlayer(client);
            string arg1 = args.GetArg(1).ToLower();
            string arg2 = args.GetArg(2);
            if (arg2.Equals("") || arg1.Equals(""))
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you need to input something. !give <user> <amount>");
                return;
            }

            // The self-check compares the lowercased target with the caller's username.
            if (arg1.Equals(client.GetUsername()))
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you can't give yourself %points%.");
                return;
            }

            int amount = ParsePoints(arg2, player);

            if (amount <= 0)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you can't give nothing.");
                return;
            }

            if (player.GetPoints() <= 0)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you don't have anything to give melridorLaugh");
                return;
            }

            if (amount > player.GetPoints())
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you do not have enough %points% for that boyo.");
                return;
            }

            // The target must already exist, since GivePoints by name does not create entries.
            var player2 = GetPlayer(arg1, false);
            if (player2 == null)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", " + arg1 + " is not a valid user.");
                return;
            }

            // The deduction comes before the credit to the exact lowercased name checked above.
            RemovePoints(client, amount);
            GivePoints(arg1, amount);

            Program.Bot.SendChatMessage(client.GetDisplayname() + " has given " + amount + " amount of %points% to " + arg1 + " melridorAYAYA");
        }
    }
}
