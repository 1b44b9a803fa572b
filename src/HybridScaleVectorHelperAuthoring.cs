/*
 * Bakes the authored scale and position helper values into a HybridScaleVectorHelper component
 * when the GameObject is converted to an entity. Convert copies the flag, the Y position, the
 * current Z scale, the initial distance and the target position without change. RegisterBinding
 * ties each field to the component field of the same name.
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
    public class HybridScaleVectorHelperAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(HybridScaleVectorHelper), nameof(HybridScaleVectorHelper.changable))]
        public bool changable;
        [RegisterBinding(typeof(HybridScaleVectorHelper), nameof(HybridScaleVectorHelper.posY))]
        public float posY;
        [RegisterBinding(typeof(HybridScaleVectorHelper), nameof(HybridScaleVectorHelper.currentScaleZ))]
        public float currentScaleZ;
        [RegisterBinding(typeof(HybridScaleVectorHelper), nameof(HybridScaleVectorHelper.distanceInitial))]
        public float distanceInitial;
        /// <summary>
        /// targetPosition is bound one element at a time by path strings, which the compiler does
        /// not check against the component. It is an authored fixed value, not read from any
        /// transform here.
        /// </summary>
        [RegisterBinding(typeof(HybridScaleVectorHelper), "targetPosition.x", true)]
        [RegisterBinding(typeof(HybridScaleVectorHelper), "targetPosition.y", true)]
        [RegisterBinding(typeof(HybridScaleVectorHelper), "targetPosition.z", true)]
        public float3 targetPosition;





        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = new HybridScaleVectorHelper
            {
                changable = this.changable,
                posY = this.posY,
                currentScaleZ = this.currentScaleZ,
                distanceInitial = this.distanceInitial,
                targetPosition = this.targetPosition
            };
            dstManager.AddComponentData(entity, component);
        }
    }
}
