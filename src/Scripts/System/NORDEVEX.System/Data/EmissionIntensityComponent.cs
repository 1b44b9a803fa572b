/*
 * Per-entity float that the hybrid renderer writes into the material's _EmissionIntensity shader
 * property.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_EmissionIntensity", MaterialPropertyFormat.Float)]
    public struct EmissionIntensityComponent : IComponentData
    {
        public float Value;
    }
}
