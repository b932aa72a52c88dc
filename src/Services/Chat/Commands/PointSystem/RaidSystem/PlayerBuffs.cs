/*
 * One buff a raider can buy before a boss fight: its chat command, name, price, the defence and
 * attack it adds, and the reward modifier. Saved with the raid state in the binary file.
 */
using System;

namespace AllaVia.Services.Chat.Commands.PointSystem.RaidSystem
{
    [Serializable]
    public struct PlayerBuffs
    {
        public string cmd;
        public string name;
        public int price;
        public int def;
        public int attack;
        public float reward_modifier;
    }
}
