using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using Unity.Rendering;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class AttractorComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(AttractorComponent), "attractorType")]
		public AttractorType attractorType;
        [RegisterBinding(typeof(AttractorComponent), "appearAnimationType")]
        public StreamAnimationType appearAnimationType;
        [RegisterBinding(typeof(AttractorComponent), "idleAnimationType")]
        public StreamAnimationType idleAnimationType;
        [RegisterBinding(typeof(AttractorComponent), "subID")]
        public int subID;
        [RegisterBinding(typeof(AttractorComponent), "attracted")]
        public bool attracted;
        [RegisterBinding(typeof(AttractorComponent), "attractDistance")]
        public float attractDistance;
        [RegisterBinding(typeof(AttractorComponent), "useComponentDistance")]
        public bool useComponentDistance;
        [RegisterBinding(typeof(AttractorComponent), "speed")]
        public float speed;
        [RegisterBinding(typeof(AttractorComponent), "bonus")]
        public float bonus;
        [RegisterBinding(typeof(AttractorComponent), "origin.x", true)]
        [RegisterBinding(typeof(AttractorComponent), "origin.y", true)]
        [RegisterBinding(typeof(AttractorComponent), "origin.z", true)]
        public float3 origin;
        [RegisterBinding(typeof(AttractorComponent), "rotation")]
        public quaternion rotation;
        [RegisterBinding(typeof(AttractorComponent), "streamId")]
        public short streamId;
        [RegisterBinding(typeof(AttractorComponent), "animationParams.z", true)]
        [RegisterBinding(typeof(AttractorComponent), "animationParams.y", true)]
        [RegisterBinding(typeof(AttractorComponent), "animationParams.x", true)]
        public float3 animationParams;
        [RegisterBinding(typeof(AttractorComponent), "displayFrame")]
        public float displayFrame;
        [RegisterBinding(typeof(AttractorComponent), "attractAnimation")]
        public bool attractAnimation;
        [RegisterBinding(typeof(AttractorComponent), "targetScale")]
        public float targetScale;
        [RegisterBinding(typeof(AttractorComponent), "additionParameters.x", true)]
        [RegisterBinding(typeof(AttractorComponent), "additionParameters.y", true)]
        [RegisterBinding(typeof(AttractorComponent), "additionParameters.z", true)]
        public float3 additionParameters;

        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            var temp = default(AttractorComponent);
            temp.attractorType = attractorType;
            temp.appearAnimationType = appearAnimationType;
            temp.idleAnimationType = idleAnimationType;
            temp.subID = subID;
            temp.attracted = attracted;
            temp.attractDistance = attractDistance;
            temp.useComponentDistance = useComponentDistance;
            temp.speed = speed;
            temp.bonus = bonus;
            temp.origin = origin;
            temp.rotation = rotation;
            temp.streamId = streamId;
            temp.animationParams = animationParams;
            temp.displayFrame = displayFrame;
            temp.attractAnimation = attractAnimation;
            temp.targetScale = targetScale;
            temp.additionParameters = additionParameters;
            __dstManager.AddComponentData(__entity, temp);
        }
    }
}
