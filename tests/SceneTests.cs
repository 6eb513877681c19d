using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The jobs of the three scenes, typed into the example's host. The computer players and the maps are random.
/// </summary>
public class SceneTests
{
    private readonly Host _host = new Host();

    private string Run(params string[] lines)
    {
        return string.Join("\n", lines.Select(_host.Run));
    }

    private string Show()
    {
        return _host.Run("show");
    }

    /// <summary>
    /// Frames until the replay is over and the end-turn button is back on.
    /// </summary>
    private string Wait()
    {
        for (int i = 0; i < 50 && Show().Contains("ButtonEndTurn (off)"); i++)
        {
            Run("frames 10");
        }
        return Show();
    }

    private static HexInfo[] Hexes(Func<HexInfo, bool> which)
    {
        return Object.FindObjectsOfType<HexInfo>().Where(which).ToArray();
    }

    private static HexInfo[] Units()
    {
        return Hexes(h => h.HexUnit != null && h.HexUnit.name.Contains(" player1"));
    }

    private static bool Marked(HexInfo hex, string mark)
    {
        return Object.FindObjectsOfType<Transform>().Any(t => t.parent == hex.transform && t.name == mark && t.gameObject.activeSelf);
    }

    private static string At(HexInfo hex)
    {
        return hex.CoreHex.X + " " + hex.CoreHex.Y;
    }

    private static string Health(HexInfo hex)
    {
        return hex.HexUnit == null ? "removed" : hex.HexUnit.GetComponent<UnitInfo>().Health.text;
    }

    private static float Distance(HexInfo a, HexInfo b)
    {
        return ((Vector2)(a.transform.position - b.transform.position)).magnitude;
    }

    /// <summary>
    /// The hex under the camera: the capital, when the game starts.
    /// </summary>
    private static HexInfo Capital()
    {
        var camera = Object.FindObjectsOfType<Camera>()[0].transform.position;
        return Hexes(h => h.transform.position.x == camera.x && h.transform.position.y == camera.y).Single();
    }

    private void BuyWarriorAndEndTurn(HexInfo capital)
    {
        Run("click " + At(capital), "press BuyUnit Warrior", "frames 10", "press EndTurn");
        Wait();
    }

    [Fact]
    public void DefaultGameShowsMapCapitalTopBarAndFog()
    {
        Run("scene 1");
        Assert.Contains("RoundNumber: 0/7\nIncome: (+3)\nTreasure: 25\nPoints: 0", Show());
        Assert.Contains("#", Show());
        Assert.NotNull(Capital().CityName);
    }

    [Fact]
    public void CapitalSellsItsUnitsWhileTreasureLasts()
    {
        Run("press DebugGame");
        Run("click " + At(Capital()));
        Assert.Contains("panels: PanelBuyUnit", Show());
        Assert.Equal("Warrior, Archer", Run("press LocalPlayerAvailableUnits"));
        Run("press BuyUnit Warrior", "frames 10");
        Assert.Contains("Treasure: 15", Show());
        Assert.Equal("Warrior player1", Capital().HexUnit.name);
        Run("scene 1", "press BuyTechnology Horsemanship", "frames 10");
        Run("click " + At(Capital()), "press BuyUnit Warrior", "frames 10");
        Assert.Contains("Treasure: 0", Show());
        Assert.Null(Capital().HexUnit);
    }

    [Fact]
    public void UnitsMoveEmbarkAndAttack()
    {
        Run("press DebugGame");
        BuyWarriorAndEndTurn(Capital());
        Run("click " + At(Capital()));
        var ocean = Hexes(h => h.name == "Ocean" && Marked(h, "Move")).First();
        Run("click " + At(ocean));
        Wait();
        Assert.Equal("Warrior player1 embarked", ocean.HexUnit.name);
        HexInfo attacker = null, target = null;
        for (int turn = 0; turn < 60 && target == null; turn++)
        {
            Run(turn % 8 == 7 ? "scene 0" : "", turn % 8 == 7 ? "press DebugGame" : "");
            BuyWarriorAndEndTurn(Capital());
            foreach (var unit in Units().TakeWhile(u => target == null))
            {
                Run("click " + At(attacker = unit));
                target = Hexes(h => Marked(h, "Attack")).FirstOrDefault();
            }
        }
        var health = Health(attacker) + Health(target);
        Run("click " + At(target));
        Assert.Matches("DamageText: Damage to defender: [0-9]+ / Damage to attacker: [0-9]+", Show());
        Run("press AttackButton", "frames 10");
        Assert.NotEqual(health, Health(attacker) + Health(target));
    }

