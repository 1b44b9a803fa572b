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
        [RegisterBinding(typeof(SpinningComponent), "axis.x", true)]
        [RegisterBinding(typeof(SpinningComponent), "axis.y", true)]
        [RegisterBinding(typeof(SpinningComponent), "axis.z", true)]
        public float3 axis;
        [RegisterBinding(typeof(SpinningComponent), "timer")]
        public float timer;
        [RegisterBinding(typeof(SpinningComponent), "spinLeft")]
        public bool spinLeft;
        [RegisterBinding(typeof(SpinningComponent), "spinRight")]
        public bool spinRight;
        [RegisterBinding(typeof(SpinningComponent), "startRots")]
        public quaternion startRots;
        [RegisterBinding(typeof(SpinningComponent), "fixedSpinAxis")]
        public bool fixedSpinAxis;

        public void Convert(Entity __entity, EntityManager __dstManager, global::GameObjectConversionSystem __conversionSystem)
        {
            var __data = new SpinningComponent();
            __data.spinPattern = spinPattern;
            __data.angle = angle;
            __data.speed = speed;
            __data.axis = axis;
            __data.timer = timer;
            __data.spinLeft = spinLeft;
            __data.spinRight = spinRight;
            __data.startRots = startRots;
            __data.fixedSpinAxis = fixedSpinAxis;
            __dstManager.AddComponentData(__entity, __data);
        }
    }
}
