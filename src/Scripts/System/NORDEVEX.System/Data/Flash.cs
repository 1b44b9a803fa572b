/*
 * Per-entity float that the hybrid renderer writes into the material's _Flash shader property.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_Flash", MaterialPropertyFormat.Float)]
    public struct Flash : IComponentData
    {
        public float Value;
    }
}
