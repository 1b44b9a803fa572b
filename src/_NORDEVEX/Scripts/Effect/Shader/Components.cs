/*
 * Declares two single-float ECS components, each of which the Hybrid Renderer copies per entity
 * into the float shader property named in its MaterialProperty attribute.
 */
using NORDEVEX.Rendering;
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_ThicknessScale", MaterialPropertyFormat.Float)]
    public struct ThicknessScale : IComponentData
    {
        public float Value;
    }

    [GenerateAuthoringComponent]
    [MaterialProperty("_ThrowValue", MaterialPropertyFormat.Float)]
    public struct ThrowComponent : IComponentData
    {
        public float Value;
    }
}
