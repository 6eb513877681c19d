using System;
using System.Collections.Generic;
using System.Linq;

namespace BillionWorlds.Core
{
    public class City
    {
        public string Name { get; internal set; }
        /// <summary>
        /// Id of the city's hex.
        /// </summary>
        public string MainHex { get; internal set; }
        public string OwnedByPlayer { get; internal set; }
        public bool IsCapital { get; internal set; }
        public int Level { get; internal set; } = 1;
        /// <summary>
        /// Cumulative: it is not reset at a level up.
        /// </summary>
        public int Population { get; internal set; }
        internal int PendingUpgrades { get; set; }
        internal List<CityUpgradeTypeId> Upgrades { get; } = new List<CityUpgradeTypeId>();

        internal int LandRadius
        {
            get { return Rules.CityLandRadius + Upgrades.Count(u => u == CityUpgradeTypeId.Borders); }
        }

        public bool IsUpgradesAvailable
        {
            get { return PendingUpgrades > 0; }
        }

        public int GetLevelUpPopulation()
        {
            return GetLevelUpPopulation(Level);
        }

        /// <summary>
        /// The population that ends the level: 10 for level 1, 30 for level 2, 60 for level 3.
        /// </summary>
        public int GetLevelUpPopulation(int level)
        {
            return 5 * level * (level + 1);
        }

        public int CurrentUnitSupplyCapacity()
        {
            return Level + 1;
        }

        public List<Unit> UnitsSuppliedByCity(Battle battle)
        {
            return battle.GetPlayerContext(OwnedByPlayer).Units.Where(u => u.SupplyCity == MainHex).ToList();
        }

        public List<CityUpgradeTypeId> GetCurrentlyAvailableUpgrades(PlayerBattleContext player)
        {
            if (!IsUpgradesAvailable || player.OwningPlayerId != OwnedByPlayer)
            {
                return new List<CityUpgradeTypeId>();
            }
            return Enum.GetValues(typeof(CityUpgradeTypeId)).Cast<CityUpgradeTypeId>().ToList();
        }

        /// <summary>
        /// The player's city whose land the hex is, or null.
        /// </summary>
        public static City GetPlayerCityByHex(PlayerBattleContext player, Hex hex, Battle battle)
        {
            City city;
            if (hex.OwnedByCity != null && player.Cities.TryGetValue(hex.OwnedByCity, out city))
            {
                return city;
            }
            return null;
        }

        /// <summary>
        /// Adds population and returns how many levels were gained; each leaves an upgrade choice pending.
        /// </summary>
        internal int AddPopulation(int amount)
        {
            Population += amount;
            int levels = 0;
            while (Population >= GetLevelUpPopulation())
            {
                Level++;
                PendingUpgrades++;
                levels++;
            }
            return levels;
        }
    }
}
