/*
 * Per-entity float that the hybrid renderer writes into the material's _displayValue shader
 * property.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_displayValue", MaterialPropertyFormat.Float)]
    public struct DisplayValue : IComponentData
    {
        public float Value;
    }
}
