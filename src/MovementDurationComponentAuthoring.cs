/*
 * Bakes a movement from a start point to an end point into a MovementDurationComponent on the
 * converted entity. Convert copies current, duration, timeSpeed and both end points unchanged.
 * RegisterBinding ties each field to the component field of the same name.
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
    public class MovementDurationComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(MovementDurationComponent), nameof(MovementDurationComponent.current))]
        public float current;
        [RegisterBinding(typeof(MovementDurationComponent), nameof(MovementDurationComponent.duration))]
        public float duration;
        [RegisterBinding(typeof(MovementDurationComponent), nameof(MovementDurationComponent.timeSpeed))]
        public float timeSpeed;
        /// <summary>
        /// start and end are float3 values bound one element at a time through path strings. These
        /// strings must match the component's field names, and the compiler does not check them.
        /// </summary>
        [RegisterBinding(typeof(MovementDurationComponent), "start.x", true)]
        [RegisterBinding(typeof(MovementDurationComponent), "start.y", true)]
        [RegisterBinding(typeof(MovementDurationComponent), "start.z", true)]
        public float3 start;
        [RegisterBinding(typeof(MovementDurationComponent), "end.x", true)]
        [RegisterBinding(typeof(MovementDurationComponent), "end.y", true)]
        [RegisterBinding(typeof(MovementDurationComponent), "end.z", true)]
        public float3 end;





        /// <summary>
        /// Nothing checks that duration is above zero or that current lies within it, so those
        /// values reach the entity as authored.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = new MovementDurationComponent
            {
                current = this.current,
                duration = this.duration,
                timeSpeed = this.timeSpeed,
                start = this.start,
                end = this.end
            };
            dstManager.AddComponentData(entity, component);
        }
    }
}
