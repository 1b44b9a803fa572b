/*
 * Per-entity float that the hybrid renderer writes into the material's _ShowSign shader property.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_ShowSign", MaterialPropertyFormat.Float)]
    public struct ShowSignComponent : IComponentData
    {
        public float Value;
    }
}
