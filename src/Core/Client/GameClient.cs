/*
 * Wraps a GameServer for the menus: each call forwards to the server, stores what it returns and
 * raises MacroEventHandlers or EventHandlers. Logon keeps the player information and cookie, which
 * CreateBattle and JoinBattle pass back to the server. Battle states take two steps:
 * GetBattleState records an id the server knows, and only after that does GetBattle return that
 * battle.
 */
using System;
using System.Collections.Generic;
using BillionWorlds.Core.Models;
using BillionWorlds.Server;

namespace BillionWorlds.Core.Client
{
    /// <summary>
    /// Synchronous: each call asks the server and raises its event from the answer before returning.
    /// </summary>
    public class GameClient
    {
        private readonly GameServer _server;
        /// <summary>
        /// Ids of battles that GetBattleState found on the server.
        /// </summary>
        private readonly HashSet<string> _fetchedBattles = new HashSet<string>();

        public GameClient(GameServer server)
        {
            _server = server;
        }

        public string PlayerId
        {
            // Null before a login and after a failed one, since PlayerInformation takes whatever
            // the server returned.
            get { return PlayerInformation?.Id; }
        }

        public string Cookie { get; private set; }
        public PlayerInfo PlayerInformation { get; private set; }
        public List<PlayerInfo> Friends { get; private set; } = new List<PlayerInfo>();
        public List<Battle> AllPlayerBattles { get; private set; } = new List<Battle>();

        public event EventHandler<MacroEventArgs> MacroEventHandlers;
        public event EventHandler<GameEventArgs> EventHandlers;

        public void Logon(string login, string password)
        {
            string cookie;
            PlayerInformation = _server.Logon(login, password, out cookie);
            Cookie = cookie;
            // Success is judged only by whether the server handed back a cookie.
            Raise(MacroEventType.PlayerLogin, cookie != null);
        }

        public void RegisterPlayer(string login, string password, string alias)
        {
            Raise(MacroEventType.PlayerRegister, _server.RegisterPlayer(login, password, alias));
        }

        public void GetFriends(string playerId)
        {
            var friends = _server.GetFriends(playerId);
            // A failed fetch returns null; the previous friend list is kept, but failure is still
            // reported.
            Friends = friends ?? Friends;
            Raise(MacroEventType.GetFriends, friends != null);
        }

        public void AddFriend(string playerId, string cookie, string friendLogin)
        {
            Raise(MacroEventType.AddFriend, _server.AddFriend(playerId, cookie, friendLogin));
        }

        public void GetBattleList(string playerId)
        {
            // The list is replaced with the server's answer, and success is always reported.
            AllPlayerBattles = _server.GetBattleList(playerId);
            Raise(MacroEventType.GetPlayerBattles, true);
        }

        public void CreateBattle(string playerId, int turns, int players, BattleType battleType, KingdomTypeId kingdom, Dictionary<string, string> teams, MapSettings mapSettings)
        {
            var id = _server.CreateBattle(playerId, Cookie, turns, players, battleType, kingdom, teams, mapSettings);
            EventHandlers?.Invoke(this, new GameEventArgs { Type = GameEventType.BattleCreated, BattleCreatedData = new BattleIdData { BattleId = id } });
        }

        public void JoinBattle(string battleId, KingdomTypeId kingdom)
        {
            // When the server refuses the join, the event carries a null BattleId.
            var id = _server.JoinBattle(PlayerId, Cookie, battleId, kingdom) ? battleId : null;
            EventHandlers?.Invoke(this, new GameEventArgs { Type = GameEventType.PlayerJoinedBattle, JoinedBattleData = new BattleIdData { BattleId = id } });
        }

        public void GetBattleState(string battleId, string playerId)
        {
            if (_server.GetBattle(battleId) != null)
            {
                _fetchedBattles.Add(battleId);
            }
        }

        /// <summary>
        /// Null until GetBattleState got the battle.
        /// </summary>
        public Battle GetBattle(string battleId)
        {
            // Asks the server again on each call; nothing is cached here.
            return _fetchedBattles.Contains(battleId) ? _server.GetBattle(battleId) : null;
        }

        private void Raise(MacroEventType type, bool success)
        {
            MacroEventHandlers?.Invoke(this, new MacroEventArgs { Type = type, Success = success });
        }
    }
}