    [Fact]
    public void UnitCapturesAFreeCitySite()
    {
        var map = File.ReadAllLines("Maps/tinytestmap.map");
        HexInfo unit = null;
        for (int turn = 0; turn < 80 && !Show().Contains("PanelCaptureCity"); turn++)
        {
            unit = Units().FirstOrDefault();
            var site = unit == null ? null : Hexes(h => map[h.CoreHex.Y][h.CoreHex.X] == 'C' && h.CityName == null && h.name != "Fog").OrderBy(h => Distance(h, unit)).FirstOrDefault();
            if (site == null)
            {
                Run("scene 0", "press DebugGame");
                BuyWarriorAndEndTurn(Capital());
                continue;
            }
            Run("click " + At(unit));
            var step = Hexes(h => Marked(h, "Move")).OrderBy(h => Distance(h, site)).FirstOrDefault();
            if (!Show().Contains("PanelCaptureCity"))
            {
                Run(step == null ? "" : "click " + At(step), "frames 10", "press EndTurn");
                Wait();
            }
        }
        Run("press CaptureCity", "frames 10");
        Assert.NotNull(unit.CityName);
        Assert.True(Marked(unit, "Border"));
    }

    [Fact]
    public void ImprovementsGrowTheCityToAnUpgrade()
    {
        HexInfo[] land = { };
        while (land.Length < 5)
        {
            Run("scene 1");
            land = Hexes(h => Marked(h, "Border") && h.CityName == null && new[] { "Grass", "Plains", "Forest" }.Contains(h.name));
        }
        foreach (var hex in land.Take(5))
        {
            Run("click " + At(hex));
            Assert.Contains("PanelImprovement", Show());
            Run("press BuildImprovementOnHex " + (hex.name == "Forest" ? "LumberMill" : "Farm"), "frames 10");
        }
        Assert.Contains("+", land[0].name);
        Assert.Equal("2", Capital().CitySize.text);
        Assert.Contains("panels: PanelUpgradeCity", Show());
        var income = Regex.Match(Show(), "Income: .*").Value;
        Run("press UpgradeCurrentCity Workshop", "frames 10");
        Assert.Contains("panels: PanelDefault", Show());
        Assert.DoesNotContain(income, Show());
    }

    [Fact]
    public void TechnologyCostsTreasureAndOffersUnits()
    {
        Run("press DebugGame", "press BuyTechnology Horsemanship", "frames 10");
        Assert.Contains("Treasure: 0", Show());
        Run("click " + At(Capital()));
        Assert.Equal("Warrior, Archer, Horseman", Run("press LocalPlayerAvailableUnits"));
    }

    [Fact]
    public void EndTurnReplaysTheOpponentsUntilTheEndPanel()
    {
        Run("press DebugGame", "press EndTurn");
        Assert.Contains("ButtonEndTurn (off)", Show());
        Assert.Contains("RoundNumber: 1/7", Wait());
        Run("press GameStatus");
        Assert.Contains("StandingsText: Player (", Show());
        for (int turn = 0; turn < 10 && !Show().Contains("Winner: "); turn++)
        {
            Run("press EndTurn");
            Wait();
        }
        Assert.Contains("Winner: ", Show());
    }

    [Fact]
    public void CameraPansZoomsAndScenesChange()
    {
        Run("scene 1");
        var x = Object.FindObjectsOfType<Camera>()[0].transform.position.x;
        Run("drag 60 0");
        Assert.Equal(x - 1, Object.FindObjectsOfType<Camera>()[0].transform.position.x, 3);
        Assert.Contains("size 2.5", Run("scroll 1", "scroll 1", "show"));
        Assert.Contains("size 9", Run("pinch -1000", "show"));
        Assert.NotEqual(Show().Contains("(debug mode)"), Run("key F12", "show").Contains("(debug mode)"));
        Assert.Contains("scene: MainMenu", Run("press MainMenu", "show"));
        Assert.Contains("scene: MainMenu", Run("scene 1", "press LoadMainmenu", "show"));
        Run("scene 1", "press QuitGame");
        Assert.True(_host.Stopped);
    }

    [Fact]
    public void GeneratorShowsLandDistancesFromTheClickedHex()
    {
        Run("scene 2");
        var land = Hexes(h => h.name == "Grass").First();
        Run("click " + At(land));
        Assert.Equal("0", land.GetComponentInChildren<UnityEngine.UI.Text>().text);
        Assert.Contains(Hexes(h => true), h => h.GetComponentInChildren<UnityEngine.UI.Text>().text == "1");
    }
}
