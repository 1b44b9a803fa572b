using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;

namespace NORDEVEX
{
    /// <summary>
    /// MaterialProperty binds Value to the shader property _HybridScaleVector for each instance.
    /// The name must match the shader, and the field must stay a float4 to fit Float4.
    /// </summary>
    [GenerateAuthoringComponent]
    [MaterialProperty("_HybridScaleVector", MaterialPropertyFormat.Float4)]
    public struct HybridScaleVector : IComponentData
    {
        public float4 Value;
    }

    /// <summary>
    /// Using for changing position, scaleZ in hybrid shader
    /// used for elite attack indicator (beam circle)
    /// </summary>
    [GenerateAuthoringComponent]
    public struct HybridScaleVectorHelper : IComponentData
    {
        public bool changable;
        public float posY;
        public float currentScaleZ;
        public float distanceInitial;
        public float3 targetPosition;
    }
}
