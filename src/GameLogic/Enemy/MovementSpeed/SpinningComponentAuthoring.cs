/*
 * Converts spin settings into a SpinningComponent on the entity. The spin pattern, angle, speed,
 * axis, timer, left and right flags, start rotation and fixed-axis flag are copied from the
 * Inspector into a new struct, which is added in one call.
 */
using Unity.Mathematics;
using Unity.Entities;
using UnityEngine;
using Unity.Entities.Hybrid;

namespace NORDEVEX {
    [DisallowMultipleComponent]
    public class SpinningComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(SpinningComponent), "spinPattern")]
        public SpinPattern spinPattern;
        [RegisterBinding(typeof(SpinningComponent), "angle")]
        public float angle;
        [RegisterBinding(typeof(SpinningComponent), "speed")]
        public float speed;
        /// <summary>
        /// axis is copied as entered and is not normalized here, so a length other than 1 reaches
        /// the component as authored.
        /// </summary>
        [RegisterBinding(typeof(SpinningComponent), "axis.x", true)]
        [RegisterBinding(typeof(SpinningComponent), "axis.y", true)]
        [RegisterBinding(typeof(SpinningComponent), "axis.z", true)]
        public float3 axis;
        [RegisterBinding(typeof(SpinningComponent), "timer")]
        public float timer;
        /// <summary>
        /// spinLeft and spinRight are separate flags. Convert copies both and does not stop them
        /// from being set together.
        /// </summary>
        [RegisterBinding(typeof(SpinningComponent), "spinLeft")]
        public bool spinLeft;
        [RegisterBinding(typeof(SpinningComponent), "spinRight")]
        public bool spinRight;
        [RegisterBinding(typeof(SpinningComponent), "startRots")]
        public quaternion startRots;
        [RegisterBinding(typeof(SpinningComponent), "fixedSpinAxis")]
        public bool fixedSpinAxis;

        public void Convert(Entity entity, EntityManager dstManager, global::GameObjectConversionSystem conversionSystem)
        {
            var data = new SpinningComponent();
            data.spinPattern = spinPattern;
            data.angle = angle;
            data.speed = speed;
            data.axis = axis;
            data.timer = timer;
            data.spinLeft = spinLeft;
            data.spinRight = spinRight;
            data.startRots = startRots;
            data.fixedSpinAxis = fixedSpinAxis;
            dstManager.AddComponentData(entity, data);
        }
    }
}
