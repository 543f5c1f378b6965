/*
 * Value struct carrying incoming, dodged, blocked and outgoing damage with critical and health
 * parts, heals, block and strength gains, and a kill flag. Because it is a struct, assignment
 * copies it, so changes made to a copy do not reach the original.
 */
namespace Gameplay.Combatants
{
    public struct AttackData
    {
        public double TotalIncomingDamage;
        public double TotalDodgedDamage;
        public double IncomingCriticalHealthDamage;
        public double IncomingHealthDamage;
        public double TotalOutgoingDamage;
        public double OutgoingCriticalHealthDamage;
        public double OutgoingHealthDamage;
        public double OutgoingHeal;
        public double BlockedDamage;
        public double IncomingHeal;
        public double BlockIncrease;
        public double StrengthIncrease;
        public bool HasKilledEnemy;
    }
}
