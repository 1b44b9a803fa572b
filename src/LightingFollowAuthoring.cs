/*
 * Copies a target position and a disable flag into a LightingFollow component on the converted
 * entity during GameObject conversion. RegisterBinding links each field to its namesake.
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
    public class LightingFollowAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        /// <summary>
        /// target is an authored fixed point, bound per element by path strings. It is not read
        /// from any other object's transform here.
        /// </summary>
        [RegisterBinding(typeof(LightingFollow), "target.x", true)]
        [RegisterBinding(typeof(LightingFollow), "target.y", true)]
        [RegisterBinding(typeof(LightingFollow), "target.z", true)]
        public float3 target;
        [RegisterBinding(typeof(LightingFollow), nameof(LightingFollow.disable))]
        public bool disable;



        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = new LightingFollow
            {
                target = this.target,
                disable = this.disable
            };
            dstManager.AddComponentData(entity, component);
        }
    }
}
