/*
 * Holds one player's state in a battle (treasure, points, technologies, units and cities) and
 * derives the player's income from those cities.
 */
using System.Collections.Generic;
using System.Linq;

namespace BillionWorlds.Core
{
    public class PlayerBattleContext
    {
        public string OwningPlayerId { get; set; }
        public string OwningPlayerName { get; set; }
        public string TeamId { get; set; }
        public KingdomTypeId RulerOfKingdom { get; set; }
        public int Treasure { get; set; }
        public int VictoryPoints { get; set; }
        public List<TechnologyTypeId> Technologies { get; } = new List<TechnologyTypeId>();
        public List<Unit> Units { get; } = new List<Unit>();
        /// <summary>
        /// The player's cities by their hex id.
        /// </summary>
        public Dictionary<string, City> Cities { get; } = new Dictionary<string, City>();
        public bool HasDeployedUnits { get; set; }
        internal bool IsComputer { get; set; }

        public int TotalIncome(Battle battle)
        {
            // Each city yields the base income plus its level plus WorkshopIncome for each
            // Workshop upgrade; a level 3 city with one Workshop gives 2 + 3 + 3 = 8, and a player
            // with no cities gets 0.
            return Cities.Values.Sum(c => Rules.CityBaseIncome + c.Level + Rules.WorkshopIncome * c.Upgrades.Count(u => u == CityUpgradeTypeId.Workshop));
        }
    }
}
