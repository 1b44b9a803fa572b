/*
 * Per-entity float that the hybrid renderer writes into the material's _displayFrame shader
 * property.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_displayFrame", MaterialPropertyFormat.Float)]
    public struct DisplayFrame : IComponentData
    {
        public float Value;
    }
}
