/*
 * Spherical region with priority and life, tested against points and other regions, and copied
 * with priority raised by one.
 */
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    public struct PrioritySpot
    {
        public float3 center;
        public float radius;
        public int priority;
        public float life;


        public bool Contain(Vector3 pos)
        {
            // Inclusive, so a point exactly on the radius counts.
            return math.distance(center, pos) <= radius;
        }

        public bool Intersect(in PrioritySpot otherSpot)
        {
            // Strict comparison: centers 5 apart with radii 2 and 3 only touch, giving false.
            if (math.distance(center, otherSpot.center) < otherSpot.radius + radius)
            {
                return true;
            }

            return false;
        }

        public PrioritySpot BumpedPriority()
        {
            // Struct copy, so this spot keeps its priority.
            var spot = this;
            spot.priority++;
            return spot;
        }
    }
}
