/*
 * ECS component for an indicator whose state is Appear, Waiting or Disappear. It holds rotation,
 * offset rotation, size, elapsed, transition and delay times, and separate appear and disappear
 * eases.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct IndicatorComponent : IComponentData
    {
        public float rotation;
        /// <summary>
        /// Uses UnityEngine.Quaternion, not the Unity.Mathematics quaternion found in the other
        /// components.
        /// </summary>
        public Quaternion offsetRotation;
        public float size;
        public IndicatorStates state;
        public float time;
        public float transitionTime;
        public float delayTime;
        public InterporlationEases appearEase;
        public InterporlationEases disappearEase;
    }
    public enum IndicatorStates
    {
        Appear,
        Waiting,
        Disappear
    }
}
