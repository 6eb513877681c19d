/*
 * The board of a battle. Hex holds one cell's coordinates, terrain, improvement, owning city, unit
 * and which players have discovered it. Map holds a width by height grid of hexes, indexed both by
 * coordinates and by "x_y" id. Map answers neighbour, distance and range queries in odd-r offset
 * coordinates. Reachable floods breadth-first over the hexes a caller allows, up to a step limit,
 * and BFS uses it for unlimited land or water travel. MapSettings only carries the map choices for
 * a new battle.
 */
using System;
using System.Collections.Generic;

namespace BillionWorlds.Core
{
    public class MapSettings
    {
        public string MapName { get; set; }
        public MapSize MapSize { get; set; }
        public MapType MapType { get; set; }
        public CityType CityType { get; set; }
        public MapClimate MapClimate { get; set; }
        public MapResources MapResources { get; set; }
    }

    public class Hex
    {
        private readonly HashSet<string> _discoveredBy = new HashSet<string>();

        public Hex(int x, int y, HexTypeId hexTypeId)
        {
            X = x;
            Y = y;
            // The "x_y" form is what GetHex(string), the city list and the unit's location compare
            // against.
            Id = x + "_" + y;
            HexTypeId = hexTypeId;
        }

        public string Id { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }
        public HexTypeId HexTypeId { get; set; }
        public ImprovementTypeId BuiltImprovement { get; set; }
        /// <summary>
        /// Id of the city hex whose land this is, or null.
        /// </summary>
        public string OwnedByCity { get; set; }
        /// <summary>
        /// Id of the unit on this hex, or null. A destroyed unit stays until another unit enters.
        /// </summary>
        public string CurrentUnit { get; set; }

        internal bool IsLand
        {
            // Depends on the enum order: Grass and every later value count as land, while Water
            // and the two oceans do not.
            get { return HexTypeId > HexTypeId.Water; }
        }

        public bool DiscoveredByPlayer(string playerId)
        {
            return _discoveredBy.Contains(playerId);
        }

        internal void Discover(string playerId)
        {
            _discoveredBy.Add(playerId);
        }
    }

    /// <summary>
    /// Hex map in "odd-r" offset coordinates: odd rows are shifted half a hex to the right.
    /// </summary>
    public class Map
    {
        private readonly Hex[,] _hexes;
        private readonly Dictionary<string, Hex> _hexesById = new Dictionary<string, Hex>();

        public Map(int width, int height)
        {
            Width = width;
            Height = height;
            // The array is indexed [x, y], column first.
            _hexes = new Hex[width, height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    var hex = new Hex(x, y, HexTypeId.DeepOcean);
                    _hexes[x, y] = hex;
                    _hexesById.Add(hex.Id, hex);
                }
            }
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>
        /// Ids of every city site, taken or not.
        /// </summary>
        public List<string> Cities { get; } = new List<string>();

        public IEnumerable<Hex> AllHexes
        {
            get { return _hexesById.Values; }
        }

        public Hex GetHex(string id)
        {
            Hex hex;
            // A null id is looked up as the empty string, because a Dictionary key cannot be null.
            // An unknown id returns null.
            _hexesById.TryGetValue(id ?? string.Empty, out hex);
            return hex;
        }

        public Hex GetHex(int x, int y)
        {
            // Off-map coordinates return null, and Neighbours relies on that to drop cells beyond
            // the edge.
            if (x < 0 || y < 0 || x >= Width || y >= Height)
            {
                return null;
            }
            return _hexes[x, y];
        }

        internal List<Hex> Neighbours(Hex hex)
        {
            var result = new List<Hex>();
            int shift = hex.Y % 2;
            // On even rows the diagonal neighbours are at x - 1 and x; on odd rows they are at x
            // and x + 1. For example, (3, 2) touches (2, 1) and (3, 1), and (3, 1) touches (3, 0)
            // and (4, 0).
            int[,] offsets = { { -1, 0 }, { 1, 0 }, { shift - 1, -1 }, { shift, -1 }, { shift - 1, 1 }, { shift, 1 } };
            for (int i = 0; i < 6; i++)
            {
                var neighbour = GetHex(hex.X + offsets[i, 0], hex.Y + offsets[i, 1]);
                if (neighbour != null)
                {
                    result.Add(neighbour);
                }
            }
            return result;
        }

        internal int Distance(Hex a, Hex b)
        {
            // Converts each odd-r position to an axial column q = x - (y - (y & 1)) / 2, then
            // takes the cube distance. For example, from (0, 0) to (2, 3): q is 0 and 1, so dq =
            // -1 and dr = -3, giving (1 + 3 + 4) / 2 = 4.
            int dq = (a.X - (a.Y - (a.Y & 1)) / 2) - (b.X - (b.Y - (b.Y & 1)) / 2);
            int dr = a.Y - b.Y;
            return (Math.Abs(dq) + Math.Abs(dr) + Math.Abs(dq + dr)) / 2;
        }

        internal List<Hex> HexesWithin(Hex centre, int radius)
        {
            var result = new List<Hex>();
            // Checks every hex on the map, including the centre at distance 0, so the cost grows
            // with the map's area.
            foreach (var hex in AllHexes)
            {
                if (Distance(centre, hex) <= radius)
                {
                    result.Add(hex);
                }
            }
            return result;
        }

        /// <summary>
        /// Every hex reachable from start over hexes of the base type (land or water), with its step distance.
        /// </summary>
        public Dictionary<Hex, int> BFS(Hex start, UnitBaseType baseType)
        {
            // Land units may enter land hexes and sea units water hexes. The start is always
            // included at step 0, whatever its terrain.
            return Reachable(start, hex => hex.IsLand == (baseType == UnitBaseType.Land), int.MaxValue);
        }

        internal Dictionary<Hex, int> Reachable(Hex start, Func<Hex, bool> canEnter, int maxSteps)
        {
            var distances = new Dictionary<Hex, int> { { start, 0 } };
            var queue = new Queue<Hex>();
            queue.Enqueue(start);
            while (queue.Count > 0)
            {
                var hex = queue.Dequeue();
                // Hexes at the limit are kept but not expanded, so maxSteps 0 returns only the
                // start.
                if (distances[hex] >= maxSteps)
                {
                    continue;
                }
                foreach (var neighbour in Neighbours(hex))
                {
                    // Hexes leave the queue in order of distance, so the first step count recorded
                    // for a hex is its shortest one, and later paths are ignored.
                    if (!distances.ContainsKey(neighbour) && canEnter(neighbour))
                    {
                        distances.Add(neighbour, distances[hex] + 1);
                        queue.Enqueue(neighbour);
                    }
                }
            }
            return distances;
        }
    }
}
