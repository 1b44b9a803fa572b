/*
 * Per-entity float4 that the hybrid renderer writes into the material's _ColorValue shader
 * property.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_ColorValue", MaterialPropertyFormat.Float4)]
    public struct ColorValueComponent : IComponentData
    {
        public float4 Value;
    }
}
