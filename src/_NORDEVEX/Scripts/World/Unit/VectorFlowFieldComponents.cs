/*
 * A plain data struct, not an ECS component, that describes one flow-field block by owner, shape,
 * center, size and vector, with optional Z clamping.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    public struct VectorBlock
    {
        public int           ownerId;
        public Vector2Int    ownerVectorID;
        public BlockShape    shape;
        public float3        center;
        public float3        size;
        public float3        vector;

        public bool          clampZ;
        public float2        clampRange;

        public bool          dynamicTurnVector;
    }
}
