/*
 * Exercises the battle rules with xunit facts on battles built by BattleBuilder, either from
 * tinytestmap.map beside the test binaries or from a generated tiny map. Start gives every player
 * a starting city, Put drops a full-health unit onto a hex without buying it, and Record collects
 * the events raised after it is called, so a fact can check what one action produced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BillionWorlds.Core;
using Xunit;

public class BattleTests
{
    /// <summary>
    /// Each player gets one random starting city, and each must then hold exactly one, a capital;
    /// every fact builds its battle through here.
    /// </summary>
    private static Battle Start(Battle battle)
    {
        foreach (var player in battle.Players)
        {
            MapBuilder.RandomStartingCityForPlayer(player, battle);
        }
        Assert.All(battle.Players, p => Assert.True(p.Cities.Values.Single().IsCapital));
        return battle;
    }

    /// <summary>
    /// The fixed test map with the given count of computer opponents and 40 turns, giving the facts
    /// known coordinates such as (3,3) and (4,3).
    /// </summary>
    private static Battle TestMap(int opponents, BattleType type = BattleType.Score)
    {
        return Start(new BattleBuilder(Path.Combine(AppContext.BaseDirectory, "Maps")).SinglePlayerBattleMultiAI("tinytestmap.map", opponents, 40, type));
    }

    private static List<BattleEventArgs> Record(Battle battle)
    {
        var events = new List<BattleEventArgs>();
        battle.EventHandlers += (sender, args) => events.Add(args);
        return events;
    }

    /// <summary>
    /// Ids are t plus the unit count, e.g. t0 then t1 in a battle with no units yet; the x_y
    /// location is what the healing fact reads back as 3_3.
    /// </summary>
    private static Unit Put(Battle battle, int player, int x, int y)
    {
        var unit = new Unit { Id = "t" + battle.AllUnits.Count, OwningPlayer = battle.Players[player].OwningPlayerId, Location = x + "_" + y, Health = 10 };
        battle.AllUnits.Add(unit.Id, unit);
        battle.Players[player].Units.Add(unit);
        battle.Map.GetHex(x, y).CurrentUnit = unit.Id;
        return unit;
    }

    [Fact]
    public void BoughtUnitMovesNextTurnOnlyToListedHexes()
    {
        var battle = TestMap(0);
        var player = battle.Players[0];
        var capital = battle.Map.GetHex(player.Cities.Keys.Single());
        // A bought Warrior costs its price from the starting treasure and has no moves in the turn
        // it was bought.
        battle.BuildUnit(UnitTypeId.Warrior, player.OwningPlayerId, capital.Id, false, false);
        var unit = player.Units.Single();
        Assert.Equal(Rules.StartingTreasure - Rules.Units[UnitTypeId.Warrior].Cost, player.Treasure);
        Assert.Empty(battle.GetValidUnitMoves(unit));

        // After TurnComplete it may move only to non-Water hexes within two of the capital; of the
        // two moves below, only the Ocean one may succeed, and it embarks the unit.
        battle.TurnComplete();
        var moves = battle.GetValidUnitMoves(unit);
        Assert.All(moves, h => Assert.True(h.HexTypeId != HexTypeId.Water && battle.Map.Distance(capital, h) <= 2));
        var events = Record(battle);
        battle.DoMove(unit, battle.Map.GetHex(0, 0));
        var ocean = moves.First(h => h.HexTypeId == HexTypeId.Ocean);
        battle.DoMove(unit, ocean);
        var move = Assert.Single(events).Move;
        Assert.Equal(new[] { capital.X, capital.Y, ocean.X, ocean.Y }, new[] { move.x, move.y, move.tx, move.ty });
        Assert.True(move.UnitInformation.IsEmbarked);
        Assert.Equal(unit.Id, ocean.CurrentUnit);
        Assert.Empty(battle.GetValidUnitMoves(unit));
    }

    [Fact]
    public void AttackAppliesAttackInfoAndAKilledUnitStaysUntilEntered()
    {
        var battle = TestMap(1);
        var attacker = Put(battle, 0, 3, 3);
        var defender = Put(battle, 1, 4, 3);
        // Damage is predicted before the move and must match it: if the info gives 3 and 4,
        // attacker and defender end at 7 and 6.
        var info = battle.GetAttackInfo(attacker, defender);
        var events = Record(battle);
        battle.DoMove(attacker, battle.Map.GetHex(4, 3));
        var move = Assert.Single(events).Move;
        Assert.True(info.DamageToAttacker > 0);
        Assert.Equal(new[] { 10 - info.DamageToAttacker, 10 - info.DamageToDefender }, new[] { attacker.Health, defender.Health });
        Assert.Equal(new[] { attacker.Health, defender.Health }, new[] { move.UnitInformation.Health, move.DefendingUnitInformation.Health });

        var second = Put(battle, 0, 4, 4);
        // The weakened defender deals no damage back; once killed it leaves its player's units,
        // but its id stays on the hex, which another unit may still enter.
        Assert.Equal(0, battle.GetAttackInfo(second, defender).DamageToAttacker);
        battle.DoMove(second, battle.Map.GetHex(4, 3));
        Assert.DoesNotContain(defender, battle.Players[1].Units);
        Assert.Equal(defender.Id, battle.Map.GetHex(4, 3).CurrentUnit);
        Assert.Contains(battle.Map.GetHex(4, 3), battle.GetValidUnitMoves(Put(battle, 0, 3, 2)));
    }

    [Fact]
    public void CaptureTurnsAFreeSiteIntoThePlayersCity()
    {
        var battle = TestMap(0);
        var player = battle.Players[0];
        var site = battle.Map.GetHex(battle.Map.Cities.First(id => !player.Cities.ContainsKey(id)));
        var unit = Put(battle, 0, site.X, site.Y);
        // A unit that has already moved cannot capture, so the site stays free.
        unit.HasMoved = true;
        battle.Capture(player.OwningPlayerId, site.Id);
        Assert.False(player.Cities.ContainsKey(site.Id));

        unit.HasMoved = false;
        var events = Record(battle);
        // Now the site becomes the player's city, victory points go from 0 to Rules.CapturePoints,
        // one event names the site and the unit's move ends.
        battle.Capture(player.OwningPlayerId, site.Id);
        Assert.Equal(player.OwningPlayerId, battle.AllEstablishedCities[site.Id].OwnedByPlayer);
        Assert.Equal(Rules.CapturePoints, player.VictoryPoints);
        Assert.Equal(site.Id, Assert.Single(events).Move.Hexid);
        Assert.True(unit.FinishedMove);
    }

    [Fact]
    public void PurchaseWithoutTreasureOrActOutOfTurnChangesNothing()
    {
        var battle = TestMap(1);
        var player = battle.Players[0];
        var enemy = battle.Players[1];
        // Treasure of 5 must be below a Warrior's price; the enemy's purchase and move fail as it
        // is not the enemy's turn.
        player.Treasure = 5;
        var enemyUnit = Put(battle, 1, 3, 3);
        var events = Record(battle);
        battle.BuildUnit(UnitTypeId.Warrior, player.OwningPlayerId, player.Cities.Keys.Single(), false, false);
        battle.BuildUnit(UnitTypeId.Warrior, enemy.OwningPlayerId, enemy.Cities.Keys.Single(), false, false);
        battle.DoMove(enemyUnit, battle.Map.GetHex(4, 3));
        Assert.Empty(events);
        Assert.Equal(new[] { 5, Rules.StartingTreasure, 0 }, new[] { player.Treasure, enemy.Treasure, player.Units.Count });
    }

    [Fact]
    public void RestedUnitHealsAtItsPlayersNextTurn()
    {
        var battle = TestMap(0);
        var rested = Put(battle, 0, 3, 3);
        var moved = Put(battle, 0, 4, 3);
        rested.Health = moved.Health = 5;
        moved.HasMoved = true;
        var events = Record(battle);
        // Only the unit that did not move heals, by Rules.HealPerTurn, and the heal is a MoveMade
        // event on its hex.
        battle.TurnComplete();
        Assert.Equal(new[] { 5 + Rules.HealPerTurn, 5 }, new[] { rested.Health, moved.Health });
        Assert.Equal("3_3", events.Single(e => e.Type == BattleEventType.MoveMade).Move.Hexid);
    }

    [Fact]
    public void ComputerPlayersPlayAGeneratedBattleToItsEnd()
    {
        var battle = Start(new BattleBuilder("Maps").SinglePlayerBattleMultiAI(MapSize.Tiny, 3, MapType.Pangaea, CityType.Many, MapClimate.Temperate, MapResources.Normal, 80, BattleType.Score));
        var events = Record(battle);
        while (battle.BattleWinner == null)
        {
            battle.TurnComplete();
        }
        // Moves not by player1, the id of Players[0], are the computers'; they must include a
        // capture and a purchase.
        var moves = events.Where(e => e.Type == BattleEventType.MoveMade && e.Move.PlayerId != "player1").Select(e => e.Move.MoveType).ToList();
        Assert.Contains(MoveType.Capture, moves);
        Assert.Contains(MoveType.Build, moves);
        // A Score battle goes to the player with most victory points and ends on turn 80, the turn
        // count it was built with.
        var winner = Assert.Single(events, e => e.Type == BattleEventType.BattleComplete).Move.PlayerId;
        Assert.Equal(battle.Players.Max(p => p.VictoryPoints), battle.GetPlayerContext(winner).VictoryPoints);
        Assert.Equal(new[] { battle.BattleWinner, "80" }, new[] { winner, battle.CurrentTurnNumber.ToString() });
    }

    [Fact]
    public void DomiNationsEndsWhenOneTeamAloneHoldsCities()
    {
        var battle = TestMap(1, BattleType.DomiNations);
        var capital = battle.Map.GetHex(battle.Players[1].Cities.Keys.Single());
        Put(battle, 0, capital.X, capital.Y);
        var events = Record(battle);
        battle.Capture("player1", capital.Id);
        // With no city left to the opponent, ending the first turn makes player1 the winner; the
        // taken capital is no longer a capital.
        battle.TurnComplete();
        Assert.False(battle.Players[0].Cities[capital.Id].IsCapital || battle.Players[1].Cities.Any());
        Assert.Equal(new[] { "player1", "1" }, new[] { battle.BattleWinner, battle.CurrentTurnNumber.ToString() });
        Assert.Equal("player1", Assert.Single(events, e => e.Type == BattleEventType.BattleComplete).Move.PlayerId);
    }
}
