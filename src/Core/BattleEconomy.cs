/*
 * Player spending and city growth: building an improvement, buying a technology and upgrading a
 * city. Each public action returns without effect when the player may not act, the choice is not
 * available or TryPay finds too little treasure. On success it changes the hex, player or city,
 * adds victory points and raises a Move. GrowCity adds population through City.AddPopulation and
 * pays level-up points for each level gained, so improvements and the Granary can level up a city.
 */
namespace BillionWorlds.Core
{
    /// <summary>
    /// Cities, improvements, technologies and income.
    /// </summary>
    public partial class Battle
    {
        public void BuildImprovement(ImprovementTypeId improvementTypeId, string hexId, string playerId)
        {
            var player = GetPlayerContext(playerId);
            var hex = Map.GetHex(hexId);
            if (!CanAct(playerId) || !Technology.GetAllImprovementsAvailableForHex(player, this, hex, false).Contains(improvementTypeId))
            {
                return;
            }
            var improvement = Rules.Improvements[improvementTypeId];
            if (!TryPay(player, improvement.Cost))
            {
                return;
            }
            hex.BuiltImprovement = improvementTypeId;
            player.VictoryPoints += Rules.ImprovementPoints;
            GrowCity(player, City.GetPlayerCityByHex(player, hex, this), improvement.Population);
            RaiseMove(new Move { MoveType = MoveType.Improvement, PlayerId = playerId, Hexid = hexId });
        }

        public void BuyTechnology(TechnologyTypeId technologyTypeId, string playerId)
        {
            var player = GetPlayerContext(playerId);
            // The ownership check runs before TryPay, so asking again for a known technology costs
            // nothing.
            if (!CanAct(playerId) || player.Technologies.Contains(technologyTypeId) || !TryPay(player, Rules.TechnologyCosts[technologyTypeId]))
            {
                return;
            }
            player.Technologies.Add(technologyTypeId);
            player.VictoryPoints += Rules.TechnologyPoints;
            RaiseMove(new Move { MoveType = MoveType.PurchaseTechnology, PlayerId = playerId });
        }

        public void UpgradeCity(string hexId, string playerId, CityUpgradeTypeId upgradeTypeId)
        {
            var player = GetPlayerContext(playerId);
            City city;
            if (!CanAct(playerId) || !player.Cities.TryGetValue(hexId, out city) || !city.GetCurrentlyAvailableUpgrades(player).Contains(upgradeTypeId))
            {
                return;
            }
            // Uses up one pending choice. A Borders upgrade adds one to LandRadius through the
            // Upgrades count, and ClaimLand then uses the larger radius.
            city.PendingUpgrades--;
            city.Upgrades.Add(upgradeTypeId);
            if (upgradeTypeId == CityUpgradeTypeId.Borders)
            {
                ClaimLand(city);
            }
            else if (upgradeTypeId == CityUpgradeTypeId.Granary)
            {
                GrowCity(player, city, Rules.GranaryPopulation);
            }
            // If a unit stands on the city hex, the move carries its information.
            var unit = GetUnit(Map.GetHex(hexId).CurrentUnit);
            RaiseMove(new Move { MoveType = MoveType.UpgradeCity, PlayerId = playerId, Hexid = hexId, UnitInformation = unit == null ? null : Info(unit) });
        }

        /// <summary>
        /// For example, treasure 50 pays a cost of 50 and drops to 0. A cost of 60 returns false
        /// and leaves the treasure unchanged.
        /// </summary>
        internal static bool TryPay(PlayerBattleContext player, int cost)
        {
            if (player.Treasure < cost)
            {
                return false;
            }
            player.Treasure -= cost;
            return true;
        }

        private static void GrowCity(PlayerBattleContext player, City city, int population)
        {
            // For example, a level 1 city with population 5 that gains 60 reaches 65. That passes
            // the thresholds 10, 30 and 60 and stops below 100, so it gains 3 levels and earns 3
            // times LevelUpPoints.
            player.VictoryPoints += Rules.LevelUpPoints * city.AddPopulation(population);
        }
    }
}
