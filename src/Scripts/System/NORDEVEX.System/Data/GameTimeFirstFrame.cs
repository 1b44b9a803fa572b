/*
 * Per-entity float that the hybrid renderer writes into the material's _gameTimeAtFirstFrame
 * shader property.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_gameTimeAtFirstFrame", MaterialPropertyFormat.Float)]
    public struct GameTimeFirstFrame : IComponentData
    {
        public float Value;
    }
}
