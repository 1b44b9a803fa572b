/*
 * Per-entity float4 that the hybrid renderer writes into the material's _AlbedoColor shader
 * property.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_AlbedoColor", MaterialPropertyFormat.Float4)]
    public struct AlbedoColorComponent : IComponentData
    {
        public float4 Value;
    }
}
