/*
 * Per-entity float that the hybrid renderer writes into the material's _playbackSpeedMultiplier
 * shader property.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_playbackSpeedMultiplier", MaterialPropertyFormat.Float)]
    public struct PlayBackSpeed : IComponentData
    {
        public float Value;
    }
}
