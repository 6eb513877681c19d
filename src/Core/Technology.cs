using System;
using System.Collections.Generic;

namespace BillionWorlds.Core
{
    public static class Technology
    {
        public static List<UnitTypeId> GetAllUnitsAvailable(PlayerBattleContext player, UnitPurchaseType purchaseType)
        {
            throw new NotImplementedException();
        }

        public static List<ImprovementTypeId> GetAllImprovementsAvailableForHex(PlayerBattleContext player, Battle battle, Hex hex, bool ignoreTechnology)
        {
            throw new NotImplementedException();
        }
    }
}
