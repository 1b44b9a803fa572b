/*
 * Copies a link ID, the current health and the total health into a HealthLinkComponent on the
 * converted entity during GameObject conversion. Each field is bound by RegisterBinding to its
 * namesake in the component.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    using Unity.Mathematics;
    using NORDEVEX;
    using Unity.Physics;
    using UnityEngine.Scripting;

    [DisallowMultipleComponent]
    public class HealthLinkComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(HealthLinkComponent), nameof(HealthLinkComponent.linkID))]
        public int linkID;
        [RegisterBinding(typeof(HealthLinkComponent), nameof(HealthLinkComponent.health))]
        public float health;
        [RegisterBinding(typeof(HealthLinkComponent), nameof(HealthLinkComponent.totalHealth))]
        public float totalHealth;





        /// <summary>
        /// health is not clamped to totalHealth, and a totalHealth of zero is also passed through
        /// unchanged.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = new HealthLinkComponent
            {
                linkID = this.linkID,
                health = this.health,
                totalHealth = this.totalHealth
            };
            dstManager.AddComponentData(entity, component);
        }
    }
}
