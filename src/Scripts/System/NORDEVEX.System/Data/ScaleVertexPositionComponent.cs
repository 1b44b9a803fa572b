/*
 * Per-entity float2 that the hybrid renderer writes into the material's _ScaleVertexPosition
 * shader property.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_ScaleVertexPosition", MaterialPropertyFormat.Float2)]
    public struct ScaleVertexPositionComponent : IComponentData
    {
        public float2 Value;
    }
}
