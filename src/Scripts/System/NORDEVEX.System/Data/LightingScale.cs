/*
 * Per-entity float that the hybrid renderer writes into the material's _LightingScale shader
 * property.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_LightingScale", MaterialPropertyFormat.Float)]
    public struct LightingScaleComponent : IComponentData
    {
        public float Value;
    }
}
