using System;
using System.Collections.Generic;
using System.Linq;

namespace BillionWorlds.Core
{
    public static partial class MapBuilder
    {
        private const int FixedSeed = 1, MinCitySites = 4, CitySpacing = 3;
        // Bands are ranks (0..1) among the map's hexes, so every map has water and land however smooth its noise.
        // Elevation: DeepOcean, Ocean, Water, flat land (Grass until moisture decides), Hills, Mountain.
        private static readonly double[] _elevationBands = { 0.25, 0.4, 0.45, 0.85, 0.95 };
        private static readonly HexTypeId[] _elevationTypes = { HexTypeId.DeepOcean, HexTypeId.Ocean, HexTypeId.Water, HexTypeId.Grass, HexTypeId.Hills, HexTypeId.Mountain };
        // Moisture of flat land, shifted by MapClimate (Temperate, Fertile, Arid).
        private static readonly double[] _moistureBands = { 0.2, 0.45, 0.75 };
        private static readonly HexTypeId[] _moistureTypes = { HexTypeId.Desert, HexTypeId.Plains, HexTypeId.Grass, HexTypeId.Forest };
        private static readonly double[] _climateShifts = { 0, 0.15, -0.15 };
        // By CityType: land hexes per city site. By MapResources: share of Water (Oil) and Hills (Gold) with a resource.
        private static readonly int[] _landPerCitySite = { 20, 12, 8 };
        private static readonly double[] _resourceShares = { 0.1, 0.2, 0.35 };

        /// <summary>
        /// A seeded noise takes a fresh random seed, an unseeded one a fixed seed (the same map every time).
        /// </summary>
        public static Map GenerateTerrain(int width, int height, double frequency, int octaveCount, double lacunarity, double persistence, bool isSeeded,
            double perlinFrequency, int perlinOctaveCount, bool isPerlinSeeded, CityType cityType, MapClimate mapClimate, MapResources mapResources)
        {
            var map = new Map(width, height);
            int seed = isSeeded ? _random.Next() : FixedSeed;
            var random = new Random(seed);
            var elevation = Ranks(map.AllHexes, new PerlinNoise(seed, frequency, octaveCount, lacunarity, persistence));
            foreach (var hex in map.AllHexes)
            {
                hex.HexTypeId = _elevationTypes[Band(elevation[hex], _elevationBands)];
            }

            var flat = map.AllHexes.Where(hex => hex.HexTypeId == HexTypeId.Grass).ToList();
            var moisture = Ranks(flat, new PerlinNoise(isPerlinSeeded ? _random.Next() : FixedSeed + 1, perlinFrequency, perlinOctaveCount, lacunarity, persistence));
            foreach (var hex in flat)
            {
                hex.HexTypeId = _moistureTypes[Band(moisture[hex] + _climateShifts[(int)mapClimate], _moistureBands)];
            }

            var land = map.AllHexes.Where(hex => hex.IsLand && hex.HexTypeId != HexTypeId.Mountain).OrderBy(hex => random.Next()).ToList();
            int siteCount = Math.Max(MinCitySites, land.Count / _landPerCitySite[(int)cityType]);
            foreach (var hex in land)
            {
                if (map.Cities.Count < siteCount && map.Cities.All(id => map.Distance(hex, map.GetHex(id)) >= CitySpacing))
                {
                    map.Cities.Add(hex.Id);
                }
            }

            foreach (var hex in map.AllHexes)
            {
                if ((hex.HexTypeId == HexTypeId.Water || hex.HexTypeId == HexTypeId.Hills) && !map.Cities.Contains(hex.Id)
                    && random.NextDouble() < _resourceShares[(int)mapResources])
                {
                    hex.BuiltImprovement = hex.HexTypeId == HexTypeId.Water ? ImprovementTypeId.Oil : ImprovementTypeId.Gold;
                }
            }
            return map;
        }

        private static Dictionary<Hex, double> Ranks(IEnumerable<Hex> hexes, PerlinNoise noise)
        {
            var sorted = hexes.OrderBy(hex => noise.Sample(hex.X, hex.Y)).ToList();
            return Enumerable.Range(0, sorted.Count).ToDictionary(i => sorted[i], i => (double)i / sorted.Count);
        }

        private static int Band(double rank, double[] bands)
        {
            return bands.Count(band => rank >= band);
        }
    }
}
