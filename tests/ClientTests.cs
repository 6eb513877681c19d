/*
 * Drives GameClient against one in-memory GameServer shared by all clients of a fact, gathering
 * the macro and game events of every client into two lists in the order raised. LoggedOn registers
 * a login with password pw and the upper-cased login as display name, then logs on, adding two
 * macro events.
 */
using System.Collections.Generic;
using System.Linq;
using BillionWorlds.Core;
using BillionWorlds.Core.Client;
using BillionWorlds.Server;
using Xunit;

public class ClientTests
{
    private readonly GameServer _server = new GameServer();
    private readonly List<MacroEventArgs> _macro = new List<MacroEventArgs>();
    private readonly List<GameEventArgs> _game = new List<GameEventArgs>();

    private GameClient LoggedOn(string login)
    {
        var client = new GameClient(_server);
        client.MacroEventHandlers += (s, e) => _macro.Add(e);
        client.EventHandlers += (s, e) => _game.Add(e);
        client.RegisterPlayer(login, "pw", login.ToUpper());
        client.Logon(login, "pw");
        return client;
    }

    [Fact]
    public void RegisterThenLogonFillsPlayerAndWrongPasswordLogsOut()
    {
        var client = LoggedOn("ann");
        Assert.Equal("ANN", client.PlayerInformation.DisplayName);
        client.RegisterPlayer("ann", "x", "A");
        client.Logon("ann", "x");
        // Register and logon succeed; the repeated register fails as ann exists, and the wrong
        // password fails and clears PlayerId.
        Assert.Equal(new[] { true, true, false, false }, _macro.Select(e => e.Success));
        Assert.Equal(MacroEventType.PlayerLogin, _macro.Last().Type);
        Assert.Null(client.PlayerId);
    }

    [Fact]
    public void AddFriendNeedsKnownFriendAndCookie()
    {
        LoggedOn("bob");
        var ann = LoggedOn("ann");
        ann.AddFriend("ann", ann.Cookie, "nobody");
        ann.AddFriend("ann", "stale", "bob");
        ann.AddFriend("ann", ann.Cookie, "bob");
        ann.GetFriends("ann");
        // Skip(4) passes the two LoggedOn calls; unknown friend and stale cookie fail, then bob is
        // added.
        Assert.Equal(new[] { false, false, true }, _macro.Skip(4).Take(3).Select(e => e.Success));
        Assert.Equal("bob", ann.Friends.Single().Id);
    }

    [Fact]
    public void CreatedBattleIsListedJoinedAndFetched()
    {
        var ann = LoggedOn("ann");
        // Two players leave one open seat; ann's empty team puts her in no team.
        ann.CreateBattle("ann", 20, 2, BattleType.Score, KingdomTypeId.None, new Dictionary<string, string> { { "ann", "" } }, new MapSettings());
        var id = _game.Last().BattleCreatedData.BattleId;
        ann.GetBattleList("ann");
        Assert.Equal(id, ann.AllPlayerBattles.Single().Id);

        var bob = LoggedOn("bob");
        bob.JoinBattle(id, KingdomTypeId.Elf);
        Assert.Equal(id, _game.Last().JoinedBattleData.BattleId);
        // bob took the only open seat, so cid's join yields a null battle id.
        LoggedOn("cid").JoinBattle(id, KingdomTypeId.Elf);
        Assert.Null(_game.Last().JoinedBattleData.BattleId);

        // The client holds the battle only after GetBattleState fetches it.
        Assert.Null(bob.GetBattle(id));
        bob.GetBattleState(id, "bob");
        var battle = bob.GetBattle(id);
        Assert.Equal("ann", battle.CurrentPlayer);
        Assert.Single(battle.GetPlayerContext("bob").Cities);
        Assert.NotEqual(KingdomTypeId.None, battle.GetPlayerContext("ann").RulerOfKingdom);
    }
}
