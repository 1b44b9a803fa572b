/*
 * ECS component holding a Y value and a speed.
 */
using Unity.Entities;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct SpinningYComponent : IComponentData
    {
        public float y;
        public float speed;
    }
}
