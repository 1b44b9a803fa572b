/*
 * Per-entity trail data that the authoring attribute lets you set on a GameObject before
 * conversion.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct TrailComponent : IComponentData
    {
        public float    progressOverDistance;
        public float    progressMaximum;
        public bool     initialized;
        public float3   prevPosition;
    }  
}
