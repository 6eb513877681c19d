/*
 * Builds a seeded, shuffled permutation table once, then sums several octaves of two-dimensional
 * gradient noise at any point. Each octave samples the lattice at a higher frequency and a smaller
 * amplitude. The same seed and parameters always give the same value for the same point, so a
 * fixed seed reproduces the same map.
 */
using System;

namespace BillionWorlds.Core
{
    /// <summary>
    /// 2D gradient noise; each octave's frequency is multiplied by lacunarity and its amplitude by persistence.
    /// </summary>
    internal class PerlinNoise
    {
        /// <summary>
        /// Holds a 0..255 permutation twice over, so index sums such as _perm[xi + 1] + yi + 1 (at
        /// most 511) never need wrapping.
        /// </summary>
        private readonly int[] _perm = new int[512];
        private readonly double _frequency, _lacunarity, _persistence;
        private readonly int _octaveCount;

        public PerlinNoise(int seed, double frequency, int octaveCount, double lacunarity, double persistence)
        {
            _frequency = frequency;
            _octaveCount = octaveCount;
            _lacunarity = lacunarity;
            _persistence = persistence;
            var random = new Random(seed);
            for (int i = 0; i < 256; i++)
            {
                _perm[i] = i;
            }
            // A Fisher–Yates shuffle driven by the seed.
            for (int i = 255; i > 0; i--)
            {
                int j = random.Next(i + 1), t = _perm[i];
                _perm[i] = _perm[j];
                _perm[j] = t;
            }
            Array.Copy(_perm, 0, _perm, 256, 256);
        }

        public double Sample(double x, double y)
        {
            double sum = 0, amplitude = 1, frequency = _frequency;
            for (int i = 0; i < _octaveCount; i++)
            {
                // With frequency 0.03, lacunarity 2 and persistence 0.5, the octaves sample at
                // 0.03, 0.06 and 0.12 with weights 1, 0.5 and 0.25.
                sum += amplitude * Gradient(x * frequency, y * frequency);
                frequency *= _lacunarity;
                amplitude *= _persistence;
            }
            return sum;
        }

        private double Gradient(double x, double y)
        {
            double fx = Math.Floor(x), fy = Math.Floor(y);
            // The remainder keeps huge or negative cells inside int range before wrapping to 0..255.
            int xi = (int)(fx % 256) & 255, yi = (int)(fy % 256) & 255;
            x -= fx;
            y -= fy;
            double u = Fade(x), v = Fade(y);
            // Blends the dot products of the four surrounding corners, first along x and then
            // along y; at an integer point every offset is zero, so the result there is 0.
            double a = Lerp(u, Dot(_perm[_perm[xi] + yi], x, y), Dot(_perm[_perm[xi + 1] + yi], x - 1, y));
            double b = Lerp(u, Dot(_perm[_perm[xi] + yi + 1], x, y - 1), Dot(_perm[_perm[xi + 1] + yi + 1], x - 1, y - 1));
            return Lerp(v, a, b);
        }

        private static double Fade(double t)
        {
            return t * t * t * (t * (t * 6 - 15) + 10);
        }

        private static double Lerp(double t, double a, double b)
        {
            return a + t * (b - a);
        }

        private static double Dot(int hash, double x, double y)
        {
            // The hash's two low bits pick one of four diagonal gradients (±1, ±1).
            return ((hash & 1) == 0 ? x : -x) + ((hash & 2) == 0 ? y : -y);
        }
    }
}
