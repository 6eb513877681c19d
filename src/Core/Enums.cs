namespace BillionWorlds.Core
{
    public enum MapSize { Tiny, Small, Medium, Large }

    public enum MapType { Island, Continents, IslandsAndPeninsulas, Pangaea }

    public enum MapClimate { Temperate, Fertile, Arid }

    public enum CityType { Balanced, Normal, Many }

    public enum MapResources { Balanced, Normal, Rich }

    public enum BattleType { DomiNations, Score }

    public enum KingdomTypeId { None, Human, Elf, Orc, Dwarf }

    public enum UnitTypeId { Warrior, Archer, Horseman, Catapult }

    public enum UnitBaseType { Land, Sea }

    /// <summary>
    /// Water types first: every value after Water is land.
    /// </summary>
    public enum HexTypeId { DeepOcean, Ocean, Water, Grass, Plains, Forest, Hills, Mountain, Desert }

    /// <summary>
    /// Oil and Gold are resources that the map generator places; the others are built.
    /// </summary>
    public enum ImprovementTypeId { None, TownCenter, Oil, Gold, Farm, LumberMill, Mine, OilWell }

    public enum TechnologyTypeId { Mining, Horsemanship, Engineering }

    public enum CityUpgradeTypeId { Workshop, Wall, Borders, Granary }

    public enum UnitPurchaseType { Town, City }

    public enum MoveType { Move, Attack, Capture, Build, Improvement, UpgradeCity, PurchaseTechnology, Heal }

    public enum BattleEventType { BattleComplete, MoveMade, TurnCompleted, UnitsDeployed }
}
