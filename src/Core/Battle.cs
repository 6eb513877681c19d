/*
 * Holds the live state of one turn-based hex battle: the units by id, the cities by hex id, whose
 * turn it is and who has won. Each player action (DoMove, Capture, BuildUnit) first checks CanAct,
 * then changes units, hexes and cities, and reports the result to the EventHandlers subscribers as
 * a Move event. TurnComplete hands the turn on, playing computer players in the same call, and
 * ends the battle on the turn limit. Hexes point at their unit through CurrentUnit and at their
 * city through OwnedByCity, so these fields must change together with the unit and city records.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BillionWorlds.Core
{
    public partial class Battle
    {
        internal readonly Random Random = new Random();
        /// <summary>
        /// Hurt removes a killed unit only from its player's list, never from here, so LiveUnit can
        /// still find it on its hex. Nothing here removes entries, so the count-based ids made by
        /// BuildUnit do not repeat.
        /// </summary>
        internal readonly Dictionary<string, Unit> AllUnits = new Dictionary<string, Unit>();

        public Battle(Map map, BattleType battleType, int totalBattleTurns)
        {
            Id = Guid.NewGuid().ToString();
            Map = map;
            BattleType = battleType;
            TotalBattleTurns = totalBattleTurns;
            // CurrentPlayer stays null until it is set (BattleBuilder sets it to the first
            // player), and until then CanAct refuses every player.
            CurrentTurnNumber = 1;
        }

        public string Id { get; internal set; }
        public BattleType BattleType { get; private set; }
        public Map Map { get; private set; }
        /// <summary>
        /// List order is turn order: TurnComplete passes the turn to the next index, wrapping to
        /// the first.
        /// </summary>
        public List<PlayerBattleContext> Players { get; } = new List<PlayerBattleContext>();
        public List<string> ChallengedPlayers { get; } = new List<string>();
        public int TotalBattleTurns { get; private set; }
        /// <summary>
        /// Each player's turn is one turn number; it starts at 1.
        /// </summary>
        public int CurrentTurnNumber { get; private set; }
        public string CurrentPlayer { get; internal set; }
        public string OriginalCurrentPlayer { get; internal set; }
        /// <summary>
        /// Null or empty while the battle goes on; End sets it, and that stops both CanAct and the
        /// TurnComplete loop.
        /// </summary>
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
            // Null when no player has the id; the first match if several do.
            return Players.FirstOrDefault(p => p.OwningPlayerId == playerId);
        }

        public Unit GetUnit(string unitId)
        {
            Unit unit;
            // Dictionary keys cannot be null, so a null id (a hex with no unit) is looked up as
            // the empty string and yields null.
            AllUnits.TryGetValue(unitId ?? string.Empty, out unit);
            return unit;
        }

        /// <summary>
        /// Hexes the unit can reach this turn over land and ocean (to embark), not through other live units.
        /// </summary>
        public List<Hex> GetValidUnitMoves(Unit unit)
        {
            // FinishedMove is also true after an attack, so a unit that has attacked cannot move
            // in the same turn.
            if (unit.FinishedMove || unit.IsDestroyed)
            {
                return new List<Hex>();
            }
            var start = Map.GetHex(unit.Location);
            // Ocean types sort before Water in HexTypeId, so only lakes are shut out and ocean
            // stays open for embarking. A hex holding a destroyed unit counts as free. Only the
            // keys of the result are used, and the unit's own hex is left out.
            return Map.Reachable(start, hex => hex.HexTypeId != HexTypeId.Water && LiveUnit(hex) == null, Rules.Units[unit.UnitTypeId].Movement)
                .Keys.Where(hex => hex != start).ToList();
        }

        /// <summary>
        /// Hexes within the unit's range that hold a live unit of another team.
        /// </summary>
        public List<Hex> GetValidAttackLocations(Unit unit)
        {
            // Only attacking blocks this, so a unit may move first and attack afterwards.
            if (unit.FinishedAttack || unit.IsDestroyed)
            {
                return new List<Hex>();
            }
            var team = GetPlayerContext(unit.OwningPlayer).TeamId;
            return Map.HexesWithin(Map.GetHex(unit.Location), Rules.Units[unit.UnitTypeId].Range).Where(hex =>
            {
                var other = LiveUnit(hex);
                // Enemies are chosen by team, not by player, so units of allied players are never
                // targets.
                return other != null && GetPlayerContext(other.OwningPlayer).TeamId != team;
            }).ToList();
        }

        /// <summary>
        /// The defender always takes damage; it strikes back only if it survives and the attacker is within its range.
        /// </summary>
        public AttackInfo GetAttackInfo(Unit attacker, Unit defender)
        {
            var info = new AttackInfo { DamageToDefender = Damage(attacker, defender) };
            // Strikes back only if the defender survives. For example, with 10 health and 10
            // damage it dies and deals nothing back. It also strikes back only if its own range
            // reaches the attacker.
            if (defender.Health > info.DamageToDefender
                && Map.Distance(Map.GetHex(attacker.Location), Map.GetHex(defender.Location)) <= Rules.Units[defender.UnitTypeId].Range)
            {
                info.DamageToAttacker = Damage(defender, attacker);
            }
            return info;
        }

        /// <summary>
        /// Attacks the hex if it holds an enemy in range, else moves there if the move is valid.
        /// </summary>
        public void DoMove(Unit unit, Hex hex)
        {
            if (!CanAct(unit.OwningPlayer))
            {
                return;
            }
            var from = Map.GetHex(unit.Location);
            var move = new Move { PlayerId = unit.OwningPlayer, x = from.X, y = from.Y, tx = hex.X, ty = hex.Y };
            // Attacks are checked first, so an enemy's hex is never taken as a move target.
            if (GetValidAttackLocations(unit).Contains(hex))
            {
                var defender = LiveUnit(hex);
                var info = GetAttackInfo(unit, defender);
                Hurt(defender, info.DamageToDefender);
                // With no strike back DamageToAttacker is 0, and this leaves the attacker's health
                // as it was.
                Hurt(unit, info.DamageToAttacker);
                unit.HasAttacked = true;
                move.MoveType = MoveType.Attack;
                // Taken after the damage, so the event shows the defender's health after the
                // attack.
                move.DefendingUnitInformation = Info(defender);
            }
            else if (GetValidUnitMoves(unit).Contains(hex))
            {
                from.CurrentUnit = null;
                // Overwrites any destroyed unit still recorded on the target hex, so the dead unit
                // leaves the board only now.
                hex.CurrentUnit = unit.Id;
                unit.Location = hex.Id;
                // True only on DeepOcean and Ocean, the values below Water.
                unit.IsEmbarked = hex.HexTypeId < HexTypeId.Water;
                unit.HasMoved = true;
                DiscoverAround(unit.OwningPlayer, hex, Rules.DiscoveryRadius);
                move.MoveType = MoveType.Move;
            }
            else
            {
                // An invalid target changes nothing and raises no event.
                return;
            }
            move.UnitInformation = Info(unit);
            RaiseMove(move);
        }

        /// <summary>
        /// The player's unit that has not moved or attacked takes the city site it stands on, free or of another team.
        /// </summary>
        public void Capture(string playerId, string hexId)
        {
            var player = GetPlayerContext(playerId);
            var hex = Map.GetHex(hexId);
            var unit = hex == null ? null : LiveUnit(hex);
            // The unit must not have moved or attacked this turn. The hex must be a map city site
            // not already held by the player's team.
            if (!CanAct(playerId) || unit == null || unit.OwningPlayer != playerId || unit.FinishedMove || !Map.Cities.Contains(hexId) || TeamHolds(player, hexId))
            {
                return;
            }
            City city;
            if (AllEstablishedCities.TryGetValue(hexId, out city))
            {
                // The city keeps its MainHex, and its land hexes point to that id, so the land
                // passes to the new owner with the city record.
                GetPlayerContext(city.OwnedByPlayer).Cities.Remove(hexId);
                player.Cities[hexId] = city;
                city.OwnedByPlayer = playerId;
                // A captured capital is no longer a capital for anyone.
                city.IsCapital = false;
                // Only adds hexes that no city owns, and lets the new owner see the area.
                ClaimLand(city);
            }
            else
            {
                EstablishCity(player, hex, false);
            }
            // Capturing uses up both the unit's move and its attack for the turn.
            unit.HasMoved = unit.HasAttacked = true;
            player.VictoryPoints += Rules.CapturePoints;
            RaiseMove(new Move { MoveType = MoveType.Capture, PlayerId = playerId, Hexid = hexId, UnitInformation = Info(unit) });
            // In DomiNations, the capture wins once the capturer's team holds every established
            // city, the one just taken included.
            if (BattleType == BattleType.DomiNations && AllEstablishedCities.Keys.All(id => TeamHolds(player, id)))
            {
                End(playerId);
            }
        }

        /// <summary>
        /// Buys a unit in one of the player's cities or town centers; free skips the cost, ignoreSupply the city's supply limit.
        /// The unit acts from the player's next turn.
        /// </summary>
        public void BuildUnit(UnitTypeId unitTypeId, string playerId, string hexId, bool free, bool ignoreSupply)
        {
            var player = GetPlayerContext(playerId);
            var hex = Map.GetHex(hexId);
            if (!CanAct(playerId) || hex == null)
            {
                return;
            }
            City city;
            bool inCity = player.Cities.TryGetValue(hexId, out city);
            if (!inCity && hex.BuiltImprovement == ImprovementTypeId.TownCenter)
            {
                // A town center counts only if it lies on land of one of the player's own cities.
                city = City.GetPlayerCityByHex(player, hex, this);
            }
            var type = Rules.Units[unitTypeId];
            // The checks are joined by || and run left to right, so TryPay runs only after all the
            // others pass and nothing is charged for a refused build. Supply counts only live
            // units, because Hurt drops dead ones from the list. At Level 1 the limit is 2.
            if (city == null || LiveUnit(hex) != null
                || !Technology.GetAllUnitsAvailable(player, inCity ? UnitPurchaseType.City : UnitPurchaseType.Town).Contains(unitTypeId)
                || (!ignoreSupply && city.UnitsSuppliedByCity(this).Count >= city.CurrentUnitSupplyCapacity())
                || (!free && !TryPay(player, type.Cost)))
            {
                return;
            }
            // Both flags start true, so the new unit cannot act until StartTurn clears them on its
            // player's next turn.
            var unit = new Unit
            {
                Id = "unit" + AllUnits.Count,
                OwningPlayer = playerId,
                UnitTypeId = unitTypeId,
                Location = hexId,
                Health = type.Health,
                SupplyCity = city.MainHex,
                HasMoved = true,
                HasAttacked = true
            };
            AllUnits.Add(unit.Id, unit);
            player.Units.Add(unit);
            hex.CurrentUnit = unit.Id;
            DiscoverAround(playerId, hex, Rules.DiscoveryRadius);
            RaiseMove(new Move { MoveType = MoveType.Build, PlayerId = playerId, Hexid = hexId, UnitInformation = Info(unit) });
        }

        /// <summary>
        /// Ends the current player's turn and starts the next ones, playing computer players at once,
        /// until a human player is current or the battle is over.
        /// </summary>
        public void TurnComplete()
        {
            // Collects heals from every turn started in this call; they are reported after the
            // loop.
            var heals = new List<KeyValuePair<Unit, string>>();
            while (string.IsNullOrEmpty(BattleWinner))
            {
                // Raised for the outgoing player before the turn limit is checked.
                Raise(BattleEventType.TurnCompleted, new Move { PlayerId = CurrentPlayer });
                if (CurrentTurnNumber >= TotalBattleTurns)
                {
                    // OrderByDescending is a stable sort, so on tied victory points the earliest
                    // player in Players wins.
                    End(Players.OrderByDescending(p => p.VictoryPoints).First().OwningPlayerId);
                    break;
                }
                // With 3 players and the current one at index 2, the next index is (2 + 1) % 3 =
                // 0.
                var player = Players[(Players.IndexOf(GetPlayerContext(CurrentPlayer)) + 1) % Players.Count];
                CurrentPlayer = player.OwningPlayerId;
                CurrentTurnNumber++;
                StartTurn(player, heals);
                if (!player.IsComputer)
                {
                    break;
                }
                // The loop then completes the computer player's turn and moves on.
                PlayComputerTurn(player);
            }
            // Reported only for units still alive and still on the hex where they healed, since a
            // computer turn later in the same call may have moved or killed them.
            foreach (var heal in heals.Where(h => !h.Key.IsDestroyed && h.Key.Location == h.Value))
            {
                RaiseMove(new Move { MoveType = MoveType.Heal, PlayerId = heal.Key.OwningPlayer, Hexid = heal.Value, UnitInformation = Info(heal.Key) });
            }
        }

        /// <summary>
        /// Units that rested through their player's last turn heal; every unit may act again; income comes in.
        /// </summary>
        private void StartTurn(PlayerBattleContext player, List<KeyValuePair<Unit, string>> heals)
        {
            foreach (var unit in player.Units)
            {
                int health = Rules.Units[unit.UnitTypeId].Health;
                // Heals only units that neither moved nor attacked since the flags were last
                // cleared. A unit bought last turn still has both flags set and does not heal.
                // Healing never goes past the unit type's full health.
                if (!unit.HasMoved && !unit.HasAttacked && unit.Health < health)
                {
                    unit.Health = Math.Min(health, unit.Health + Rules.HealPerTurn);
                    heals.Add(new KeyValuePair<Unit, string>(unit, unit.Location));
                }
                unit.HasMoved = unit.HasAttacked = false;
            }
            // Income is added once per turn, after the units are reset.
            player.Treasure += player.TotalIncome(this);
        }

        private void End(string winner)
        {
            BattleWinner = winner;
            Raise(BattleEventType.BattleComplete, new Move { PlayerId = winner });
        }

        private bool TeamHolds(PlayerBattleContext player, string hexId)
        {
            City city;
            // A site with no city is held by nobody, so this is false for it.
            return AllEstablishedCities.TryGetValue(hexId, out city) && GetPlayerContext(city.OwnedByPlayer).TeamId == player.TeamId;
        }

        internal Unit LiveUnit(Hex hex)
        {
            var unit = GetUnit(hex.CurrentUnit);
            // A hex can still name a destroyed unit; this treats that hex as empty.
            return unit == null || unit.IsDestroyed ? null : unit;
        }

        /// <summary>
        /// The one attack formula: attack squared over the defender's defence times its defensive multiplier, at least 1.
        /// </summary>
        private int Damage(Unit attacker, Unit defender)
        {
            double attack = Rules.Units[attacker.UnitTypeId].Attack;
            // For example, attack 4 against defence 2 with multiplier 1 gives 16 / 2 = 8.
            // Math.Round rounds halves to even, so 2.5 becomes 2. The result is never below 1.
            return Math.Max(1, (int)Math.Round(attack * attack / (Rules.Units[defender.UnitTypeId].Defence * DefensiveMultiplier(defender))));
        }

        /// <summary>
        /// A killed unit leaves its player's units but stays on its hex until another unit enters.
        /// </summary>
        private void Hurt(Unit unit, int damage)
        {
            // Health is clamped at 0, and IsDestroyed is true at 0.
            unit.Health = Math.Max(0, unit.Health - damage);
            if (unit.IsDestroyed)
            {
                // After this the unit no longer heals, acts in StartTurn or counts against its
                // city's supply.
                GetPlayerContext(unit.OwningPlayer).Units.Remove(unit);
            }
        }

        /// <summary>
        /// True while the battle goes on and the player is the current one.
        /// </summary>
        internal bool CanAct(string playerId)
        {
            // A null player id never matches, even while CurrentPlayer is still null.
            return string.IsNullOrEmpty(BattleWinner) && playerId != null && playerId == CurrentPlayer;
        }

        internal void Raise(BattleEventType type, Move move)
        {
            // Copying the delegate first means a handler that unsubscribes between the check and
            // the call cannot leave it null.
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
            // A copy of the unit's state at this moment, so later changes do not show in an event
            // already raised.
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
            // Walls help only in the unit's own city; after a capture they defend for the new
            // owner.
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
            // Registered both globally and with the player; Capture keeps these two maps in step.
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
            // The city's own hex is always taken, even from another city. Nearby hexes are taken
            // only if no city owns them, so overlapping land goes to whichever city claimed it
            // first.
            main.OwnedByCity = city.MainHex;
            foreach (var hex in Map.HexesWithin(main, city.LandRadius))
            {
                if (hex.OwnedByCity == null)
                {
                    hex.OwnedByCity = city.MainHex;
                }
            }
            // The player sees one ring further than the city's land.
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
