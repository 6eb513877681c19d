using System;
using System.Collections.Generic;
using System.Linq;

namespace BillionWorlds.Core
{
    public static class Technology
    {
        public static List<UnitTypeId> GetAllUnitsAvailable(PlayerBattleContext player, UnitPurchaseType purchaseType)
        {
            return Rules.Units
                .Where(u => Owns(player, u.Value.Technology) && (purchaseType == UnitPurchaseType.City || u.Value.PurchaseType == UnitPurchaseType.Town))
                .Select(u => u.Key).ToList();
        }

        public static List<ImprovementTypeId> GetAllImprovementsAvailableForHex(PlayerBattleContext player, Battle battle, Hex hex, bool ignoreTechnology)
        {
            throw new NotImplementedException();
        }

        private static bool Owns(PlayerBattleContext player, TechnologyTypeId? technology)
        {
            return technology == null || player.Technologies.Contains(technology.Value);
        }
    }
}
