using System;

namespace BillionWorlds.Core
{
    public static partial class MapBuilder
    {
        public static Map GenerateTerrain(int width, int height, double frequency, int octaveCount, double lacunarity, double persistence, bool isSeeded,
            double perlinFrequency, int perlinOctaveCount, bool isPerlinSeeded, CityType cityType, MapClimate mapClimate, MapResources mapResources)
        {
            throw new NotImplementedException();
        }
    }
}
