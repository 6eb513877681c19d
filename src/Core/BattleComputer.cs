/*
 * Plays one turn for a computer player through the same public actions a human uses. Each unit
 * first tries to capture the hex it stands on. It then attacks its first valid target, or else
 * steps toward the nearest city site its team does not hold. After that, every city builds the
 * cheapest unit a city can buy, the first technology not yet owned is bought, and every city with
 * a pending choice takes one upgrade. Whether each action succeeds is decided by the action
 * itself.
 */
using System.Linq;

namespace BillionWorlds.Core
{
    /// <summary>
    /// Computer players act through the same calls as a player.
    /// </summary>
    public partial class Battle
    {
        private void PlayComputerTurn(PlayerBattleContext player)
        {
            var id = player.OwningPlayerId;
            // Loops over a copy, so the actions inside can change player.Units without breaking
            // the loop.
            foreach (var unit in player.Units.ToList())
            {
                Capture(id, unit.Location);
                var hex = Map.GetHex(unit.Location);
                var target = GetValidAttackLocations(unit).FirstOrDefault();
                var goal = Map.Cities.Where(site => !TeamHolds(player, site)).Select(Map.GetHex).OrderBy(site => Map.Distance(hex, site)).FirstOrDefault();
                if (target != null)
                {
                    DoMove(unit, target);
                }
                else if (goal != null)
                {
                    // Among the unit's valid moves, the one with the smallest hex distance to the
                    // goal wins; on a tie, the first listed wins.
                    var step = GetValidUnitMoves(unit).OrderBy(h => Map.Distance(h, goal)).FirstOrDefault();
                    if (step != null)
                    {
                        DoMove(unit, step);
                    }
                }
            }
            // Requires at least one unit type that can be bought in a city, or First throws.
            var cheapest = Technology.GetAllUnitsAvailable(player, UnitPurchaseType.City).OrderBy(type => Rules.Units[type].Cost).First();
            foreach (var city in player.Cities.Values.ToList())
            {
                BuildUnit(cheapest, id, city.MainHex, false, false);
            }
            var technology = Rules.TechnologyCosts.Keys.Where(t => !player.Technologies.Contains(t)).ToList();
            if (technology.Count > 0)
            {
                BuyTechnology(technology[0], id);
            }
            // Each city is visited once, so it takes at most one upgrade per turn even with
            // several choices pending.
            foreach (var city in player.Cities.Values.Where(c => c.IsUpgradesAvailable).ToList())
            {
                // The offered list follows the enum's order, so its first entry is Workshop.
                UpgradeCity(city.MainHex, id, city.GetCurrentlyAvailableUpgrades(player)[0]);
            }
        }
    }
}
