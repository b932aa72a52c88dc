/*
 * Runs a timed boss raid game for chat on one background loop. The loop loads the raid state (boss
 * list, buffs, raid level, current boss) from a binary file, saves it every five minutes, and,
 * while the stream is live, alternates between waiting for a boss to spawn and running a fight
 * once someone has started one. Chat command handlers on other threads let viewers start or join a
 * fight, buy one buff and debuff the boss, and they share the static Attackers list and flags with
 * the loop. A win splits the boss's points among survivors and raises the raid level; a loss
 * resets the level to the first boss.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using AllaVia.Services.Chat.Commands.PointSystem.RaidSystem;
using AllaVia.Utils;

namespace AllaVia.Services.Chat.Commands.PointSystem
{
    class Boss
    {
        /// <summary>
        /// Path of the serialized raid state, used by both ReadFile and SaveToFile; the first read
        /// creates it empty if it is absent.
        /// </summary>
        private static string dataloc = (Utils.FileSystem.GetDataFolder() + "pointsystem_boss.dat");
        /// <summary>
        /// Returns null when the list is empty; otherwise the index is clamped, so -1 (no boss
        /// spawned) yields the first boss and an index past the end yields the last, e.g. index 35
        /// with 30 bosses gives entry 29.
        /// </summary>
        private static BossType GetBossType()
        {
            if (RaidBoss.BossList.Count() == 0)
            {
                return null;
            }
            return RaidBoss.BossList[Utils.Math.Clamp(RaidBoss.CurrentBossIndex, 0, RaidBoss.BossList.Count() - 1)];
        }

        /*
         *  Variables
         */
        static bool IsFightingBoss = false;
        /// <summary>
        /// Set once the join window of a fight has closed, and BeginBossFight then ignores every
        /// call until the loop clears it; the flag above, IsFightingBoss, becomes true when the
        /// first viewer starts a fight and tells the loop to run Thread_Fight.
        /// </summary>
        static bool RefuseJoining = false;
        /// <summary>
        /// False until ReadFile runs; TryReadFile clears it so the loop reads the file again.
        /// </summary>
        static bool HasReadFile = false;
        /// <summary>
        /// Holds everything that is saved to disk; it stays null until the main loop's first
        /// ReadFile fills it from the file or with defaults.
        /// </summary>
        public static RaidBossBaseClass RaidBoss = null;
        /// <summary>
        /// Viewers in the current fight: BeginBossFight adds to it, Thread_Fight removes those who
        /// die, and the loop clears it after each fight.
        /// </summary>
        static List<PlayerAttacker> Attackers = new List<PlayerAttacker>();
        /// <summary>
        /// PlayerBuffs is a value type, so this default instance serves as the no-buff marker; the
        /// constructor gives it an empty cmd, which the buff lookups compare against after
        /// searching.
        /// </summary>
        static PlayerBuffs InvalidBuff;

        /*
         *  Data
         */
        static DateTime LastBossFight = DateTime.Now;
        /// <summary>
        /// These two hold the earliest time the next read or save may run, not when the last one
        /// happened, and the loop acts once the current time passes them; LastBossFight above marks
        /// when the wait for the next boss began and drives the cooldown shown by BeginBossFight.
        /// </summary>
        static DateTime LastTryReadFile = DateTime.Now;
        static DateTime LastTrySaveFile = DateTime.Now;

        /* Threads */
        static Thread MainThread = new Thread(Thread_Main);

        /// <summary>
        /// Boss constructor.
        /// </summary>
        public Boss()
        {
            // Schedules the first file read one second ahead; the loop performs it, and RaidBoss
            // stays null until then.
            TryReadFile();
            MainThread.Start();
            // Gives the no-buff marker an empty command so lookups can call buff.cmd.Equals("")
            // without a null reference.
            InvalidBuff.cmd = "";
        }
        /// <summary>
        /// Returns the boss to edit: the one at id, or a generic boss added for it.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public static BossType GetOrAddBoss(int id)
        {
            // An id out of range makes the indexer throw, which is swallowed; a generic boss with
            // difficulty 0 and 100 points is then appended and returned, so the list grows by one
            // on each such call.
            BossType boss = null;
            try
            {
                boss = RaidBoss.BossList[id];
            }
            catch
            {
            }
            if (boss == null)
            {
                /* Return Invalid Boss */
                RaidBoss.BossList.Add(new BossType("Generic Boss", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 0, 100));
                boss = RaidBoss.BossList[RaidBoss.BossList.Count - 1];
            }
            return boss;
        }

        /// <summary>
        /// Main loop of the boss raid system.
        /// </summary>
        private static void Thread_Main()
        {
            // Polls every 350 ms forever. Each child thread is joined, so while a spawn delay or a
            // fight is running the loop does nothing else, including saving.
            while (true)
            {
                /* Try to read boss data from file (Only reads once) */
                if ((DateTime.Now - LastTryReadFile).TotalSeconds > 0 && HasReadFile == false)
                {
                    ReadFile();
                }

                /* Try to save boss data to file (Saves every 5 minutes) */
                if ((DateTime.Now - LastTrySaveFile).TotalSeconds > 0)
                {
                    // The next save time moves five minutes ahead before saving, so a failed save
                    // is retried only at the next slot.
                    LastTrySaveFile = DateTime.Now + (TimeSpan.FromMinutes(5));
                    SaveToFile();
                }

                if (TwitchBot.IsStreaming == true && RaidBoss != null)
                {
                    if (IsFightingBoss == false)
                    {
                        /* Start a new thread. */
                        if (RaidBoss.CurrentBossIndex == -1)
                        {
                            // A CurrentBossIndex of -1 means no boss is spawned; Thread_NextThreat
                            // waits out the threat delay, picks the boss for the current raid
                            // level and announces it, after which the loop idles until a viewer
                            // starts the fight.
                            Thread t = new Thread(Thread_NextThreat);
                            t.Start();
                            t.Join();
                        }
                    }
                    else
                    {
                        /* Start a new thread */
                        Thread t = new Thread(Thread_Fight);
                        // The fight runs to completion before any of the state below is reset.
                        t.Start();
                        t.Join();
                        /* After fight is over, reset things */
                        IsFightingBoss = false;
                        RefuseJoining = false;
                        // Setting the index back to -1 sends the next pass into Thread_NextThreat
                        // and makes BeginBossFight show the cooldown message; the raid level
                        // changed by the fight is kept.
                        RaidBoss.CurrentBossIndex = -1;
                        RaidBoss.BossDebuff = 0;
                        lock (Attackers)
                        {
                            Attackers.Clear();
                        }
                    }
                }
                /* Wait */
                Thread.Sleep(350);
            }
        }
        /// <summary>
        /// Adds a default boss.
        /// </summary>
        public static void AddDefaultBoss(string name, string failtext, string wintext, int diff, int points)
        {
            RaidBoss.BossList.Add(new BossType(name, failtext, wintext, diff, points));
        }

        /// <summary>
        /// Tries to read the file.
        /// </summary>
        public static void TryReadFile()
        {
            // Only sets the read time one second ahead and clears the flag; the actual read
            // happens on the main loop, so calling this from another thread does not touch the
            // file.
            LastTryReadFile = DateTime.Now + (TimeSpan.FromSeconds(1));
            HasReadFile = false;
        }
        /// <summary>
        /// Reads the boss data from file.
        /// </summary>
        private static void ReadFile()
        {
            if (HasReadFile == true)
            {
                return;
            }
            // The flag is set before reading, so a failed or empty read is not retried until
            // TryReadFile is called again.
            HasReadFile = true;
            BinaryFormatter bf = new BinaryFormatter();
            FileStream fs = null;
            try
            {
                // OpenOrCreate creates a missing file, which is then empty; an empty file is not
                // deserialized, and the defaults below are used.
                fs = new FileStream(dataloc, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read);
                if (fs.Length > 0)
                {
                    RaidBoss = (RaidBossBaseClass)bf.Deserialize(fs);
                }
            }
            catch (Exception ex)
            {
                // On error the current RaidBoss is left as it was; on the first read it is still
                // null, so defaults are built.
                Program.PrintToConsole(false, "[WebServer] Failed to read file [" + dataloc + "].");
                Program.PrintToConsole(false, "[Error]: [" + ex.Message + "].");
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
            }

            // Defaults are built only when nothing was loaded and nothing was in memory; on a
            // reload where the file is empty or unreadable, the existing state is kept.
            if (RaidBoss == null)
            {
                RaidBoss = new RaidBossBaseClass();

                // Default bosses
                AddDefaultBoss("A normal rock found at the side of the road", "The attackers failed against a STATIONARY ordinary rock. Congratulations.", "Congratulations, you were victorious over a literal rock.", 0, 50);
                AddDefaultBoss("Monkey Madness", "Killed by the monkey", "The monkey is dead, I hope you are happy with yourselves.", 1, 200);
                AddDefaultBoss("Bucket Destroyer", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 1, 250);
                AddDefaultBoss("Tractorian", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 2, 450);
                AddDefaultBoss("Diabetus", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 2, 650);
                AddDefaultBoss("Mr. BossMan", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 2, 850);
                AddDefaultBoss("OhNyo", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 3, 1000);
                AddDefaultBoss("Cookie Monster", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 3, 1200);
                AddDefaultBoss("Big Daddy", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 3, 1600);
                AddDefaultBoss("Ultra Sound", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 4, 1000);
                AddDefaultBoss("Banana Bread", "The bread was filled with poison, so everyone died.", "The bread was successfully eaten. It tasted like banana.", 5, 1800);
                AddDefaultBoss("Clud Stroif", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 5, 2500);
                AddDefaultBoss("Spicy Chicken Sandwich", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 5, 3000);
                AddDefaultBoss("The Fake Elevator", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 6, 4500);
                AddDefaultBoss("A Local Gremlin", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 6, 5000);
                AddDefaultBoss("Spacerig", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 6, 5500);
                AddDefaultBoss("Pink Storm", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 7, 5500);
                AddDefaultBoss("DotDotDot", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 7, 5800);
                AddDefaultBoss("Magtar", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 8, 3500);
                AddDefaultBoss("Not Sober", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 8, 3800);
                AddDefaultBoss("Steam Reviews", "Everyone perished from terrible Steam reviews.", "The Steam reviews was successfully defeated.", 10, 4000);
                AddDefaultBoss("Barney Calhoun", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 9, 4500);
                AddDefaultBoss("The Broom Closet", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 9, 4800);
                AddDefaultBoss("Under Where", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 9, 4850);
                AddDefaultBoss("The Narrator", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 10, 5000);
                AddDefaultBoss("King of Pantsu", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 10, 5500);
                AddDefaultBoss("DRG Safety Standards", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 11, 7500);

                AddDefaultBoss("A lewd feesh", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 15, 15000);
                AddDefaultBoss("Gambhorra'ta", "They all perished in the battle...", "They won the battle! The %points% has been shared between all participants.", 18, 50000);
                AddDefaultBoss("The Main Character", "You can't kill the main character.... Or can you?", "The main character has perished. Good job, the world is doomed.", 18, 50505);

                // Default buffs
                AddDefaultPlayerBuff("dmg", "Damage Buff", 		1200, 		0, 		15, 	1.0f);
                AddDefaultPlayerBuff("def", "Defence Buff", 	5250, 		15, 	0, 		1.0f);
                AddDefaultPlayerBuff("dare", "Daredevil", 		8000, 		-3, 	0, 		2.0f);
                AddDefaultPlayerBuff("guard", "Safeguard", 		15000, 		25, 	25, 	0.5f);
                AddDefaultPlayerBuff("holyarmor", "Holy Armor", 19000, 		50, 	0, 		0.1f);
                AddDefaultPlayerBuff("holysmite", "Holy Smite", 25000, 		0, 		50, 	0.1f);
                AddDefaultPlayerBuff("meteor", "Meteor Swarm", 	55000, 		0, 		100, 	0.06f);
                AddDefaultPlayerBuff("swarm", "The Swarm", 		95000, 		100, 	100, 	0.035f);
                AddDefaultPlayerBuff("nova", "SUPER NOVA", 		150000, 	-999, 	999, 	0.0f);
            }
        }
        /// <summary>
        /// PlayerBuffs is a value type, so each field is assigned on the local before the copy is
        /// added to the list.
        /// </summary>
        public static void AddDefaultPlayerBuff(string cmd, string name, int price, int def, int att, float mod)
        {
            PlayerBuffs buff;
            buff.cmd    = cmd;
            buff.name   = name;
            buff.price  = price;
            buff.def    = def;
            buff.attack = att;
            buff.reward_modifier    = mod;
            RaidBoss.Buffs.Add(buff);
        }
        /// <summary>
        /// Exact, case-sensitive match on the command text; the first match returns true.
        /// </summary>
        public static bool HasBuff(string cmd)
        {
            foreach(PlayerBuffs d in RaidBoss.Buffs)
            {
                if (d.cmd.Equals(cmd) == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tries to save to file.
        /// </summary>
        public static void TrySaveToFile()
        {
            // Brings the next save forward to one second from now; the save itself runs on the
            // main loop, and the five-minute interval restarts after it.
            LastTrySaveFile = DateTime.Now + (TimeSpan.FromSeconds(1));
        }
        /// <summary>
        /// Saves the boss data to file.
        /// </summary>
        private static void SaveToFile()
        {
            if (RaidBoss == null)
            {
                return;
            }
            // Saving holds the lock on RaidBoss, the same lock Thread_NextThreat takes while
            // choosing the next boss, so the two do not overlap.
            lock (RaidBoss)
            {
                BinaryFormatter bf = new BinaryFormatter();
                FileStream fs = null;
                try
                {
                    // File.Create replaces any existing contents of the data file.
                    fs = System.IO.File.Create(dataloc);
                    bf.Serialize(fs, RaidBoss);
                }
                catch
                {
                    Program.PrintToConsole(false, "[WebServer] Failed to save data at the destination: [" + dataloc + "].");
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                        fs.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Reloads the bosses.
        /// </summary>
        public static void Reload()
        {
            // Refused during a fight. Otherwise the re-read is only scheduled and the loop
            // performs it about a second later; when the file holds saved data, any changes made
            // since the last save are replaced.
            if (IsFightingBoss == true)
            {
                Program.PrintToConsole(false, ">> Can't reload Bosses, it's currently in a fight.");
                return;
            }
            HasReadFile = false;
            lock (RaidBoss)
            {
                TryReadFile();
            }
            Program.PrintToConsole(false, ">> Reloaded Bosses");
        }

        /// <summary>
        /// Waits out the threat delay, then spawns the next boss and announces it.
        /// </summary>
        private static void Thread_NextThreat()
        {
            // With no bosses there is nothing to spawn; CurrentBossIndex stays -1, and the loop
            // calls this again on its next pass.
            if (RaidBoss.BossList.Count <= 0)
            {
                return;
            }
            // The cooldown shown by BeginBossFight is measured from this moment, at the start of
            // the wait.
            LastBossFight = DateTime.Now;
            // 600000 ms (ten minutes) is the value passed with the BossThreatDelay setting.
            Thread.Sleep(Config.Read(600000, "BossThreatDelay", "PointSystem"));
            lock (RaidBoss)
            {
                // The new boss is the one at the current raid level, and its debuff starts at
                // zero.
                CalculateNewBoss();
            }
            Program.Bot.SendChatMessage("A new boss has spawned...");
            Thread.Sleep(1500);
            Program.Bot.SendChatMessage("Type !boss to fight against " + GetBossType().GetBossName() + " (Difficulty: " + BossDifficultyString() + ")");
        }
        /// <summary>
        /// Calculates the new raid level.
        /// </summary>
        private static void CalculateRaidLevel(bool increase)
        {
            if (increase == true)
            {
                RaidBoss.RaidLevel += 1;
            }
            else
            {
                RaidBoss.RaidLevel = 0;
            }
            // Keeps the level a valid boss index: with 30 bosses, winning at level 29 leaves it at
            // 29, so the last boss repeats.
            RaidBoss.RaidLevel = Utils.Math.Clamp(RaidBoss.RaidLevel, 0, RaidBoss.BossList.Count() - 1);
        }
        /// <summary>
        /// Calculates the new boss.
        /// </summary>
        private static void CalculateNewBoss()
        {
            RaidBoss.CurrentBossIndex = RaidBoss.RaidLevel;
            RaidBoss.BossDebuff = 0.0f;
        }
        /// <summary>
        /// Closes joining after the fight delay, then fights the boss and shares out the reward.
        /// </summary>
        private static void Thread_Fight()
        {
            /* Give some time before accepting ppl into the fight */
            Thread.Sleep(Config.Read(60000, "BossFightDelay", "PointSystem"));
            // Joining stays open for the fight delay (60000 ms passed with BossFightDelay) after
            // the first !boss. From here BeginBossFight ignores new joins, and the buff and debuff
            // commands are ignored too, as the fight no longer reads them.
            RefuseJoining = true;
            Program.Bot.SendChatMessage("The boss raid against " + GetBossType().GetBossName() + " has begun...");
            Thread.Sleep(3000);
            Program.Bot.SendChatMessage("The fight becomes quite fierce...");
            Thread.Sleep(Utils.Math.Random(1500, 2500));
            /* Calculate chance */
            float attackerCount = Attackers.Count();
            float difficulty = GetBossType().GetDifficulty();
            // Win chance as a percentage is attackers per point of difficulty times 100, plus the
            // boss debuff: 3 attackers against difficulty 2 give 150, and two debuffs add 1.0 for
            // 151. Float division by zero gives infinity rather than an exception.
            float winChance = ((attackerCount / difficulty) * 100);
            winChance += RaidBoss.BossDebuff;
            bool bDied = false;

            // Walks the attackers in join order. Each buff's attack is added to winChance before
            // that attacker rolls, so later attackers roll with the attack of everyone before them,
            // while an attacker's own defence counts only for their own roll. Example: with
            // winChance at 150, a first attacker holding Damage (+15) rolls at 165, and a second
            // holding Defence (+15 def) rolls at 180.
            for (int i = 0; i < Attackers.Count; i++)
            {
                PlayerAttacker attacker = Attackers[i];
                if (string.IsNullOrEmpty(attacker.Buff.cmd) == false)
                {
                    winChance += attacker.Buff.attack;
                }
                float survivalChance = winChance;
                if (string.IsNullOrEmpty(attacker.Buff.cmd) == false)
                {
                    survivalChance += attacker.Buff.def;
                }

                // The last remaining attacker never rolls, so a fight always ends with at least
                // one survivor and the reward split below never divides by zero.
                if (Attackers.Count <= 1)
                {
                    break;
                }

                if (Utils.Math.HasRandomPercentage(survivalChance) == false)
                {
                    /* Boss killed player. */
                    Attackers.RemoveAt(i);
                    i--;
                    bDied = true;
                }

                
            }
            Program.Bot.SendChatMessage("The results of the battle are in...");
            Thread.Sleep(1500);
            Program.PrintToConsole(false, ">> Boss Wincance: " + winChance + "%");
            // The final win roll uses winChance with every attack added; deaths during the
            // survival rolls do not lower it.
            if (Utils.Math.HasRandomPercentage(winChance) == true)
            {
                /* Boss defeated, increase level */
                if (bDied == true)
                {
                    Program.Bot.SendChatMessage("There were some casualties...");
                    Thread.Sleep(1500);
                }


                int basePointGain = GetBossType().GetPoints();
                lock (Attackers)
                {
                    // The level rises before the loot is paid; GetBossType still returns the
                    // defeated boss because CurrentBossIndex is reset only after the fight.
                    CalculateRaidLevel(true);
                    // Integer split of the boss reward among survivors with the remainder dropped:
                    // 250 points for 3 survivors gives 83 each.
                    int pointGain = basePointGain / Attackers.Count();
                    /* Display win text */
                    string WinString = "";
                    int x = 0;
                    foreach (PlayerAttacker attacker in Attackers)
                    {
                        if (x > 0)
                        {
                            WinString += ", ";
                        }
                        WinString += string.Format("{0} [{1}]", attacker.Name, pointGain);
                        x++;
                    }
                    // The loot list shows the unmodified share; the modifier is applied only when
                    // points are paid below.
                    Program.Bot.SendChatMessage(GetBossType().GetWinText() + " Loot: " + WinString);

                    Thread.Sleep(1000);

                    foreach (PlayerAttacker attacker in Attackers)
                    {
                        float point = pointGain;
                        if (string.IsNullOrEmpty(attacker.Buff.cmd) == false)
                        {
                            // The reward modifier scales the share and the int cast truncates it:
                            // 83 with Daredevil (2.0) gives 166, and with Holy Smite (0.1) gives
                            // 8.
                            point *= attacker.Buff.reward_modifier;
                        }
                        Base.GivePoints(attacker.Name, (int)point);
                    }

                    Thread.Sleep(3000);
                    Program.Bot.SendChatMessage(string.Format("The boss raid level has been increased to {0}.", RaidBoss.RaidLevel));
                }
            }
            else
            {
                // Losing sends the raid back to the first boss for the next spawn.
                CalculateRaidLevel(false);
                /* Boss won, reset level */
                Program.Bot.SendChatMessage(GetBossType().GetFailText());
                Thread.Sleep(3000);
                Program.Bot.SendChatMessage("Due to failure, the raid level has been reset.");
            }
        }

        /// <summary>
        /// Names the current boss's difficulty.
        /// </summary>
        /// <returns></returns>
        private static string BossDifficultyString()
        {
            // Maps the current boss's difficulty to a label; values above 17 fall to the default.
            switch (GetBossType().GetDifficulty())
            {
                case 0: return "Baby Mode";
                case 1: return "Easy";
                case 2: case 3: return "Easy+";
                case 4: case 5: return "Normal";
                case 6: case 7: return "Normal+";
                case 8: case 9: case 10: return "Hard";
                case 11: case 12: return "Hard+";
                case 13: case 14: return "Extreme";
                case 15: case 16: case 17: return "Extreme+";
                default: return "Extreme++";
            }
        }

        /// <summary>
        /// Prints a buff's attack, defence and reward modifier, a second apart.
        /// </summary>
        private static void Thread_ShowBuffInfo(PlayerBuffs buff)
        {
            Thread.Sleep(1000);
            // Positive values get a plus sign; zero and negative values are printed as they are,
            // e.g. "ATT: 0" or "DEF: -3".
            if (buff.attack > 0)
            {
                Program.Bot.SendChatMessage(string.Format("ATT: +{0}", buff.attack));
            }
            else
            {
                Program.Bot.SendChatMessage(string.Format("ATT: {0}", buff.attack));
            }
            Thread.Sleep(1000);
            if (buff.def > 0)
            {
                Program.Bot.SendChatMessage(string.Format("DEF: +{0}", buff.def));
            }
            else
            {
                Program.Bot.SendChatMessage(string.Format("DEF: {0}", buff.def));
            }
            Thread.Sleep(1000);
            // Shown only when the modifier differs from 1.0, as a percentage, so 0.5 prints 50%.
            if (buff.reward_modifier != 1.0f)
            {
                Program.Bot.SendChatMessage(string.Format("%points% Modifier: {0}%", buff.reward_modifier * 100.0f));
            }
        }
        /// <summary>
        /// Prints the buff information.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="args">The arguments.</param>
        public void PrintBuffInfo(CArgumentClient client, CArguments args)
        {
            // Viewers without a points record get no reply.
            if (Base.GetPlayer(client) == null)
            {
                return;
            }
            // Starts from the no-buff marker; if no command matches, buff.cmd stays empty and the
            // invalid-buff reply is sent.
            PlayerBuffs buff = InvalidBuff;
            string arg = args.GetArg(1);
            if (arg.Equals("") == true)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you need to input something. !buffs for the available buffs.");
                return;
            }
            foreach (PlayerBuffs b in RaidBoss.Buffs)
            {
                if (arg.Equals(b.cmd) == true)
                {
                    buff = b;
                    break;
                }
            }
            if (buff.cmd.Equals("") == true)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", " + arg + " is not a valid buff.");
                return;
            }
            Program.Bot.SendChatMessage(string.Format("{0}, the buff {1} cost {2} %points%.", client.GetDisplayname(), buff.name, buff.price));
            // The stat lines are spaced a second apart on their own thread so the command handler
            // returns at once; the lambda captures this local copy of the buff.
            Thread showbuff = new Thread(() =>{ Thread_ShowBuffInfo(buff);});
            showbuff.Start();
        }
        /// <summary>
        /// Prints the available buffs.
        /// </summary>
        /// <param name="client">The client.</param>
        public void PrintAvailableBuffs(CArgumentClient client)
        {
            if (Base.GetPlayer(client) == null)
            {
                return;
            }
            // Builds a comma-separated list of buff commands in list order and also logs each one
            // to the console.
            string buffList = "";
            int x = 0;
            Program.PrintToConsole(false, "PrintAvailableBuffs:");
            foreach (PlayerBuffs b in RaidBoss.Buffs)
            {
                if (x > 0)
                {
                    buffList += ", " + b.cmd;
                }
                else
                {
                    buffList = b.cmd;
                }
                Program.PrintToConsole(false, "\tItem: " + b.cmd);
                x++;
            }
            Program.Bot.SendChatMessage(client.GetDisplayname() + ", Here are the available buffs: " + buffList);
        }
        /// <summary>
        /// Buys the buff that !buff names for the client.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="args">The arguments.</param>
        public void ClientWantsBuff(CArgumentClient client, CArguments args)
        {
            Points p = Base.GetPlayer(client);
            if (p == null || RefuseJoining == true)
            {
                return;
            }
            PlayerBuffs buff = InvalidBuff;
            string arg = args.GetArg(1);
            if (arg.Equals("") == true)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you need to input something. !buffs for the available buffs.");
                return;
            }
            foreach(PlayerBuffs b in RaidBoss.Buffs)
            {
                if (arg.Equals(b.cmd) == true)
                {
                    buff = b;
                    break;
                }
            }
            if (buff.cmd.Equals("") == true)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", " + arg + " is not a valid buff.");
                return;
            }
            // The price is checked before raid membership, but points are taken only after the
            // buff is attached, so a rejected request costs nothing.
            if (p.GetPoints() < buff.price)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + string.Format(", you need atleast {0} %points% to buff yourself with {1}.", buff.price, buff.name));
                return;
            }
            /* check if player is in raid, if so, add the buff */
            bool bHasJoined = false;
            // PlayerAttacker is a class, so setting Buff on the loop variable changes the entry in
            // Attackers; each attacker holds at most one buff per fight, since the list is cleared
            // after every fight.
            foreach(PlayerAttacker attacker in Attackers)
            {
                if (attacker.Name.Equals(client.GetUsername()) == true)
                {
                    bHasJoined = true;
                    /* If player already have a buff */
                    if (string.IsNullOrEmpty(attacker.Buff.cmd) == false)
                    {
                        Program.Bot.SendChatMessage(client.GetDisplayname() + ", you have already have a buff active.");
                        return;
                    }
                    attacker.Buff = buff;
                    break;
                }
            }
            if (bHasJoined == false)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you need to join the boss raid to buff yourself.");
                return;
            }
            // UpdatePoints with false subtracts, and the price check above keeps the balance from
            // going below zero.
            p.UpdatePoints(buff.price, false);
            Program.Bot.SendChatMessage(client.GetDisplayname() + string.Format(", spent {0} amount of %points% for {1}.", buff.price, buff.name));
        }
        /// <summary>
        /// Debuffs the boss for 500 points, once per attacker and fight.
        /// </summary>
        /// <param name="client">The client.</param>
        public void BossGetsDebuffed(CArgumentClient client)
        {
            Points p = Base.GetPlayer(client);
            if (p == null || RefuseJoining == true)
            {
                return;
            }

            // Debuffing costs a fixed 500 points and is allowed once per attacker per fight.
            if (p.GetPoints() < 500)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you need atleast 500 %points% to debuff the boss.");
                return;
            }
            bool bHasJoined = false;
            foreach (PlayerAttacker attacker in Attackers)
            {
                if (attacker.Name.Equals(client.GetUsername()) == true)
                {
                    bHasJoined = true;
                    /* If player already debuffed the boss */
                    if (attacker.HasDebuffedBoss == true)
                    {
                        Program.Bot.SendChatMessage(client.GetDisplayname() + ", you have already debuffed the boss.");
                        return;
                    }
                    attacker.HasDebuffedBoss = true;
                    break;
                }
            }
            if (bHasJoined == false)
            {
                Program.Bot.SendChatMessage(client.GetDisplayname() + ", you need to join the boss raid to debuff the boss.");
                return;
            }
            // Each debuff adds half a percentage point to winChance in Thread_Fight, so
            // four debuffs add 2; CalculateNewBoss and the loop's post-fight reset set it back to
            // zero.
            RaidBoss.BossDebuff += 0.5f;
            p.UpdatePoints(500, false);
            Program.Bot.SendChatMessage(client.GetDisplayname() + ", spent 500 amount of %points% to debuff the raid boss.");
        }
        /// <summary>
        /// Begins the boss fight.
        /// </summary>
        /// <param name="client">The client.</param>
        public void BeginBossFight(CArgumentClient client)
        {
            // Both starts and joins a fight; calls are ignored once joining is closed or while the
            // stream is offline.
            if (RefuseJoining == true)
            {
                return;
            }
            if (TwitchBot.IsStreaming == false)
            {
                return;
            }

            if (RaidBoss.BossList.Count <= 0)
            {
                Program.Bot.SendChatMessage("We have no bosses to fight. :(");
                return;
            }

            // With no boss spawned, the reply gives the time left of BossWait (600 passed as the
            // value) since LastBossFight: 450 s elapsed leaves 150 s, shown as 2 Minute(s) and 30
            // Second(s), and under a minute only seconds are shown.
            if (RaidBoss.CurrentBossIndex == -1)
            {
                TimeSpan timeSinceLastBoss = DateTime.Now - LastBossFight;
                int bossWait = Config.Read(600, "BossWait", "PointSystem");
                int seconds = (int)timeSinceLastBoss.TotalSeconds;
                TimeSpan diff = TimeSpan.FromSeconds(bossWait - seconds);
                string strTime = string.Format("{0} Minute(s) and {1} Second(s)", diff.Minutes, diff.Seconds);
                if (diff.Minutes <= 0)
                {
                    strTime = string.Format("{0} Second(s)", diff.Seconds);
                }
                Program.Bot.SendChatMessage("The boss raid is currently on a cooldown... The next boss raid will be available in " + strTime + " melridorExcited");
                return;
            }

            // Once a fight has started, later callers are added with no buff; a viewer already in
            // the list is ignored without a reply.
            if (IsFightingBoss == true)
            {
                string username = client.GetUsername();
                foreach (PlayerAttacker attacker in Attackers)
                {
                    if (attacker.Name.Equals(username) == true)
                    {
                        return;
                    }
                }
                Attackers.Add(new PlayerAttacker(username, InvalidBuff));
                Program.Bot.SendChatMessage(client.GetDisplayname() + " joins the boss raid...");
                return;
            }
            // The first caller announces the boss, marks the fight as started so the main loop
            // runs Thread_Fight, and becomes the first attacker.
            Program.Bot.SendChatMessage(client.GetDisplayname() + " wants to fight against " + GetBossType().GetBossName() + " (Difficulty: " + BossDifficultyString() + ")...");
            IsFightingBoss = true;
            Attackers.Add(new PlayerAttacker(client.GetUsername(), InvalidBuff));
        }
    }
}
