/*
 * ECS component for a projectile with a direction, a speed, a forward duration, a running time and
 * a flag marking its backward phase.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct BoomerangProjectileComponent : IComponentData
    {
        public float3 direction;
        public float speed;
        public bool  backwardPhrase;
        public float forwardDuration;
        public float time;
    }
}
