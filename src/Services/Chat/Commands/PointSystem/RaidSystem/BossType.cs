/*
 * Serializable record of one raid boss: its name, fail and win chat texts, difficulty and reward,
 * saved as part of the raid state in the binary file. The getters and setters read and change each
 * field directly, with no checks.
 */
using System;

namespace AllaVia.Services.Chat.Commands.PointSystem.RaidSystem
{
    [Serializable]
    class BossType
    {
        /* Boss to Fight */
        private string bossname;
        private string bossfailText;
        private string bosswinText;
        /// <summary>
        /// Difficulty divides the attacker count when the fight computes its win chance.
        /// </summary>
        private int difficulty;
        /// <summary>
        /// Points is the total reward, split evenly among the surviving attackers.
        /// </summary>
        private int points;

        public BossType(string bossname, string bossfailText, string bosswinText, int difficulty, int points)
        {
            this.bossname = bossname;
            this.bossfailText = bossfailText;
            this.bosswinText = bosswinText;
            this.difficulty = difficulty;
            this.points = points;
        }
        public string GetBossName()
        {
            return bossname;
        }
        public string GetWinText()
        {
            return bosswinText;
        }
        public string GetFailText()
        {
            return bossfailText;
        }
        public int GetDifficulty()
        {
            return difficulty;
        }
        public int GetPoints()
        {
            return points;
        }

        /* Setters */
        public void SetBossName(string value)
        {
            bossname = value;
        }
        public void SetWinText(string value)
        {
            bosswinText = value;
        }
        public void SetFailText(string value)
        {
            bossfailText = value;
        }
        public void SetDifficulty(int value)
        {
            difficulty = value;
        }
        public void SetPoints(int value)
        {
            points = value;
        }
    }
}
