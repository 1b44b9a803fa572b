/*
 * Per-entity float that the hybrid renderer writes into the material's _NumberValue shader
 * property.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_NumberValue", MaterialPropertyFormat.Float)]
    public struct NumberValueComponent : IComponentData
    {
        public float Value;
    }
}
