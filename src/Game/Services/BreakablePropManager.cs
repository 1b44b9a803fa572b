// Broken props: spawns their break prop, pushes and clears entities for real; bombs, their VFX and broken barrels are counted;
// distortion, dust and loot rays only show.
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Extensions;
using Unity.Transforms;

namespace NORDEVEX
{
    /// <summary>
    /// BreakablePropManager really acts only in ClearBreakProp, AddForce and SpawnBreakProp. The
    /// bomb and barrel methods just raise the public counters, and the distortion, dust and
    /// loot-ray methods do nothing.
    /// </summary>
    public class BreakablePropManager : IBreakablePropManager
    {
        private readonly IEntityPropProvider _entityPropProvider;

        public BreakablePropManager(IEntityPropProvider entityPropProvider)
        {
            _entityPropProvider = entityPropProvider;
        }

        public int BrokenBarrelCount { get; set; }
        public int BombExplosionCount { get; set; }
        public int BombExplosionVfxCount { get; set; }
        public int BombPulsatingCount { get; set; }
        /// <summary>
        /// Always 5, whatever the prop.
        /// </summary>
        public int GetNumberGold => 5;

        /// <summary>
        /// Read from the default world on every access, so it follows whichever world is the
        /// default at the time of the call.
        /// </summary>
        private static EntityManager EntityManager => World.DefaultGameObjectInjectionWorld.EntityManager;

        public void SetPropDistortion(Entity entity)
        {
        }

        public void SpawnDust(Entity entity)
        {
        }

        public void ClearBreakProp(Entity entity)
        {
            // Destroys the entity at once through the EntityManager rather than through a command
            // buffer.
            EntityManager.DestroyEntity(entity);
        }

        public void SetupItemBombExplosion(Entity entity)
        {
            BombExplosionCount++;
        }

        public void SpawnBombExplosionVFX(float3 position)
        {
            BombExplosionVfxCount++;
        }

        public void SetupItemBombPulsating(Entity entity)
        {
            BombPulsatingCount++;
        }

        public void AddForce(Entity entity)
        {
            var em = EntityManager;
            // Does nothing unless the entity exists and has both PhysicsVelocity and PhysicsMass.
            if (em.Exists(entity) && em.HasComponent<PhysicsVelocity>(entity) && em.HasComponent<PhysicsMass>(entity))
            {
                var velocity = em.GetComponentData<PhysicsVelocity>(entity);
                // The impulse is scaled by the inverse mass. A body of mass 2 (inverse 0.5) gains
                // 2.5 upward speed; a body with inverse mass 0 does not move.
                velocity.ApplyLinearImpulse(em.GetComponentData<PhysicsMass>(entity), new float3(0f, 5f, 0f));
                // GetComponentData returned a copy, so the changed velocity has to be written
                // back.
                em.SetComponentData(entity, velocity);
            }
        }

        public void ProcessQuestBreakBarrel(int count)
        {
            BrokenBarrelCount += count;
        }

        public void SpawnLootRay(Entity entity, float3 position, BreakableEntityType type)
        {
        }

        public void SpawnBreakProp(Entity entity)
        {
            var em = EntityManager;
            // Initialize is called on every spawn, before the prefab lookup.
            _entityPropProvider.Initialize();
            // The entity must carry BreakablePropComponent, because its breakPropID selects the
            // converted prefab.
            var prefab = _entityPropProvider.GetConvertedEntityProp(em.GetComponentData<BreakablePropComponent>(entity).breakPropID);
            // With no converted prefab for that ID, nothing is spawned and the original entity is
            // left as it was.
            if (prefab == Entity.Null)
            {
                return;
            }
            var position = em.GetComponentData<Translation>(entity).Value;
            var rotation = em.GetComponentData<Rotation>(entity).Value;
            var breakProp = em.Instantiate(prefab);
            em.SetComponentData(breakProp, new Translation { Value = position });
            em.SetComponentData(breakProp, new Rotation { Value = rotation });
            // LocalToWorld is set directly so the new instance's matrix matches its pose right
            // away. The matrix holds rotation and translation only, with no scale.
            em.SetComponentData(breakProp, new LocalToWorld { Value = new float4x4(rotation, position) });
        }
    }
}
