// Stand-in for the game's server, which is not rebuilt: an in-process replacement keeping accounts,
// cookies, friends and battles in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using BillionWorlds.Core;
using BillionWorlds.Core.Models;

namespace BillionWorlds.Server
{
    public class GameServer
    {
        private class Account : PlayerInfo
        {
            public string Password, Cookie;
            public HashSet<PlayerInfo> Friends = new HashSet<PlayerInfo>();
        }

        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, Battle> _battles = new Dictionary<string, Battle>();
        private readonly HashSet<PlayerBattleContext> _openSeats = new HashSet<PlayerBattleContext>();

        internal bool RegisterPlayer(string login, string password, string alias)
        {
            if (string.IsNullOrEmpty(login) || _accounts.ContainsKey(login))
            {
                return false;
            }
            _accounts[login] = new Account { Id = login, Password = password, DisplayName = alias };
            return true;
        }

        internal PlayerInfo Logon(string login, string password, out string cookie)
        {
            var account = Find(login);
            cookie = null;
            if (account == null || account.Password != password)
            {
                return null;
            }
            cookie = account.Cookie = Guid.NewGuid().ToString();
            account.Online = true;
            return account;
        }

        internal List<PlayerInfo> GetFriends(string login)
        {
            var account = Find(login);
            return account == null ? null : account.Friends.ToList();
        }

        internal bool AddFriend(string login, string cookie, string friendLogin)
        {
            var account = Check(login, cookie);
            var friend = Find(friendLogin);
            if (account == null || friend == null)
            {
                return false;
            }
            account.Friends.Add(friend);
            return true;
        }

        internal List<Battle> GetBattleList(string login)
        {
            return _battles.Values.Where(b => b.GetPlayerContext(login) != null || b.ChallengedPlayers.Contains(login)).ToList();
        }

        internal Battle GetBattle(string battleId)
        {
            return _battles.ContainsKey(battleId) ? _battles[battleId] : null;
        }

        /// <summary>
        /// The creator takes the first seat; the others, at least one, are open to players joining by the battle's id.
        /// </summary>
        internal string CreateBattle(string login, string cookie, int turns, int players, BattleType battleType, KingdomTypeId kingdom, Dictionary<string, string> teams, MapSettings settings)
        {
            var account = Check(login, cookie);
            if (account == null)
            {
                return null;
            }
            var battle = new BattleBuilder("Maps/").SinglePlayerBattleMultiAI(settings.MapSize, Math.Max(players, 2) - 1, settings.MapType, settings.CityType, settings.MapClimate, settings.MapResources, turns, battleType);
            foreach (var seat in battle.Players.Skip(1))
            {
                seat.OwningPlayerId = Guid.NewGuid().ToString();
                seat.OwningPlayerName = "Open seat";
                seat.IsComputer = false;
                _openSeats.Add(seat);
            }
            string team;
            if (teams.TryGetValue(login, out team) && team != string.Empty)
            {
                battle.Players[0].TeamId = team;
            }
            battle.ChallengedPlayers.AddRange(teams.Keys);
            TakeSeat(battle, battle.Players[0], account, kingdom);
            battle.CurrentPlayer = battle.OriginalCurrentPlayer = login;
            _battles[battle.Id] = battle;
            return battle.Id;
        }

        internal bool JoinBattle(string login, string cookie, string battleId, KingdomTypeId kingdom)
        {
            var account = Check(login, cookie);
            var battle = GetBattle(battleId);
            if (account == null || battle == null || battle.GetPlayerContext(login) != null)
            {
                return false;
            }
            var seat = battle.Players.FirstOrDefault(_openSeats.Remove);
            if (seat != null)
            {
                TakeSeat(battle, seat, account, kingdom);
            }
            return seat != null;
        }

        private static void TakeSeat(Battle battle, PlayerBattleContext seat, Account account, KingdomTypeId kingdom)
        {
            if (battle.CurrentPlayer == seat.OwningPlayerId)
            {
                battle.CurrentPlayer = account.Id;
            }
            seat.OwningPlayerId = account.Id;
            seat.OwningPlayerName = account.DisplayName;
            seat.RulerOfKingdom = kingdom == KingdomTypeId.None ? MapBuilder.GetRandomKingdom(battle.Players) : kingdom;
            MapBuilder.RandomStartingCityForPlayer(seat, battle);
        }

        private Account Find(string login)
        {
            return login != null && _accounts.ContainsKey(login) ? _accounts[login] : null;
        }

        private Account Check(string login, string cookie)
        {
            var account = Find(login);
            return account != null && cookie != null && account.Cookie == cookie ? account : null;
        }
    }
}
