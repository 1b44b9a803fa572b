/*
 * Bakes an indicator's look and timing into an IndicatorComponent on the converted entity. Convert
 * copies each Inspector value straight across: rotation, size, state, the time, transition and
 * delay values, and the ease types for appearing and disappearing. RegisterBinding links each
 * field to the component field of the same name.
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
    public class IndicatorComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(IndicatorComponent), nameof(IndicatorComponent.rotation))]
        public float rotation;
        /// <summary>
        /// offsetRotation is a UnityEngine Quaternion rather than a Unity.Mathematics type. Convert
        /// assigns it to the component's offsetRotation as is.
        /// </summary>
        [RegisterBinding(typeof(IndicatorComponent), nameof(IndicatorComponent.offsetRotation))]
        public Quaternion offsetRotation;
        [RegisterBinding(typeof(IndicatorComponent), nameof(IndicatorComponent.size))]
        public float size;
        /// <summary>
        /// The starting state and time are copied as authored, so the entity begins in whatever
        /// state the Inspector shows.
        /// </summary>
        [RegisterBinding(typeof(IndicatorComponent), nameof(IndicatorComponent.state))]
        public IndicatorStates state;
        [RegisterBinding(typeof(IndicatorComponent), nameof(IndicatorComponent.time))]
        public float time;
        [RegisterBinding(typeof(IndicatorComponent), nameof(IndicatorComponent.transitionTime))]
        public float transitionTime;
        [RegisterBinding(typeof(IndicatorComponent), nameof(IndicatorComponent.delayTime))]
        public float delayTime;
        [RegisterBinding(typeof(IndicatorComponent), nameof(IndicatorComponent.appearEase))]
        public InterporlationEases appearEase;
        [RegisterBinding(typeof(IndicatorComponent), nameof(IndicatorComponent.disappearEase))]
        public InterporlationEases disappearEase;


        /// <summary>
        /// No value is checked, so a transitionTime or delayTime of zero or below reaches the
        /// component unchanged.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = new IndicatorComponent
            {
                rotation = this.rotation,
                offsetRotation = this.offsetRotation,
                size = this.size,
                state = this.state,
                time = this.time,
                transitionTime = this.transitionTime,
                delayTime = this.delayTime,
                appearEase = this.appearEase,
                disappearEase = this.disappearEase
            };
            dstManager.AddComponentData(entity, component);
        }
    }
}
