/*
 * ECS component pairing a buff domain type with a radius; the generated authoring component lets
 * both be set in the editor.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct BuffDomainComponent : IComponentData
    {
        public BuffDomainType buffType;
        public float radius;
    }
}
