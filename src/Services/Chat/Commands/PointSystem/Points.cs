/*
 * Stores one viewer's point balance and time counter, marked serializable so it can be written
 * with binary serialization.
 */
using System;

namespace AllaVia.Services.Chat.Commands.PointSystem
{
    [Serializable]
    class Points
    {
        private string user;
        private int points;
        private ulong timespent;

        public Points(string user, int points, ulong timespent)
        {
            this.user = user;
            this.points = points;
            this.timespent = timespent;
        }
        public ulong GetTimeSpent()
        {
            return timespent;
        }
        public string GetUser()
        {
            return user;
        }
        public int GetPoints()
        {
            return points;
        }
        /// <summary>
        /// Adds or subtracts with no bounds, so callers check the balance before subtracting.
        /// </summary>
        public void UpdatePoints(int points, bool increase = true)
        {
            if (increase == true)
            {
                this.points += points;
            }
            else
            {
                this.points -= points;
            }
        }
        /// <summary>
        /// Clamps negative values to zero, unlike UpdatePoints.
        /// </summary>
        public void SetPoints(int points)
        {
            if (points < 0)
            {
                points = 0;
            }
            this.points = points;
        }
        /// <summary>
        /// Each call adds 60 to the counter.
        /// </summary>
        public void IncreaseTimeSpent()
        {
            timespent += 60;
        }
    }
}
