namespace BillionWorlds.Core
{
    public class KingdomType
    {
        public KingdomTypeId Id { get; private set; }
        public string Name { get; private set; }

        public static KingdomType LookupType(KingdomTypeId id)
        {
            return new KingdomType { Id = id, Name = id == KingdomTypeId.None ? "Random" : id + " kingdom" };
        }
    }
}
