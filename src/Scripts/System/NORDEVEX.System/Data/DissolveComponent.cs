/*
 * Per-entity float that the hybrid renderer writes into the material's _Dissolve shader property.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_Dissolve", MaterialPropertyFormat.Float)]
    public struct DissolveComponent : IComponentData
    {
        public float Value;
    }
}
