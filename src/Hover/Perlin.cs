using System;
using Microsoft.Xna.Framework;

namespace Hover
{
    /// <summary>
    /// Seeded 2D gradient noise: smooth values in -1..1, the same for the same seed and point, and
    /// 0 on whole-number points.
    /// </summary>
    class Perlin
    {
        int[] perm = new int[512];

        public Perlin(int seed)
        {
            Random rnd = new Random(seed);
            for (int i = 0; i < 256; i++)
                perm[i] = i;
            for (int i = 255; i > 0; i--)
            {
                int j = rnd.Next(i + 1);
                int t = perm[i]; perm[i] = perm[j]; perm[j] = t;
            }
            for (int i = 256; i < 512; i++)
                perm[i] = perm[i - 256];
        }

        public float Noise(float x, float y)
        {
            int xi = (int)Math.Floor(x), yi = (int)Math.Floor(y);
            float xf = x - xi, yf = y - yi;
            xi &= 255;
            yi &= 255;
            float u = fade(xf), v = fade(yf);
            float top = MathHelper.Lerp(grad(perm[perm[xi] + yi], xf, yf), grad(perm[perm[xi + 1] + yi], xf - 1, yf), u);
            float bottom = MathHelper.Lerp(grad(perm[perm[xi] + yi + 1], xf, yf - 1), grad(perm[perm[xi + 1] + yi + 1], xf - 1, yf - 1), u);
            return MathHelper.Lerp(top, bottom, v);
        }

        static float fade(float t)
        {
            return t * t * t * (t * (t * 6 - 15) + 10);
        }

        /// <summary>
        /// Dot product of the offset with one of eight gradients picked by the hash.
        /// </summary>
        static float grad(int hash, float x, float y)
        {
            switch (hash & 7)
            {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                case 3: return -x - y;
                case 4: return x;
                case 5: return -x;
                case 6: return y;
                default: return -y;
            }
        }
    }
}
