/*
 * Converts a follow-hero movement setup into a MovementSpeedFollowHeroComponent. Speed and the
 * start, end and direction vectors are copied from the Inspector into a new struct, which is then
 * added to the converted entity.
 */
using Unity.Mathematics;
using Unity.Entities;
using UnityEngine;
using Unity.Entities.Hybrid;

namespace NORDEVEX {
    [DisallowMultipleComponent]
    public class MovementSpeedFollowHeroComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "speed")]
        public float speed;
        /// <summary>
        /// Each float3 is bound per axis, so start, end and direction each have x, y and z binding
        /// entries.
        /// </summary>
        [RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "start.x", true)]
        [RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "start.y", true)]
        [RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "start.z", true)]
        public float3 start;
        [RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "end.x", true)]
        [RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "end.y", true)]
        [RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "end.z", true)]
        public float3 end;
        [RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "direction.x", true)]
        [RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "direction.y", true)]
        [RegisterBinding(typeof(MovementSpeedFollowHeroComponent), "direction.z", true)]
        public float3 direction;

        /// <summary>
        /// The four authored values are copied straight across, with nothing looked up through the
        /// conversion system.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, global::GameObjectConversionSystem conversionSystem)
        {
            var data = new MovementSpeedFollowHeroComponent();
            data.speed = speed;
            data.start = start;
            data.end = end;
            data.direction = direction;
            dstManager.AddComponentData(entity, data);
        }
    }
}
