/*
 * Holds the raid settings (bosses, buffs and level) and runtime state (current boss index and
 * debuff); serializable for binary storage.
 */
using System.Collections.Generic;
using AllaVia.Services.Chat.Commands.PointSystem.RaidSystem;

namespace AllaVia.Services.Chat.Commands.PointSystem
{
    [System.Serializable]
    class RaidBossBaseClass
    {
        public List<BossType> BossList;
        public List<PlayerBuffs> Buffs;
        public int RaidLevel;

        // runtime data
        public int CurrentBossIndex;
        public float BossDebuff;

        /// <summary>
        /// Creates both lists, so they start empty rather than null.
        /// </summary>
        public RaidBossBaseClass()
        {
            BossList = new List<BossType>();
            Buffs = new List<PlayerBuffs>();
        }
    }
}
