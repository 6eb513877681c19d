using System;

namespace BillionWorlds.Core
{
    public class BattleBuilder
    {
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
            throw new NotImplementedException();
        }

        /// <summary>
        /// A battle on a generated map; the local player is the first, the others are computer players.
        /// </summary>
        public Battle SinglePlayerBattleMultiAI(MapSize mapSize, int opponentsAI, MapType mapType, CityType cityType, MapClimate mapClimate, MapResources mapResources, int turns, BattleType battleType)
        {
            throw new NotImplementedException();
        }
    }
}
