/*
 * Tracks one viewer in the current raid: their name, the single buff they bought, and whether they
 * have already debuffed the boss.
 */
namespace AllaVia.Services.Chat.Commands.PointSystem.RaidSystem
{
    class PlayerAttacker
    {
        public string Name { get; private set; }
        public PlayerBuffs Buff { get; set; }
        public bool HasDebuffedBoss { get; set; }

        public PlayerAttacker(string name, PlayerBuffs buff)
        {
            Name = name;
            Buff = buff;
            HasDebuffedBoss = false;
        }
    }
}
