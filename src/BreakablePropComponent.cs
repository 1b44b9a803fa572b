/*
 * ECS component data for a breakable prop, holding state flags, dust timing, hit points, timers,
 * grid coordinate and applied force, editable through an authoring component that
 * GenerateAuthoringComponent has Unity generate.
 */
using NORDEVEX;
using DG.Tweening;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct BreakablePropComponent : IComponentData
    {
        public bool isChest;
        public bool isBreakableEntity;
        public bool isBroken;
        public bool isCleared;
        public bool isBreakProp;
        public bool canDistortion;
        public bool isGround;
        public bool canSpawnDust;
        public float intervalTimeSpawnDust;
        public float timer;
        public bool canAffectEffect;
        public EntityPropID breakPropID;
        public BreakableEntityType type;
        public float hp;
        public float flashTime;
        public float invulnerableTimer;
        public float force;
        public float3 forceOrigin;
        public int2 coordinate;
        public float4 parameters;

        /// <summary>
        /// True only while none of isBroken, isBreakProp or isGround is set.
        /// </summary>
        public bool CanCastAttack => !isBroken && !isBreakProp && !isGround;
    }
}
