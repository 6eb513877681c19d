/*
 * Keeps the game's tuning tables in one place: unit stats, improvement placement and costs,
 * technology prices, map dimensions, noise shapes and city names, which lookups elsewhere in the
 * core read.
 */
using System.Collections.Generic;

namespace BillionWorlds.Core
{
    internal class UnitType
    {
        public int Cost, Attack, Defence, Movement, Range, Health;
        /// <summary>
        /// Null means the unit needs no technology.
        /// </summary>
        public TechnologyTypeId? Technology;
        /// <summary>
        /// A Town unit can be bought under either purchase type; a City unit can be bought only
        /// when the purchase type is City.
        /// </summary>
        public UnitPurchaseType PurchaseType;
    }

    internal class ImprovementType
    {
        /// <summary>
        /// The terrains the improvement can be built on; Resource also allows it on any hex that
        /// carries that resource, whatever its terrain.
        /// </summary>
        public HexTypeId[] Terrains;
        public ImprovementTypeId Resource;
        public TechnologyTypeId? Technology;
        public int Cost, Population;
    }

    /// <summary>
    /// Every number of the rules, in one place.
    /// </summary>
    internal static class Rules
    {
        public const int StartingTreasure = 25;
        public const int DiscoveryRadius = 2;
        public const int CityLandRadius = 1;
        public const int HealPerTurn = 3;
        public const int CityBaseIncome = 2;
        public const int WorkshopIncome = 3;
        public const float WallDefensiveMultiplier = 1.5f;
        public const int GranaryPopulation = 5;
        public const int CapturePoints = 10;
        public const int LevelUpPoints = 5;
        public const int ImprovementPoints = 1;
        public const int TechnologyPoints = 3;

        /// <summary>
        /// Width and height by MapSize; noise frequency, octave count and persistence by MapType.
        /// </summary>
        public static readonly int[,] MapSizes = { { 20, 14 }, { 30, 20 }, { 40, 28 }, { 60, 40 } };
        /// <summary>
        /// Rows are indexed by MapType, and each row holds the frequency, the octave count (stored
        /// as a double) and the persistence; the row 0.1, 8, 0.6 has the highest frequency and the
        /// most octaves of the four.
        /// </summary>
        public static readonly double[,] MapShapes = { { 0.03, 6, 0.5 }, { 0.06, 6, 0.5 }, { 0.1, 8, 0.6 }, { 0.015, 4, 0.4 } };
        /// <summary>
        /// Each noise octave samples at twice the frequency of the one before it.
        /// </summary>
        public const double MapLacunarity = 2.0;

        /// <summary>
        /// Horseman and Catapult each need a technology and are City purchases; Warrior and Archer
        /// need none and can be bought under either purchase type.
        /// </summary>
        public static readonly Dictionary<UnitTypeId, UnitType> Units = new Dictionary<UnitTypeId, UnitType>
        {
            { UnitTypeId.Warrior, new UnitType { Cost = 10, Attack = 4, Defence = 3, Movement = 2, Range = 1, Health = 10, PurchaseType = UnitPurchaseType.Town } },
            { UnitTypeId.Archer, new UnitType { Cost = 12, Attack = 3, Defence = 2, Movement = 2, Range = 2, Health = 8, PurchaseType = UnitPurchaseType.Town } },
            { UnitTypeId.Horseman, new UnitType { Cost = 15, Attack = 5, Defence = 3, Movement = 4, Range = 1, Health = 12, Technology = TechnologyTypeId.Horsemanship, PurchaseType = UnitPurchaseType.City } },
            { UnitTypeId.Catapult, new UnitType { Cost = 20, Attack = 7, Defence = 1, Movement = 1, Range = 3, Health = 8, Technology = TechnologyTypeId.Engineering, PurchaseType = UnitPurchaseType.City } },
        };

        public static readonly Dictionary<ImprovementTypeId, ImprovementType> Improvements = new Dictionary<ImprovementTypeId, ImprovementType>
        {
            { ImprovementTypeId.TownCenter, new ImprovementType { Terrains = new[] { HexTypeId.Grass, HexTypeId.Plains, HexTypeId.Desert }, Cost = 15, Population = 2 } },
            { ImprovementTypeId.Farm, new ImprovementType { Terrains = new[] { HexTypeId.Grass, HexTypeId.Plains }, Cost = 5, Population = 4 } },
            { ImprovementTypeId.LumberMill, new ImprovementType { Terrains = new[] { HexTypeId.Forest }, Cost = 5, Population = 4 } },
            { ImprovementTypeId.Mine, new ImprovementType { Terrains = new[] { HexTypeId.Hills, HexTypeId.Mountain }, Resource = ImprovementTypeId.Gold, Technology = TechnologyTypeId.Mining, Cost = 8, Population = 5 } },
            { ImprovementTypeId.OilWell, new ImprovementType { Terrains = new HexTypeId[0], Resource = ImprovementTypeId.Oil, Technology = TechnologyTypeId.Engineering, Cost = 10, Population = 6 } },
        };

        /// <summary>
        /// Gives the price of each of the three technologies that the units and improvements above
        /// require.
        /// </summary>
        public static readonly Dictionary<TechnologyTypeId, int> TechnologyCosts = new Dictionary<TechnologyTypeId, int>
        {
            { TechnologyTypeId.Mining, 20 },
            { TechnologyTypeId.Horsemanship, 25 },
            { TechnologyTypeId.Engineering, 30 },
        };

        public static readonly string[] CityNames =
        {
            "Aldmoor", "Brightwater", "Cinderfall", "Dunhollow", "Eastmarch", "Frostholm", "Greywatch", "Highcliff",
            "Ironford", "Jadeport", "Kingsreach", "Longmere", "Mistvale", "Northgate", "Oakshade", "Redstone",
        };
    }
}
