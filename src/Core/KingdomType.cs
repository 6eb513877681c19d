/*
 * Display name of a kingdom: "Random" for None, otherwise the enum name with " kingdom" added,
 * such as "Elf kingdom".
 */
namespace BillionWorlds.Core
{
    public class KingdomType
    {
        public string Name { get; private set; }

        public static KingdomType LookupType(KingdomTypeId id)
        {
            return new KingdomType { Name = id == KingdomTypeId.None ? "Random" : id + " kingdom" };
        }
    }
}
