/*
 * Converts an inspector-configured charge setup into a ChargeComponent on the converted entity.
 * Convert zero-initializes the struct, copies all sixteen authoring fields by name and adds the
 * component in one call. RegisterBinding maps scalar, typed and quaternion fields through a single
 * path each and float2, float3 and float4 fields through one path per element, so renaming either
 * side means updating the path strings.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using Unity.Rendering;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class ChargeComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(ChargeComponent), "chargePattern")]
        public UnitChargePattern chargePattern;
        [RegisterBinding(typeof(ChargeComponent), "chargeBehaviour")]
        public UnitChargeBehaviour chargeBehaviour;
        [RegisterBinding(typeof(ChargeComponent), "chargeLineID")]
        public ChargeLineID chargeLineID;
        /// <summary>
        /// chargeSourcePosition, chargeTarget and chargeDirection each get three element bindings;
        /// chargeTarget (4, 0, -2) maps to chargeTarget.x = 4, chargeTarget.y = 0 and
        /// chargeTarget.z = -2.
        /// </summary>
        [RegisterBinding(typeof(ChargeComponent), "chargeSourcePosition.x", true)]
        [RegisterBinding(typeof(ChargeComponent), "chargeSourcePosition.y", true)]
        [RegisterBinding(typeof(ChargeComponent), "chargeSourcePosition.z", true)]
        public float3 chargeSourcePosition;
        [RegisterBinding(typeof(ChargeComponent), "chargeTarget.x", true)]
        [RegisterBinding(typeof(ChargeComponent), "chargeTarget.y", true)]
        [RegisterBinding(typeof(ChargeComponent), "chargeTarget.z", true)]
        public float3 chargeTarget;
        /// <summary>
        /// The attributes are listed x, z, y, but each binding names its element, so the mapping is
        /// the same as for the other float3 fields.
        /// </summary>
        [RegisterBinding(typeof(ChargeComponent), "chargeDirection.x", true)]
        [RegisterBinding(typeof(ChargeComponent), "chargeDirection.z", true)]
        [RegisterBinding(typeof(ChargeComponent), "chargeDirection.y", true)]
        public float3 chargeDirection;
        [RegisterBinding(typeof(ChargeComponent), "delay")]
        public float delay;
        [RegisterBinding(typeof(ChargeComponent), "currentQuaternion")]
        public quaternion currentQuaternion;
        /// <summary>
        /// chargeDistance is a float2, so only x and y are bound.
        /// </summary>
        [RegisterBinding(typeof(ChargeComponent), "chargeDistance.x", true)]
        [RegisterBinding(typeof(ChargeComponent), "chargeDistance.y", true)]
        public float2 chargeDistance;
        [RegisterBinding(typeof(ChargeComponent), "contractDistance")]
        public float contractDistance;
        /// <summary>
        /// The bindings run from w down to x; all four elements of parameters are bound whatever
        /// the order.
        /// </summary>
        [RegisterBinding(typeof(ChargeComponent), "parameters.w", true)]
        [RegisterBinding(typeof(ChargeComponent), "parameters.y", true)]
        [RegisterBinding(typeof(ChargeComponent), "parameters.z", true)]
        [RegisterBinding(typeof(ChargeComponent), "parameters.x", true)]
        public float4 parameters;
        [RegisterBinding(typeof(ChargeComponent), "additionalParameters.w", true)]
        [RegisterBinding(typeof(ChargeComponent), "additionalParameters.z", true)]
        [RegisterBinding(typeof(ChargeComponent), "additionalParameters.y", true)]
        [RegisterBinding(typeof(ChargeComponent), "additionalParameters.x", true)]
        public float4 additionalParameters;
        [RegisterBinding(typeof(ChargeComponent), "boolParameter")]
        public bool boolParameter;
        [RegisterBinding(typeof(ChargeComponent), "isPredictHero")]
        public bool isPredictHero;
        /// <summary>
        /// state is a plain int copied unchanged, and no range is enforced here.
        /// </summary>
        [RegisterBinding(typeof(ChargeComponent), "state")]
        public int state;
        [RegisterBinding(typeof(ChargeComponent), "timer")]
        public float timer;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            // default() zeroes the struct before copying, so members not assigned below start at
            // zero.
            var component = default(ChargeComponent);
            component.chargePattern = chargePattern;
            component.chargeBehaviour = chargeBehaviour;
            component.chargeLineID = chargeLineID;
            component.chargeSourcePosition = chargeSourcePosition;
            component.chargeTarget = chargeTarget;
            component.chargeDirection = chargeDirection;
            component.delay = delay;
            // currentQuaternion is copied as authored, with no normalization step.
            component.currentQuaternion = currentQuaternion;
            component.chargeDistance = chargeDistance;
            component.contractDistance = contractDistance;
            component.parameters = parameters;
            component.additionalParameters = additionalParameters;
            component.boolParameter = boolParameter;
            component.isPredictHero = isPredictHero;
            component.state = state;
            component.timer = timer;
            // The struct is passed by value, so later changes to this MonoBehaviour do not reach
            // the entity.
            dstManager.AddComponentData(entity, component);
        }
    }
}
