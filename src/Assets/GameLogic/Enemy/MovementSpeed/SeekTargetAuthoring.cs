using Unity.Entities;
using NORDEVEX;

namespace NORDEVEX
{
    [UnityEngine.DisallowMultipleComponent]
    public class SeekTargetAuthoring : UnityEngine.MonoBehaviour, IConvertGameObjectToEntity
    {
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "speed")]
        public float speed;
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "defaultSpeed")]
        public float defaultSpeed;
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "rotationSpeed")]
        public float rotationSpeed;
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "keepDistance")]
        public float keepDistance;
        [Unity.Entities.RegisterBinding(typeof(SeekTarget), "wanderingBehavior")]
        public WanderingBehavior wanderingBehavior;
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

        public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
        {
            var __data = new SeekTarget();
            __data.speed = speed;
            __data.defaultSpeed = defaultSpeed;
            __data.rotationSpeed = rotationSpeed;
            __data.keepDistance = keepDistance;
            __data.wanderingBehavior = wanderingBehavior;
            __data.wanderingActivationDistance = wanderingActivationDistance;
            __data.wanderingBreakDistance = wanderingBreakDistance;
            __data.wanderingRadius = wanderingRadius;
            __data.keepDistanceBehavior = keepDistanceBehavior;
            __data.wanderingTimer = wanderingTimer;
            __data.seekOtherTarget = seekOtherTarget;
            __data.directionOffsetAngle = directionOffsetAngle;
            __data.directionOffsetDampingDistance = directionOffsetDampingDistance;
            __data.seekLocation = seekLocation;
            __data.seekOtherTargetTimeout = seekOtherTargetTimeout;
            __data.currentDirection = currentDirection;
            __data.distToHero = distToHero;
            __dstManager.AddComponentData(__entity, __data);
        }
    }
}
