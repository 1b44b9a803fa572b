/*
 * Adds an AfterImageEmitterGradientComponent carrying the inspector's float4 to the converted
 * entity, with each of the four channels registered as its own binding.
 */
using System;
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using Unity.Collections;

[DisallowMultipleComponent]
public class AfterImageEmitterGradientComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
{
    [RegisterBinding(typeof(AfterImageEmitterGradientComponent), "Value.x", true)]
    [RegisterBinding(typeof(AfterImageEmitterGradientComponent), "Value.y", true)]
    [RegisterBinding(typeof(AfterImageEmitterGradientComponent), "Value.z", true)]
    [RegisterBinding(typeof(AfterImageEmitterGradientComponent), "Value.w", true)]
    public float4 Value;
    
    public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
    {
        // Runs once during GameObject-to-entity conversion, so later changes to this
        // MonoBehaviour's Value do not reach the entity.
        dstManager.AddComponentData(entity, new AfterImageEmitterGradientComponent() { Value = Value });
    }
}
