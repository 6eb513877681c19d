/*
 * Tests map generation and land pathfinding. Two identical calls to the terrain generator must
 * give the same terrain, improvements and city sites, with land, water and city sites on land. A
 * small hand-built map with a column of water checks the step counts that BFS returns for land
 * units.
 */
using System.Collections.Generic;
using System.Linq;
using BillionWorlds.Core;
using Xunit;

public class MapTests
{
    private static Map DebuggerDefaults()
    {
        // Both calls in the first test pass these same arguments, so any difference between the
        // two maps would come from the generator itself.
        return MapBuilder.GenerateTerrain(30, 20, 0.01, 30, 2.0, 0.5, false, 0.01, 12, false, CityType.Normal, MapClimate.Fertile, MapResources.Normal);
    }

    [Fact]
    public void UnseededTerrainIsTheSameEveryTimeWithLandWaterAndCitySites()
    {
        var first = DebuggerDefaults();
        var second = DebuggerDefaults();

        // Anonymous types compare by their property values, so one assertion checks both terrain
        // and improvement for each hex.
        Assert.All(first.AllHexes, hex => Assert.Equal(
            new { hex.HexTypeId, hex.BuiltImprovement },
            new { second.GetHex(hex.Id).HexTypeId, second.GetHex(hex.Id).BuiltImprovement }));
        Assert.Equal(first.Cities, second.Cities);
        Assert.Contains(first.AllHexes, hex => hex.HexTypeId == HexTypeId.Water);
        // Any type above Water counts as land, so this check depends on the order of the HexTypeId
        // values.
        Assert.Contains(first.AllHexes, hex => hex.HexTypeId > HexTypeId.Water);
        Assert.True(first.Cities.Count >= 4);
        Assert.All(first.Cities, id => Assert.True(first.GetHex(id).HexTypeId > HexTypeId.Water));
    }

    [Fact]
    public void LandSearchCountsStepsAndDoesNotCrossWater()
    {
        var map = new Map(4, 2);
        foreach (var hex in map.AllHexes)
        {
            // The water in column 2 cuts column 3 off from the start hex.
            hex.HexTypeId = hex.X == 2 ? HexTypeId.Water : HexTypeId.Grass;
        }

        // Keying by hex id lets the result be compared with a plain dictionary literal.
        var distances = map.BFS(map.GetHex(0, 0), UnitBaseType.Land).ToDictionary(pair => pair.Key.Id, pair => pair.Value);

        // Only the four hexes west of the water are reached, with 1_1 two steps away; the missing
        // 3_x entries show that land search does not cross water.
        Assert.Equal(new Dictionary<string, int> { { "0_0", 0 }, { "1_0", 1 }, { "0_1", 1 }, { "1_1", 2 } }, distances);
    }
}
