/*
 * Works out what a player may buy or build: units, filtered by owned technology and purchase type,
 * and improvements for one hex of the player's city.
 */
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
            var city = City.GetPlayerCityByHex(player, hex, battle);
            var built = hex.BuiltImprovement;
            // No improvement is offered outside the player's cities, on a city's main hex, or on a
            // hex already improved beyond a bare Oil or Gold resource.
            if (city == null || city.MainHex == hex.Id || (built != ImprovementTypeId.None && built != ImprovementTypeId.Oil && built != ImprovementTypeId.Gold))
            {
                return new List<ImprovementTypeId>();
            }
            // A Gold hill without Mining gets no Mine unless ignoreTechnology is set.
            return Rules.Improvements
                .Where(i => (i.Value.Terrains.Contains(hex.HexTypeId) || (built != ImprovementTypeId.None && i.Value.Resource == built))
                    && (ignoreTechnology || Owns(player, i.Value.Technology)))
                .Select(i => i.Key).ToList();
        }

        private static bool Owns(PlayerBattleContext player, TechnologyTypeId? technology)
        {
            // A null technology counts as owned.
            return technology == null || player.Technologies.Contains(technology.Value);
        }
    }
}
