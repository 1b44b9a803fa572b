/*
 * Axis-aligned rectangle on the ground plane. min and max store world x in their x and world z in
 * their y, and height is ignored. Contains and Clamp test a point against the rectangle and snap
 * it to the rectangle. RandomPositionWithinBound uses both to pick a point at a given radius
 * around a position that ends up inside.
 */
using System.Runtime.CompilerServices;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct LevelLayoutBound
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(float3 location)
        {
            return location.x >= min.x && location.x <= max.x && location.z >= min.y && location.z <= max.y;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float3 Clamp(float3 location)
        {
            location.x = math.clamp(location.x, min.x, max.x);
            location.z = math.clamp(location.z, min.y, max.y);
            return location;
        }

        /// <summary>
        /// Tries up to maxTries random directions at full radius and keeps the first point that
        /// lands inside. Each try advances the same generator because it is passed by ref. If every
        /// try misses, the last candidate is clamped onto the edge, so the result can be closer
        /// than radius. With maxTries of zero the candidate stays at the origin and is then
        /// clamped.
        /// </summary>
        public float3 RandomPositionWithinBound(Entity seedEntity, float3 position, float radius, int maxTries)
        {
            var r = VectorKit.GetRandom(seedEntity, position);
            var tries = 0;
            var randomDirection = float3.zero;
            var resultPos = float3.zero;
            while (tries < maxTries)
            {
                tries++;
                randomDirection = VectorKit.RandomNormalizedDirection2(ref r); // does not matter the length of direction
                resultPos = position + randomDirection * radius;
                if (Contains(resultPos))
                {
                    break;
                }
            }

            if (!Contains(resultPos))
            {
                resultPos = Clamp(resultPos);
            }

            return resultPos;
        }

        public float2 min;
        public float2 max;
    }
}
