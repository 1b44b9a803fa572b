/*
 * Per-entity float that the Hybrid Renderer feeds into the _Progress shader property.
 */
using Unity.Entities;
using Unity.Rendering;

namespace NORDEVEX.Rendering
{
    [GenerateAuthoringComponent]
    [MaterialProperty("_Progress", MaterialPropertyFormat.Float)]
    public struct Progress : IComponentData
    {
        public float Value;
    }
}
