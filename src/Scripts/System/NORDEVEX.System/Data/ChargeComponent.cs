/*
 * ECS component for a unit's charge: pattern, behaviour and line ID, source, target and direction,
 * delay, current rotation, forward and backward distance limits, contract distance, generic
 * parameters, a hero-prediction flag, and a state counter with a timer.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct ChargeComponent : IComponentData
    {
        public UnitChargePattern   chargePattern;
        public UnitChargeBehaviour chargeBehaviour;
        public ChargeLineID        chargeLineID;
        public float3              chargeSourcePosition;
        public float3              chargeTarget;
        public float3              chargeDirection;
        public float               delay;
        public quaternion          currentQuaternion;
        [Tooltip("Use For Enemy Spring Action : \n" +
                 "chargeDistance.x = Max distance charge forward \n" +
                 "chargeDistance.y = Max distance charge backward")]
        public float2 chargeDistance;
        public float contractDistance;
        public float4 parameters;
        public float4 additionalParameters;
        public bool   boolParameter;

        public bool isPredictHero;

        /// <summary>
        /// Plain int, so each state number means only what the code reading it decides.
        /// </summary>
        public int   state;
        public float timer;
    }
}
