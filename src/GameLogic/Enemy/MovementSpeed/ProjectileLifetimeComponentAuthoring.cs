/*
 * Copies a single authored float, discardAttackAtLifetime, into a ProjectileLifetimeComponent
 * added to the entity at conversion. The value passes through unchanged and is not range-checked.
 */
using Unity.Mathematics;
using Unity.Entities;
using UnityEngine;
using Unity.Entities.Hybrid;

namespace NORDEVEX {
    [DisallowMultipleComponent]
    public class ProjectileLifetimeComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(ProjectileLifetimeComponent), "discardAttackAtLifetime")]
        public float discardAttackAtLifetime;

        public void Convert(Entity entity, EntityManager dstManager, global::GameObjectConversionSystem conversionSystem)
        {
            var data = new ProjectileLifetimeComponent();
            data.discardAttackAtLifetime = discardAttackAtLifetime;
            dstManager.AddComponentData(entity, data);
        }
    }
}
