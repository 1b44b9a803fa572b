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

        public void Convert(Entity __entity, EntityManager __dstManager, global::GameObjectConversionSystem __conversionSystem)
        {
            var __data = new ProjectileLifetimeComponent();
            __data.discardAttackAtLifetime = discardAttackAtLifetime;
            __dstManager.AddComponentData(__entity, __data);
        }
    }
}
