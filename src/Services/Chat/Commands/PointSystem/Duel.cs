/*
 * Holds one duel between two users, namely the challenger, the target, the points at stake, its
 * state and its creation time; a new duel always starts as not accepted.
 */
using System;

namespace AllaVia.Services.Chat.Commands.PointSystem
{
    class Duel
    {
        public string user;
        public string target;
        public int points;
        public DuelState state;
        public DateTime time;
        public enum DuelState
        {
            State_NotAccepted = 0,
            State_Accepted,
            State_Duel,
        }
        public Duel(string user, string target, int points)
        {
            this.user = user;
            this.target = target;
            this.points = points;
            state = DuelState.State_NotAccepted;
            this.time = DateTime.Now;
        }
    }
}
