/*
 * ECS component holding a reference to a shared animation-data blob asset.
 */
using Unity.Entities;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct AnimationDataComponent : IComponentData
    {
        public BlobAssetReference<AnimationDataDesc> animationDataRef;
    }
}
