using System.IO;
using System.Linq;

namespace BillionWorlds.Core
{
    public class BattleBuilder
    {
        /// <summary>
        /// A map file has one line per row and one character per hex: the terrain's index in this string,
        /// or 'C' for a city site on grass.
        /// </summary>
        private const string TerrainCharacters = "~-wgpfhmd";

        private readonly string _mapsFolder;

        public BattleBuilder(string mapsFolder)
        {
            _mapsFolder = mapsFolder;
        }

        /// <summary>
        /// A battle on a map file of the maps folder; the local player is the first, the others are computer players.
        /// </summary>
        public Battle SinglePlayerBattleMultiAI(string mapName, int opponentsAI, int turns, BattleType battleType)
        {
            var rows = File.ReadAllLines(Path.Combine(_mapsFolder, mapName)).Where(line => line.Length > 0).ToArray();
            var map = new Map(rows[0].Length, rows.Length);
            foreach (var hex in map.AllHexes)
            {
                char c = rows[hex.Y][hex.X];
                if (c == 'C')
                {
                    map.Cities.Add(hex.Id);
                    c = 'g';
                }
                hex.HexTypeId = (HexTypeId)TerrainCharacters.IndexOf(c);
            }
            return NewBattle(map, opponentsAI, turns, battleType);
        }

        /// <summary>
        /// A battle on a generated map; the local player is the first, the others are computer players.
        /// </summary>
        public Battle SinglePlayerBattleMultiAI(MapSize mapSize, int opponentsAI, MapType mapType, CityType cityType, MapClimate mapClimate, MapResources mapResources, int turns, BattleType battleType)
        {
            int size = (int)mapSize, type = (int)mapType;
            double frequency = Rules.MapShapes[type, 0], persistence = Rules.MapShapes[type, 2];
            int octaves = (int)Rules.MapShapes[type, 1];
            var map = MapBuilder.GenerateTerrain(Rules.MapSizes[size, 0], Rules.MapSizes[size, 1], frequency, octaves, Rules.MapLacunarity, persistence, true,
                frequency, octaves, true, cityType, mapClimate, mapResources);
            return NewBattle(map, opponentsAI, turns, battleType);
        }

        private static Battle NewBattle(Map map, int opponentsAI, int turns, BattleType battleType)
        {
            var battle = new Battle(map, battleType, turns);
            for (int i = 0; i <= opponentsAI; i++)
            {
                var player = new PlayerBattleContext
                {
                    OwningPlayerId = "player" + (i + 1),
                    OwningPlayerName = i == 0 ? "Player" : "Computer " + i,
                    TeamId = "team" + (i + 1),
                    RulerOfKingdom = MapBuilder.GetRandomKingdom(battle.Players),
                    Treasure = Rules.StartingTreasure,
                    IsComputer = i > 0
                };
                battle.Players.Add(player);
            }
            battle.OriginalCurrentPlayer = battle.CurrentPlayer = battle.Players[0].OwningPlayerId;
            return battle;
        }
    }
}
