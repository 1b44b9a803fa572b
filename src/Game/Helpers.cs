// The game's static helpers and extension methods.
using System.Collections.Generic;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    public static class VectorExtensions
    {
        /// <summary>
        /// Drops the height: (1, 2, 3) becomes (1, 0, 3).
        /// </summary>
        public static float3 toPinnedY(this float3 v)
        {
            return new float3(v.x, 0f, v.z);
        }
    }

    public static class TargetExtensions
    {
        /// <summary>
        /// A fixed seed, shared by every Pick call, so the order of picks repeats from run to run.
        /// </summary>
        static Unity.Mathematics.Random s_random = new Unity.Mathematics.Random(0x6E624EB7u);

        /// <summary>
        /// NextInt's upper bound is exclusive, so the index falls in [0, Length); the list must not
        /// be empty.
        /// </summary>
        public static Target Pick(this NativeList<Target> list)
        {
            return list[s_random.NextInt(0, list.Length)];
        }
    }

    public static class ParticleSystemExtensions
    {
        /// <summary>
        /// The argument is one minus the alpha, so 0.25 gives alpha 0.75. The module is a handle,
        /// so assigning colorOverTrail writes back to the particle system as a single constant
        /// colour.
        /// </summary>
        public static void SetTrailColor(this ParticleSystem ps, float oneMinusAlpha)
        {
            var trails = ps.trails;
            var color = trails.colorOverTrail.color;
            color.a = 1f - oneMinusAlpha;
            trails.colorOverTrail = color;
        }

        /// <summary>
        /// The same as SetTrailColor, except the alpha is given directly and the
        /// colour-over-lifetime module is changed.
        /// </summary>
        public static void SetAlphaColorOverLifetime(this ParticleSystem ps, float alpha)
        {
            var colorOverLifetime = ps.colorOverLifetime;
            var color = colorOverLifetime.color.color;
            color.a = alpha;
            colorOverLifetime.color = color;
        }
    }

    /// <summary>
    /// Wraps the struct Random in a class, so every holder of one URandom advances the same random
    /// state.
    /// </summary>
    public class URandom
    {
        Unity.Mathematics.Random _random;

        public URandom(uint seed)
        {
            _random = new Unity.Mathematics.Random(seed);
        }

        public int Next(int min, int max)
        {
            return _random.NextInt(min, max);
        }
    }

    public static class RGUtility
    {
        // count (at most the list's size) distinct elements in random order.
        public static List<T> RandomPick<T>(URandom random, List<T> list, int count)
        {
            // Works on a copy, so the caller's list is left unchanged.
            var pool = new List<T>(list);
            // This is a partial Fisher–Yates shuffle: step i swaps a random element from [i,
            // Count) into slot i. For [a,b,c,d] with count 2, picking j = 2 and then j = 3 gives
            // [c,d,a,b], and the rest is then cut to [c,d].
            for (int i = 0; i < count; i++)
            {
                int j = random.Next(i, pool.Count);
                (pool[i], pool[j]) = (pool[j], pool[i]);
            }
            pool.RemoveRange(count, pool.Count - count);
            return pool;
        }
    }
}
