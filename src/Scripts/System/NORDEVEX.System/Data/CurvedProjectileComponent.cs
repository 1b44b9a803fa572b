/*
 * ECS component for a projectile on a curved path: speed, area, curve parameter t, rotation,
 * direction, side and start position. It also has a short-backed pattern enum whose first member,
 * Default, is the unset value.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public enum CurvedPattern : short
    {
        Default,
        FireTornado,
        SwordE2,
        FoxLaser
    }

    [GenerateAuthoringComponent]
    public struct CurvedProjectileComponent : IComponentData
    {
        public float      speed;
        public float      area;
        public float      t;
        public float      rotation;
        public float3     direction;
        public float      side;
        public CurvedPattern curvedPattern;
        public float3     startPos;
    }
}
