using System;
using System.Collections.Generic;

namespace BillionWorlds.Core
{
    public class UnitInformation
    {
        public string Id { get; set; }
        public int Health { get; set; }
        /// <summary>
        /// Id of the hex the unit stands on.
        /// </summary>
        public string Location { get; set; }
        public UnitTypeId UnitTypeId { get; set; }
        public float DefensiveMultiplier { get; set; }
        public bool IsEmbarked { get; set; }
    }

    public class Move
    {
        public MoveType MoveType { get; set; }
        public string PlayerId { get; set; }
        public int x { get; set; }
        public int y { get; set; }
        public int tx { get; set; }
        public int ty { get; set; }
        public string Hexid { get; set; }
        public UnitInformation UnitInformation { get; set; }
        public UnitInformation DefendingUnitInformation { get; set; }
        /// <summary>
        /// Null unless more units than the two were hit.
        /// </summary>
        public List<UnitInformation> AffectedUnits { get; set; }
    }

    public class BattleEventArgs : EventArgs
    {
        public BattleEventType Type { get; set; }
        public Move Move { get; set; }
    }

    /// <summary>
    /// What an attack would do, as the attack panel shows it.
    /// </summary>
    public class AttackInfo
    {
        public int DamageToDefender { get; set; }
        public int DamageToAttacker { get; set; }
    }
}
