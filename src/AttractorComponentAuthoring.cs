/*
 * Converts a GameObject's inspector settings into an ECS entity that carries one
 * AttractorComponent. During conversion Unity calls Convert, which starts from a zeroed struct,
 * copies every serialized field across under the same name and adds the result to the entity. The
 * RegisterBinding attributes tie each authoring field, or each element of a vector field, to a
 * component field path given as a string, so those strings must be updated if either side is
 * renamed.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using Unity.Rendering;

namespace NORDEVEX
{
    /// <summary>
    /// DisallowMultipleComponent allows only one instance of this authoring class per GameObject,
    /// so each converted entity gets its AttractorComponent from a single source.
    /// </summary>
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
        /// <summary>
        /// A float3 gets one binding per element, flagged true, rather than one for the whole
        /// vector; origin (1, 2, 3) is bound as origin.x = 1, origin.y = 2 and origin.z = 3.
        /// </summary>
        [RegisterBinding(typeof(AttractorComponent), "origin.x", true)]
        [RegisterBinding(typeof(AttractorComponent), "origin.y", true)]
        [RegisterBinding(typeof(AttractorComponent), "origin.z", true)]
        public float3 origin;
        /// <summary>
        /// The quaternion is bound through a single path with no per-element entries, unlike the
        /// float3 fields.
        /// </summary>
        [RegisterBinding(typeof(AttractorComponent), "rotation")]
        public quaternion rotation;
        [RegisterBinding(typeof(AttractorComponent), "streamId")]
        public short streamId;
        /// <summary>
        /// Each binding names its element, so listing z before x does not change which authoring
        /// value maps to which component element.
        /// </summary>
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

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            // default() zeroes the struct, so any AttractorComponent member not assigned below
            // starts at its zero value.
            var component = default(AttractorComponent);
            component.attractorType = attractorType;
            component.appearAnimationType = appearAnimationType;
            component.idleAnimationType = idleAnimationType;
            component.subID = subID;
            component.attracted = attracted;
            component.attractDistance = attractDistance;
            component.useComponentDistance = useComponentDistance;
            component.speed = speed;
            component.bonus = bonus;
            component.origin = origin;
            component.rotation = rotation;
            component.streamId = streamId;
            component.animationParams = animationParams;
            component.displayFrame = displayFrame;
            component.attractAnimation = attractAnimation;
            component.targetScale = targetScale;
            component.additionParameters = additionParameters;
            // The struct is passed by value, so later edits to these authoring fields do not
            // change the entity's copy.
            dstManager.AddComponentData(entity, component);
        }
    }
}
