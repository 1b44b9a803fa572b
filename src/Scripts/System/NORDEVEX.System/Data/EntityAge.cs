/*
 * Per-entity float that the hybrid renderer writes into the material's _EntityAge shader property.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_EntityAge", MaterialPropertyFormat.Float)]
    public struct EntityAge : IComponentData
    {
        public float Value;
    }
}
