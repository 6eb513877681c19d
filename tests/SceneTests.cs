/*
 * Plays the Unity scenes through a text host: each command (click, press, type, select, frames,
 * scene, drag, key) returns a reply, and "show" dumps the visible UI state as text. Run sends
 * commands and always ends with show, so assertions can search one string. Helpers find HexInfo
 * objects in the live scene and check their named child markers (Move, Attack, Border). Because
 * opponents and maps are random, several tests loop within fixed limits, restarting scenes or
 * ending turns until the situation they need appears.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The jobs of the scenes, typed into the example's host. Computer players and maps are random.
/// </summary>
public class SceneTests
{
    private readonly Host _host = new Host();

    /// <summary>
    /// Each reply is followed by a newline, then the current state; with no arguments it returns
    /// only the state.
    /// </summary>
    private string Run(params string[] lines)
    {
        return string.Concat(lines.Select(l => _host.Run(l) + "\n")) + _host.Run("show");
    }

    // Frames until the replay is over and the end-turn button is back on.
    private string Wait()
    {
        // The loop polls up to 50 times, ten frames each, and returns the state either way, so a
        // stuck replay shows up in the caller's assertion.
        for (int i = 0; i < 50 && Run().Contains("ButtonEndTurn (off)"); i++)
        {
            Run("frames 10");
        }
        return Run();
    }

    private static HexInfo[] Hexes(Func<HexInfo, bool> which)
    {
        return Object.FindObjectsOfType<HexInfo>().Where(which).ToArray();
    }

    private static bool Marked(HexInfo hex, string mark)
    {
        // A marker counts only when it is an active direct child named exactly mark; hidden
        // markers are ignored.
        return Object.FindObjectsOfType<Transform>().Any(t => t.parent == hex.transform && t.name == mark && t.gameObject.activeSelf);
    }

    private static string At(HexInfo hex)
    {
        // This gives the "X Y" form that the click command takes.
        return hex.CoreHex.X + " " + hex.CoreHex.Y;
    }

    private static string Health(HexInfo hex)
    {
        // An empty string for an empty hex lets callers join two health texts without a null
        // check.
        return hex.HexUnit == null ? "" : hex.HexUnit.GetComponent<UnitInfo>().Health.text;
    }

    // The hex under the camera: the capital, when the game starts.
    private static HexInfo Capital()
    {
        var camera = Object.FindObjectsOfType<Camera>()[0].transform.position;
        // Single throws unless exactly one hex has the camera's x and y.
        return Hexes(h => h.transform.position.x == camera.x && h.transform.position.y == camera.y).Single();
    }

    private HexInfo NewUnitNextTurn()
    {
        Run("click " + At(Capital()), "press BuyUnit Warrior", "frames 10", "press EndTurn");
        Wait();
        // This returns null when no player1 unit exists after the turn, for example when the
        // purchase was refused.
        return Hexes(h => h.HexUnit != null && h.HexUnit.name.Contains(" player1")).FirstOrDefault();
    }

    [Fact]
    public void DefaultGameShowsMapCapitalTopBarAndFog()
    {
        Assert.Contains("RoundNumber: 1/8\nIncome: (+3)\nTreasure: 25\nPoints: 0", Run("scene 1"));
        Assert.Contains("#", Run());
        Assert.NotNull(Capital().CityName);
    }

    [Fact]
    public void CapitalSellsItsUnitsWhileTreasureLasts()
    {
        Run("press DebugGame");
        Assert.Contains("panels: PanelBuyUnit", Run("click " + At(Capital())));
        Assert.StartsWith("Warrior, Archer\n", Run("press LocalPlayerAvailableUnits"));
        // The purchase costs treasure and places the Warrior on the capital hex.
        Assert.Contains("Treasure: 15", Run("press BuyUnit Warrior", "frames 10"));
        Assert.Equal("Warrior player1", Capital().HexUnit.name);
        Run("scene 1", "press BuyTechnology Horsemanship", "frames 10");
        // After the technology takes all the treasure, the purchase is refused and no unit
        // appears.
        Assert.Contains("Treasure: 0", Run("click " + At(Capital()), "press BuyUnit Warrior", "frames 10"));
        Assert.Null(Capital().HexUnit);
    }

    [Fact]
    public void UnitsMoveEmbarkAndAttack()
    {
        Run("press DebugGame");
        Run("click " + At(NewUnitNextTurn()));
        // This picks the first ocean hex the unit can move to, so the move embarks it.
        var ocean = Hexes(h => h.name == "Ocean" && Marked(h, "Move")).First();
        Run("click " + At(ocean));
        Wait();
        Assert.Equal("Warrior player1 embarked", ocean.HexUnit.name);
        HexInfo unit = null, target = null;
        for (int turn = 1; turn < 60 && target == null; turn++)
        {
            // Every eighth pass restarts a debug game from the menu; otherwise empty commands are
            // sent.
            Run(turn % 8 == 0 ? "scene 0" : "", turn % 8 == 0 ? "press DebugGame" : "");
            // When no new unit appears, the capital is clicked instead; clicking a hex with a unit
            // shows its Attack markers.
            Run("click " + At(unit = NewUnitNextTurn() ?? Capital()));
            target = Hexes(h => Marked(h, "Attack")).FirstOrDefault();
        }
        // The joined health texts before the attack are compared with those after it.
        var health = Health(unit) + Health(target);
        Assert.Matches("DamageText: Damage to defender: [0-9]+ / Damage to attacker: [0-9]+", Run("click " + At(target)));
        Run("press AttackButton", "frames 10");
        Assert.NotEqual(health, Health(unit) + Health(target));
    }

    [Fact]
    public void UnitCapturesAFreeCitySite()
    {
        var map = File.ReadAllLines("Maps/tinytestmap.map");
        HexInfo unit = null;
        for (int turn = 0; turn < 80 && !Run().Contains("PanelCaptureCity"); turn++)
        {
            // Candidates are visible, uncaptured 'C' cells of the map file, indexed row Y then
            // column X, sorted by distance from the unit once one exists.
            var site = Hexes(h => map[h.CoreHex.Y][h.CoreHex.X] == 'C' && h.CityName == null && h.name != "Fog")
                .OrderBy(h => unit == null ? 0 : ((Vector2)(h.transform.position - unit.transform.position)).magnitude).FirstOrDefault();
            // The test restarts when there is no unit, the unit is gone, or no site is visible.
            if (unit == null || unit.HexUnit == null || site == null)
            {
                Run("scene 0", "press DebugGame");
                unit = NewUnitNextTurn();
                continue;
            }
            // The next step is the reachable hex nearest the chosen site.
            var step = Hexes(h => Marked(h, "Move")).OrderBy(h => ((Vector2)(h.transform.position - site.transform.position)).magnitude).FirstOrDefault();
            if (!Run("click " + At(unit)).Contains("PanelCaptureCity"))
            {
                Run("click " + At(step ?? unit), "frames 10", "press EndTurn");
                // The tracked hex follows the unit to its new position, or stays when no step was
                // possible.
                unit = step ?? unit;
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
        // New games are generated until the capital's borders hold at least three buildable grass,
        // plains or forest hexes.
        while (land.Length < 3)
        {
            Run("scene 1");
            land = Hexes(h => Marked(h, "Border") && h.CityName == null && new[] { "Grass", "Plains", "Forest" }.Contains(h.name));
        }
        // The first panel stays open over the end of the turn and a click while the opponents play.
        Run("click " + At(land[0]), "press EndTurn", "click " + At(land[1]));
        Wait();
        foreach (var hex in land.Take(3))
        {
            // The first hex needs no click, since its panel is already open.
            Assert.Contains("PanelImprovement", Run(hex == land[0] ? "" : "click " + At(hex)));
            Run("press BuildImprovementOnHex " + (hex.name == "Forest" ? "LumberMill" : "Farm"), "frames 10");
        }
        // A built improvement adds "+" to the hex's name.
        Assert.Contains("+", land[0].name);
        Assert.Equal("2", Capital().CitySize.text);
        // This captures the upgrade panel text through the Income line; after the upgrade that
        // exact text must no longer appear.
        var income = Regex.Match(Run(), "panels: PanelUpgradeCity(.|\n)*Income: .*").Value;
        Assert.DoesNotContain(income, Run("press UpgradeCurrentCity Workshop", "frames 10"));
    }

    [Fact]
    public void TechnologyCostsTreasureAndOffersUnits()
    {
        Assert.Contains("Treasure: 0", Run("press DebugGame", "press BuyTechnology Horsemanship", "frames 10"));
        Run("click " + At(Capital()));
        Assert.StartsWith("Warrior, Archer, Horseman\n", Run("press LocalPlayerAvailableUnits"));
    }

    [Fact]
    public void EndTurnReplaysTheOpponentsUntilTheEndPanel()
    {
        // The end-turn button stays off while the opponents' moves replay.
        Assert.Contains("ButtonEndTurn (off)", Run("press DebugGame", "press EndTurn"));
        Assert.Contains("RoundNumber: 2/8", Wait());
        Assert.Contains("StandingsText: Player (", Run("press GameStatus"));
        // Up to ten more turns are played until the end panel names a winner.
        for (int turn = 0; turn < 10 && !Run().Contains("Winner: "); turn++)
        {
            Run("press EndTurn");
            Wait();
        }
        Assert.Contains("Winner: ", Run());
    }

    [Fact]
    public void CameraPansZoomsAndScenesChange()
    {
        var camera = Regex.Match(Run("scene 1"), "camera: x ([-0-9.]+)").Groups[1].Value;
        // A 60-pixel drag moves the camera's x by exactly -1.
        Assert.Contains("camera: x " + (float.Parse(camera) - 1) + " ", Run("drag 60 0"));
        Assert.Contains("size 2.5", Run("scroll 1", "scroll 1"));
        Assert.Contains("size 9", Run("pinch -1000"));
        // F12 toggles the "(debug mode)" label.
        Assert.NotEqual(Run().Contains("(debug mode)"), Run("key F12").Contains("(debug mode)"));
        Assert.Contains("scene: MainMenu", Run("press MainMenu"));
        Assert.Contains("scene: MainMenu", Run("scene 1", "press LoadMainmenu"));
        Run("scene 1", "press QuitGame");
        Assert.True(_host.Stopped);
    }

    [Fact]
    public void GeneratorShowsLandDistancesFromTheClickedHex()
    {
        Run("scene 2");
        var land = Hexes(h => h.name == "Grass").First();
        Run("click " + At(land));
        // The clicked hex shows distance 0, and some other hex shows 1.
        Assert.Equal("0", land.GetComponentInChildren<UnityEngine.UI.Text>().text);
        Assert.Contains(Hexes(h => true), h => h.GetComponentInChildren<UnityEngine.UI.Text>().text == "1");
        // Searching from an unlabelled grass hex, one the first search could not reach, clears the
        // first hex's label.
        Run("click " + At(Hexes(h => h.name == "Grass" && h.GetComponentInChildren<UnityEngine.UI.Text>().text == "").First()));
        Assert.Equal("", land.GetComponentInChildren<UnityEngine.UI.Text>().text);
    }

    private string Register(string login)
    {
        // Every account uses password pw and its login in upper case as alias.
        return Run("type UserIDRegisterPlayer " + login, "type PasswordRegisterPlayer pw", "type AliasRegisterPlayer " + login.ToUpper(), "press RegisterPlayer", "frames 3");
    }

    [Fact]
    public void RegisteringLogsInOnceALoginIsFree()
    {
        Assert.Contains("RegisterSuccess: Successfully registered the player\nLoginStatus: Logged in\nProfileText: ID: ann / Name: ANN", Register("ann"));
        // A login already taken, or an empty one, is refused.
        Assert.Contains("Failed to register", Register("ann"));
        Assert.Contains("Failed to register", Register(""));
    }

    [Fact]
    public void LoginNeedsThePasswordAndIsRemembered()
    {
        Register("ann");
        // No password is saved under currentPassword after registering.
        Assert.Empty(PlayerPrefs.GetString("currentPassword", string.Empty));
        Assert.Contains("LoginStatus: Logged in\nProfileText", Run("scene 1", "press MainMenu", "frames 2"));
        // A wrong password logs the player out.
        Assert.Contains("LoginStatus: Logged out\nLoginFailed: Login failed", Run("type UserIDLogin ann", "type PasswordLogin no", "press LoginPlayer", "frames 2"));
        Assert.Contains("LoginStatus: Logged in\nProfileText", Run("type PasswordLogin pw", "press LoginPlayer", "frames 2"));
    }

    [Fact]
    public void FriendsAreAddedByKnownLogin()
    {
        Register("bob");
        Register("ann");
        Assert.Contains("FriendsScrollView 1", Run("press FriendsMenu", "type FriendLoginID bob", "press AddFriend", "frames 3"));
        // An unknown login leaves the friend count at 1.
        Assert.Contains("FriendsScrollView 1", Run("type FriendLoginID nobody", "press AddFriend", "frames 3"));
        Register("carl");
        // A newly registered player starts with no friends.
        Assert.Contains(", FriendsScrollView 0,", Run("press FriendsMenu", "frames 3"));
    }

    [Fact]
    public void MultiplayerBattleIsCreatedJoinedAndPlayed()
    {
        Assert.Contains("PanelLogin", Run("press MultiplayerMainMenu"));
        Register("ann");
        Run("press MultiplayerMainMenu", "press MultiplayerCreateGameMenu", "select DropdownMapSize 0", "press MultiplayerCreateGame", "frames 3");
        // The battle code is read from the first entry of the list.
        var battleId = Regex.Match(Run(), "Battle0: (\\S+) DomiNations 20x14: ANN").Groups[1].Value;
        Assert.Contains("BattleInfoText: Game type: DomiNations / Map type: test Map width/hight: 20/14 / Created by: ann", Run("press Battle0 Select"));
        Register("bob");
        Assert.Contains("JoinSuccess: Successfully joined game", Run("type JoinBattleGUID " + battleId, "press JoinMultiplayerGameByCode", "frames 2"));
        Run("type UserIDLogin ann", "type PasswordLogin pw", "press LoginPlayer", "press MultiplayerMainMenu", "frames 3");
        Assert.Contains("scene: HexGame", Run("press Battle0 Play"));
        // Row 0 has 20 hexes, matching the 20x14 size that dropdown option 0 gives.
        Assert.Equal(20, Hexes(h => h.CoreHex.Y == 0).Length);
        // In a multiplayer battle, ending the turn waits for the opponent instead of replaying
        // computer players.
        Assert.Contains("PanelWaitingForOpponent", Run("press EndTurn"));
    }

    [Fact]
    public void MenuStartsTheSinglePlayerGamesAndQuits()
    {
        Assert.Contains("RoundNumber: 1/9", Run("press QuickSingleplayerGame"));
        Assert.Equal(20, Hexes(h => h.CoreHex.Y == 0).Length);
        Run("scene 0", "press DebugGame");
        // The debug game's map is 12 hexes wide, against 20 in the quick game.
        Assert.Equal(12, Hexes(h => h.CoreHex.Y == 0).Length);
        Run("scene 0", "press QuitGame");
        Assert.True(_host.Stopped);
    }
}
