namespace BillionWorlds.Core
{
    public class Unit
    {
        public string Id { get; internal set; }
        public string OwningPlayer { get; internal set; }
        public UnitTypeId UnitTypeId { get; internal set; }
        /// <summary>
        /// Id of the hex the unit stands on.
        /// </summary>
        public string Location { get; internal set; }
        public int Health { get; internal set; }
        public bool IsEmbarked { get; internal set; }
        public bool HasMoved { get; internal set; }
        public bool HasAttacked { get; internal set; }
        /// <summary>
        /// Id of the city hex that supplies the unit.
        /// </summary>
        internal string SupplyCity { get; set; }

        public bool FinishedMove
        {
            get { return HasMoved || HasAttacked; }
        }

        public bool FinishedAttack
        {
            get { return HasAttacked; }
        }

        public bool IsDestroyed
        {
            get { return Health <= 0; }
        }
    }
}
