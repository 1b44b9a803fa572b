/*
 * Builds a SeekTarget component from Inspector settings when the GameObject is converted to an
 * entity. The fields cover speeds, a distance to keep, wandering and keep-distance behaviour
 * choices, direction offset settings, a seek location and a timeout. They also include values such
 * as currentDirection and distToHero, which are copied in as their starting state. Convert fills a
 * new SeekTarget field by field and adds it in one call. Each authoring field carries a binding
 * attribute that names the SeekTarget field it maps to.
 */
using Unity.Entities;
using NORDEVEX;

namespace NORDEVEX
{
    [UnityEngine.DisallowMultipleComponent]
    public class SeekTargetAuthoring : UnityEngine.MonoBehaviour, IConvertGameObjectToEntity
    {
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "speed")]
        public float speed;
        /// <summary>
        /// speed and defaultSpeed are authored separately. Convert copies both and never derives
        /// one from the other.
        /// </summary>
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "defaultSpeed")]
        public float defaultSpeed;
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "rotationSpeed")]
        public float rotationSpeed;
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "keepDistance")]
        public float keepDistance;
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "wanderingBehavior")]
        public WanderingBehavior wanderingBehavior;
        /// <summary>
        /// The three wandering distances are bytes, so the Inspector accepts only whole numbers
        /// from 0 to 255. A value such as 12.5 or 300 cannot be authored here.
        /// </summary>
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "wanderingActivationDistance")]
        public byte wanderingActivationDistance;
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "wanderingBreakDistance")]
        public byte wanderingBreakDistance;
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "wanderingRadius")]
        public byte wanderingRadius;
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "keepDistanceBehavior")]
        public KeepDistanceBehavior keepDistanceBehavior;
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "wanderingTimer")]
        public float wanderingTimer;
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "seekOtherTarget")]
        public bool seekOtherTarget;
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "directionOffsetAngle")]
        public float directionOffsetAngle;
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "directionOffsetDampingDistance")]
        public float directionOffsetDampingDistance;
        /// <summary>
        /// The type is written as Unity.Mathematics.float3 because this file does not import that
        /// namespace. Each axis gets its own binding entry.
        /// </summary>
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "seekLocation.x", true)]
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "seekLocation.y", true)]
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "seekLocation.z", true)]
        public Unity.Mathematics.float3 seekLocation;
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "seekOtherTargetTimeout")]
        public float seekOtherTargetTimeout;
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "currentDirection.x", true)]
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "currentDirection.y", true)]
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "currentDirection.z", true)]
        public Unity.Mathematics.float3 currentDirection;
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "distToHero")]
        public float distToHero;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var data = new SeekTarget();
            data.speed = speed;
            data.defaultSpeed = defaultSpeed;
            data.rotationSpeed = rotationSpeed;
            data.keepDistance = keepDistance;
            data.wanderingBehavior = wanderingBehavior;
            data.wanderingActivationDistance = wanderingActivationDistance;
            data.wanderingBreakDistance = wanderingBreakDistance;
            data.wanderingRadius = wanderingRadius;
            data.keepDistanceBehavior = keepDistanceBehavior;
            data.wanderingTimer = wanderingTimer;
            data.seekOtherTarget = seekOtherTarget;
            data.directionOffsetAngle = directionOffsetAngle;
            data.directionOffsetDampingDistance = directionOffsetDampingDistance;
            data.seekLocation = seekLocation;
            data.seekOtherTargetTimeout = seekOtherTargetTimeout;
            data.currentDirection = currentDirection;
            data.distToHero = distToHero;
            // All seventeen authored values are set before this single call, so SeekTarget is
            // added fully filled in.
            dstManager.AddComponentData(entity, data);
        }
    }
}
