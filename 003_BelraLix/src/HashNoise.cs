using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// Deterministic noise for glyph effects: the same inputs give the same value on every frame
    /// and machine. <see cref="HashSigned"/> jumps to a new value per integer step;
    /// <see cref="ValueSigned"/> eases smoothly between the values at whole steps.
    /// </summary>
    public static class HashNoise
    {
        /// <summary>A value in [-1, 1] for the three integers: a glyph, a step and a channel.</summary>
        public static float HashSigned(int a, int b, int channel)
        {
            uint h = (uint)a * 0x9E3779B1u;
            h ^= (uint)b * 0x85EBCA77u + (h << 6) + (h >> 2);
            h ^= (uint)channel * 0xC2B2AE3Du + (h << 6) + (h >> 2);
            return ToSigned(Mix(h));
        }

        /// <summary>A value in [-1, 1] for a glyph and a channel.</summary>
        public static float HashSigned(int a, int channel) => HashSigned(a, 0, channel);

        /// <summary>A value in [0, 1] for a glyph and a channel.</summary>
        public static float Hash01(int a, int channel) => HashSigned(a, 0, channel) * 0.5f + 0.5f;

        /// <summary>A value in [0, 1] for a glyph, a step and a channel.</summary>
        public static float Hash01(int a, int b, int channel) => HashSigned(a, b, channel) * 0.5f + 0.5f;

        /// <summary>
        /// Value noise in [-1, 1] along x: the hashed values at the whole steps either side of x,
        /// blended with a smoothstep, so the result is continuous in x.
        /// </summary>
        public static float ValueSigned(float x, int channel)
        {
            float floor = Mathf.Floor(x);
            int step = (int)floor;
            float t = x - floor;
            t = t * t * (3f - 2f * t);
            float a = HashSigned(step, 0, channel);
            float b = HashSigned(step + 1, 0, channel);
            return a + (b - a) * t;
        }

        // The finaliser of MurmurHash3: every input bit reaches every output bit.
        private static uint Mix(uint h)
        {
            h ^= h >> 16;
            h *= 0x85EBCA6Bu;
            h ^= h >> 13;
            h *= 0xC2B2AE35u;
            h ^= h >> 16;
            return h;
        }

        private static float ToSigned(uint h) => (h >> 8) * (2f / 16777215f) - 1f;
    }
}
