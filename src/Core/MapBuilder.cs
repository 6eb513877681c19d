using System;
using System.Collections.Generic;
using System.Linq;

namespace BillionWorlds.Core
{
    public static partial class MapBuilder
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// Places the player's capital on the free city site farthest from every established city.
        /// Raises UnitsDeployed, not MoveMade: the map is drawn after it.
        /// </summary>
        public static void RandomStartingCityForPlayer(PlayerBattleContext player, Battle battle)
        {
            var sites = battle.Map.Cities.Where(id => !battle.AllEstablishedCities.ContainsKey(id)).Select(battle.Map.GetHex).ToList();
            if (sites.Count == 0)
            {
                return;
            }

            var site = sites.OrderByDescending(hex => battle.AllEstablishedCities.Keys
                .Select(id => battle.Map.Distance(hex, battle.Map.GetHex(id)))
                .DefaultIfEmpty(int.MaxValue).Min())
                .ThenBy(hex => _random.Next()).First();

            battle.EstablishCity(player, site, true);
            player.HasDeployedUnits = true;
            battle.Raise(BattleEventType.UnitsDeployed, new Move { PlayerId = player.OwningPlayerId, Hexid = site.Id });
        }

        /// <summary>
        /// A kingdom that none of the players rules.
        /// </summary>
        public static KingdomTypeId GetRandomKingdom(IEnumerable<PlayerBattleContext> players)
        {
            var free = Enum.GetValues(typeof(KingdomTypeId)).Cast<KingdomTypeId>()
                .Where(k => k != KingdomTypeId.None && players.All(p => p.RulerOfKingdom != k)).ToList();
            return free.Count == 0 ? KingdomTypeId.None : free[_random.Next(free.Count)];
        }
    }
}
