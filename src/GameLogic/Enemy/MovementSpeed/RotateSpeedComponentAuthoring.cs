/*
 * Converts rotation settings into a RotateSpeedComponent on the converted entity: a speed, a
 * current value, a duration, and start and end rotations. Each field is copied unchanged.
 */
using Unity.Mathematics;
using Unity.Entities;
using UnityEngine;
using Unity.Entities.Hybrid;

namespace NORDEVEX {
    [DisallowMultipleComponent]
    public class RotateSpeedComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(RotateSpeedComponent), "speed")]
        public float speed;
        [RegisterBinding(typeof(RotateSpeedComponent), "current")]
        public float current;
        [RegisterBinding(typeof(RotateSpeedComponent), "duration")]
        public float duration;
        /// <summary>
        /// Both quaternions are bound under single names and have no initializer. If left unset in
        /// the Inspector, they convert as all-zero quaternions rather than identity.
        /// </summary>
        [RegisterBinding(typeof(RotateSpeedComponent), "rotEnd")]
        public quaternion rotEnd;
        [RegisterBinding(typeof(RotateSpeedComponent), "rotStart")]
        public quaternion rotStart;

        public void Convert(Entity entity, EntityManager dstManager, global::GameObjectConversionSystem conversionSystem)
        {
            var data = new RotateSpeedComponent();
            data.speed = speed;
            data.current = current;
            data.duration = duration;
            data.rotEnd = rotEnd;
            data.rotStart = rotStart;
            dstManager.AddComponentData(entity, data);
        }
    }
}
