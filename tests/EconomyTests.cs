/*
 * Tests the core game economy on a fresh 7x7 all-grass battle, where p1 owns a capital at 3_3 and
 * p2 owns nothing. xUnit builds a new instance for each test, so every test starts from the same
 * state. The constructor records every move the battle reports into _moves. Tests can therefore
 * count the accepted actions and inspect their order. The tests cover building improvements until
 * the city levels up, technology unlocking units and improvements, refused actions leaving all
 * state unchanged, and income paid when a turn completes.
 */
using System.Collections.Generic;
using System.Linq;
using BillionWorlds.Core;
using Xunit;

public class EconomyTests
{
    private readonly Battle _battle = new Battle(new Map(7, 7), BattleType.Score, 30);
    private readonly PlayerBattleContext _player = new PlayerBattleContext { OwningPlayerId = "p1", TeamId = "t1", Treasure = 100 };
    private readonly PlayerBattleContext _other = new PlayerBattleContext { OwningPlayerId = "p2", TeamId = "t2" };
    private readonly City _city;
    private readonly List<Hex> _land;
    private readonly List<Move> _moves = new List<Move>();

    public EconomyTests()
    {
        // Every hex becomes grass, so which improvements are offered does not depend on the map's
        // starting terrain.
        foreach (var hex in _battle.Map.AllHexes)
        {
            hex.HexTypeId = HexTypeId.Grass;
        }
        _battle.Players.Add(_player);
        _battle.Players.Add(_other);
        _battle.CurrentPlayer = "p1";
        _city = _battle.EstablishCity(_player, _battle.Map.GetHex("3_3"), true);
        // The six neighbours of the capital are the hexes the tests build on or retype.
        _land = _battle.Map.Neighbours(_battle.Map.GetHex("3_3"));
        // The log only grows when the battle raises an event, so RefusalsChangeNothing can count
        // moves to prove that refused calls raised none.
        _battle.EventHandlers += (s, e) => _moves.Add(e.Move);
    }

    /// <summary>
    /// Passing true lists the improvements a hex allows whatever p1 has researched; the last test
    /// shows this difference on an oil hex.
    /// </summary>
    private List<ImprovementTypeId> Improvements(Hex hex, bool ignoreTechnology)
    {
        return Technology.GetAllImprovementsAvailableForHex(_player, _battle, hex, ignoreTechnology);
    }

    [Fact]
    public void ImprovementsLevelTheCityUpAndTheUpgradeWaitsForUpgradeCity()
    {
        // TakeWhile stops as soon as the city leaves level 1, so exactly as many farms are built
        // as one level-up needs, and _moves holds only those builds.
        foreach (var hex in _land.TakeWhile(h => _city.Level == 1))
        {
            _battle.BuildImprovement(ImprovementTypeId.Farm, hex.Id, "p1");
        }
        Assert.Equal(ImprovementTypeId.Farm, _land[0].BuiltImprovement);
        Assert.Equal(_land[0].Id, _moves[0].Hexid);
        Assert.Equal(2, _city.Level);
        Assert.True(_city.IsUpgradesAvailable);
        // Each build earns ImprovementPoints and the level-up adds LevelUpPoints once; for
        // example, three farms would give 3 * ImprovementPoints + LevelUpPoints.
        Assert.Equal(_moves.Count * Rules.ImprovementPoints + Rules.LevelUpPoints, _player.VictoryPoints);

        // Choosing Borders uses up the pending upgrade; 3_1 is two rows from the capital, outside
        // the first ring, and the city owns it only after this upgrade.
        _battle.UpgradeCity("3_3", "p1", CityUpgradeTypeId.Borders);
        Assert.False(_city.IsUpgradesAvailable);
        Assert.Equal("3_3", _battle.Map.GetHex("3_1").OwnedByCity);
        Assert.Equal(MoveType.UpgradeCity, _moves.Last().MoveType);
    }

    [Fact]
    public void TechnologyUnlocksUnitsAndImprovements()
    {
        // With no technology, hills offer no improvement; after Mining they offer only a Mine.
        _land[0].HexTypeId = HexTypeId.Hills;
        Assert.Empty(Improvements(_land[0], false));
        Assert.DoesNotContain(UnitTypeId.Horseman, Technology.GetAllUnitsAvailable(_player, UnitPurchaseType.City));

        _battle.BuyTechnology(TechnologyTypeId.Horsemanship, "p1");
        _battle.BuyTechnology(TechnologyTypeId.Mining, "p1");
        Assert.Contains(UnitTypeId.Horseman, Technology.GetAllUnitsAvailable(_player, UnitPurchaseType.City));
        // Horsemanship adds the Horseman only to city purchases, not to town purchases.
        Assert.DoesNotContain(UnitTypeId.Horseman, Technology.GetAllUnitsAvailable(_player, UnitPurchaseType.Town));
        Assert.Equal(new[] { ImprovementTypeId.Mine }, Improvements(_land[0], false));
        // Each technology bought adds TechnologyPoints, so two purchases give twice that amount.
        Assert.Equal(2 * Rules.TechnologyPoints, _player.VictoryPoints);

        _land[1].HexTypeId = HexTypeId.Water;
        // The oil resource is stored in BuiltImprovement, and the OilWell is offered only when
        // technology is ignored.
        _land[1].BuiltImprovement = ImprovementTypeId.Oil;
        Assert.Empty(Improvements(_land[1], false));
        Assert.Equal(new[] { ImprovementTypeId.OilWell }, Improvements(_land[1], true));
    }

    [Fact]
    public void RefusalsChangeNothing()
    {
        // One accepted build sets the baseline, and every call after it should be refused.
        _battle.BuildImprovement(ImprovementTypeId.Farm, _land[0].Id, "p1");
        int points = _player.VictoryPoints, population = _city.Population;
        // The calls that follow are a repeated build, a build on the city hex, a build on a
        // distant corner, a lumber mill on grass, a build by a player whose turn it is not, an
        // upgrade while none is pending, and, once treasure is 1, a farm and a technology.
        _battle.BuildImprovement(ImprovementTypeId.Farm, _land[0].Id, "p1");
        _battle.BuildImprovement(ImprovementTypeId.Farm, "3_3", "p1");
        _battle.BuildImprovement(ImprovementTypeId.Farm, "0_0", "p1");
        _battle.BuildImprovement(ImprovementTypeId.LumberMill, _land[1].Id, "p1");
        _battle.BuildImprovement(ImprovementTypeId.Farm, _land[1].Id, "p2");
        _battle.UpgradeCity("3_3", "p1", CityUpgradeTypeId.Wall);
        _player.Treasure = 1;
        _battle.BuildImprovement(ImprovementTypeId.Farm, _land[1].Id, "p1");
        _battle.BuyTechnology(TechnologyTypeId.Mining, "p1");

        // The four values are packed into one assertion; a move count of 1 shows that only the
        // first build raised an event.
        Assert.Equal(new[] { 1, points, population, 1 }, new[] { _player.Treasure, _player.VictoryPoints, _city.Population, _moves.Count });
        Assert.Empty(_city.Upgrades);
        Assert.Empty(_player.Technologies);
    }

    [Fact]
    public void IncomeIsPaidAtTheStartOfTheTurn()
    {
        // Once p2 owns a city it has income to collect; completing p1's turn should credit p2 with
        // exactly one payment of TotalIncome.
        _battle.EstablishCity(_other, _battle.Map.GetHex("0_0"), true);
        _battle.TurnComplete();
        Assert.Equal(_other.TotalIncome(_battle), _other.Treasure);
    }
}
