/*
 * Converts a GameObject's curved projectile settings into a CurvedProjectileComponent. Convert
 * copies the eight inspector fields into a zeroed struct and adds it to the entity, and
 * RegisterBinding links each field, or each vector element, to the component field of the same
 * name.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using Unity.Rendering;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class CurvedProjectileComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(CurvedProjectileComponent), "speed")]
        public float speed;
        [RegisterBinding(typeof(CurvedProjectileComponent), "area")]
        public float area;
        /// <summary>
        /// t is copied from the inspector, so a nonzero authored value becomes the entity's
        /// starting t.
        /// </summary>
        [RegisterBinding(typeof(CurvedProjectileComponent), "t")]
        public float t;
        /// <summary>
        /// This rotation is a single float, unlike the quaternion rotation in
        /// AttractorComponentAuthoring, so it takes one binding.
        /// </summary>
        [RegisterBinding(typeof(CurvedProjectileComponent), "rotation")]
        public float rotation;
        [RegisterBinding(typeof(CurvedProjectileComponent), "direction.z", true)]
        [RegisterBinding(typeof(CurvedProjectileComponent), "direction.y", true)]
        [RegisterBinding(typeof(CurvedProjectileComponent), "direction.x", true)]
        public float3 direction;
        [RegisterBinding(typeof(CurvedProjectileComponent), "side")]
        public float side;
        [RegisterBinding(typeof(CurvedProjectileComponent), "curvedPattern")]
        public CurvedPattern curvedPattern;
        /// <summary>
        /// startPos is bound in z, y, x order, but each path names its element, so a start of (1,
        /// 0, 3) still maps to startPos.x = 1 and startPos.z = 3.
        /// </summary>
        [RegisterBinding(typeof(CurvedProjectileComponent), "startPos.z", true)]
        [RegisterBinding(typeof(CurvedProjectileComponent), "startPos.y", true)]
        [RegisterBinding(typeof(CurvedProjectileComponent), "startPos.x", true)]
        public float3 startPos;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = default(CurvedProjectileComponent);
            component.speed = speed;
            component.area = area;
            component.t = t;
            component.rotation = rotation;
            component.direction = direction;
            component.side = side;
            component.curvedPattern = curvedPattern;
            component.startPos = startPos;
            dstManager.AddComponentData(entity, component);
        }
    }
}
