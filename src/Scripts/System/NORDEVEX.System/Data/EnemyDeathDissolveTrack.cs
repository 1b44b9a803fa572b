/*
 * Per-entity float that the hybrid renderer writes into the material's _DissolveStartFrame shader
 * property.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_DissolveStartFrame", MaterialPropertyFormat.Float)]
    public struct EnemyDeathDissolveTrack : IComponentData
    {
        public float value;
    }
}
