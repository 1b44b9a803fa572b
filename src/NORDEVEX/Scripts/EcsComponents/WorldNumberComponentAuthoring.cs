/*
 * Converts authored world-number settings into a WorldNumberComponent: start point, type, scale, a
 * planar direction, movement amounts, phase durations and four StreamAnimationType choices.
 * Convert copies each field verbatim and adds the component once.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class WorldNumberComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        /// <summary>
        /// startPoint is copied from the Inspector, not from the GameObject's transform; left
        /// untouched, it is (0, 0, 0).
        /// </summary>
        [RegisterBinding(typeof(WorldNumberComponent), "startPoint.x", true)]
        [RegisterBinding(typeof(WorldNumberComponent), "startPoint.y", true)]
        [RegisterBinding(typeof(WorldNumberComponent), "startPoint.z", true)]
        public float3 startPoint;

        [RegisterBinding(typeof(WorldNumberComponent), "type")]
        public WorldNumberID type;

        [RegisterBinding(typeof(WorldNumberComponent), "movementDuration")]
        public float movementDuration;

        [RegisterBinding(typeof(WorldNumberComponent), "scale")]
        public float scale;

        /// <summary>
        /// direction is a float2, so only x and y are bound and copied; there is no z lane.
        /// </summary>
        [RegisterBinding(typeof(WorldNumberComponent), "direction.x", true)]
        [RegisterBinding(typeof(WorldNumberComponent), "direction.y", true)]
        public float2 direction;

        [RegisterBinding(typeof(WorldNumberComponent), "movementY")]
        public float movementY;

        [RegisterBinding(typeof(WorldNumberComponent), "movementXZ")]
        public float movementXZ;

        /// <summary>
        /// movementDuration, appearDuration and disappearDuration are independent floats. Convert
        /// does not require appear plus disappear to fit within movementDuration, so values of 1
        /// and 1 against 0.5 are kept as authored.
        /// </summary>
        [RegisterBinding(typeof(WorldNumberComponent), "appearDuration")]
        public float appearDuration;

        [RegisterBinding(typeof(WorldNumberComponent), "disappearDuration")]
        public float disappearDuration;

        /// <summary>
        /// The four StreamAnimationType fields are enums that Unity stores by numeric value, and
        /// they are copied unchanged.
        /// </summary>
        [RegisterBinding(typeof(WorldNumberComponent), "appearStream")]
        public StreamAnimationType appearStream;

        [RegisterBinding(typeof(WorldNumberComponent), "disappearStream")]
        public StreamAnimationType disappearStream;

        [RegisterBinding(typeof(WorldNumberComponent), "movementStreamY")]
        public StreamAnimationType movementStreamY;

        [RegisterBinding(typeof(WorldNumberComponent), "movementStreamXZ")]
        public StreamAnimationType movementStreamXZ;


        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var itemData = new WorldNumberComponent();

            itemData.startPoint = startPoint;
            itemData.type = type;
            itemData.movementDuration = movementDuration;
            itemData.scale = scale;
            itemData.direction = direction;
            itemData.movementY = movementY;
            itemData.movementXZ = movementXZ;
            itemData.appearDuration = appearDuration;
            itemData.disappearDuration = disappearDuration;
            itemData.appearStream = appearStream;
            itemData.disappearStream = disappearStream;
            itemData.movementStreamY = movementStreamY;
            itemData.movementStreamXZ = movementStreamXZ;

            dstManager.AddComponentData(entity, itemData);
        }
    }
}
