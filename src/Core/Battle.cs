using System;
using System.Collections.Generic;
using System.Linq;

namespace BillionWorlds.Core
{
    public partial class Battle
    {
        internal readonly Random Random = new Random();
        internal readonly Dictionary<string, Unit> AllUnits = new Dictionary<string, Unit>();

        public Battle(Map map, BattleType battleType, int totalBattleTurns)
        {
            Id = Guid.NewGuid().ToString();
            Map = map;
            BattleType = battleType;
            TotalBattleTurns = totalBattleTurns;
            CurrentTurnNumber = 1;
        }

        public string Id { get; internal set; }
        public BattleType BattleType { get; private set; }
        public Map Map { get; private set; }
        public List<PlayerBattleContext> Players { get; } = new List<PlayerBattleContext>();
        public List<string> ChallengedPlayers { get; } = new List<string>();
        public int TotalBattleTurns { get; private set; }
        /// <summary>
        /// Each player's turn is one turn number; it starts at 1.
        /// </summary>
        public int CurrentTurnNumber { get; private set; }
        public string CurrentPlayer { get; internal set; }
        public string OriginalCurrentPlayer { get; internal set; }
        public string BattleWinner { get; private set; }
        /// <summary>
        /// Every player's cities by their hex id.
        /// </summary>
        public Dictionary<string, City> AllEstablishedCities { get; } = new Dictionary<string, City>();

        public event EventHandler<BattleEventArgs> EventHandlers;

        public int TotalPlayers
        {
            get { return Players.Count; }
        }

        public PlayerBattleContext GetPlayerContext(string playerId)
        {
            return Players.FirstOrDefault(p => p.OwningPlayerId == playerId);
        }

        public Unit GetUnit(string unitId)
        {
            Unit unit;
            AllUnits.TryGetValue(unitId ?? string.Empty, out unit);
            return unit;
        }

        public List<Hex> GetValidUnitMoves(Unit unit)
        {
            throw new NotImplementedException();
        }

        public List<Hex> GetValidAttackLocations(Unit unit)
        {
            throw new NotImplementedException();
        }

        public AttackInfo GetAttackInfo(Unit attacker, Unit defender)
        {
            throw new NotImplementedException();
        }

        public void DoMove(Unit unit, Hex hex)
        {
            throw new NotImplementedException();
        }

        public void Capture(string playerId, string hexId)
        {
            throw new NotImplementedException();
        }

        public void BuildUnit(UnitTypeId unitTypeId, string playerId, string hexId, bool free, bool ignoreSupply)
        {
            throw new NotImplementedException();
        }

        public void TurnComplete()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// True while the battle goes on and the player is the current one.
        /// </summary>
        internal bool CanAct(string playerId)
        {
            return string.IsNullOrEmpty(BattleWinner) && playerId != null && playerId == CurrentPlayer;
        }

        internal void Raise(BattleEventType type, Move move)
        {
            var handlers = EventHandlers;
            if (handlers != null)
            {
                handlers(this, new BattleEventArgs { Type = type, Move = move });
            }
        }

        internal void RaiseMove(Move move)
        {
            Raise(BattleEventType.MoveMade, move);
        }

        internal UnitInformation Info(Unit unit)
        {
            return new UnitInformation
            {
                Id = unit.Id,
                Health = unit.Health,
                Location = unit.Location,
                UnitTypeId = unit.UnitTypeId,
                DefensiveMultiplier = DefensiveMultiplier(unit),
                IsEmbarked = unit.IsEmbarked
            };
        }

        /// <summary>
        /// A unit in its own player's walled city defends better.
        /// </summary>
        internal float DefensiveMultiplier(Unit unit)
        {
            City city;
            if (AllEstablishedCities.TryGetValue(unit.Location, out city) && city.OwnedByPlayer == unit.OwningPlayer && city.Upgrades.Contains(CityUpgradeTypeId.Wall))
            {
                return Rules.WallDefensiveMultiplier;
            }
            return 1f;
        }

        internal City EstablishCity(PlayerBattleContext player, Hex hex, bool capital)
        {
            var city = new City
            {
                Name = Rules.CityNames[AllEstablishedCities.Count % Rules.CityNames.Length],
                MainHex = hex.Id,
                OwnedByPlayer = player.OwningPlayerId,
                IsCapital = capital
            };
            AllEstablishedCities[hex.Id] = city;
            player.Cities[hex.Id] = city;
            ClaimLand(city);
            return city;
        }

        /// <summary>
        /// The city takes the unowned hexes within its land radius, and its player sees a little further.
        /// </summary>
        internal void ClaimLand(City city)
        {
            var main = Map.GetHex(city.MainHex);
            main.OwnedByCity = city.MainHex;
            foreach (var hex in Map.HexesWithin(main, city.LandRadius))
            {
                if (hex.OwnedByCity == null)
                {
                    hex.OwnedByCity = city.MainHex;
                }
            }
            DiscoverAround(city.OwnedByPlayer, main, city.LandRadius + 1);
        }

        internal void DiscoverAround(string playerId, Hex centre, int radius)
        {
            foreach (var hex in Map.HexesWithin(centre, radius))
            {
                hex.Discover(playerId);
            }
        }
    }
}
