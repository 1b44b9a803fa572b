/*
 * Converts this GameObject into an entity that holds one AnimationDataComponent. The inspector's
 * blob asset reference is copied into it unchanged, so both refer to the same blob.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class AnimationDataComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
	{
				[RegisterBinding(typeof(AnimationDataComponent), nameof(AnimationDataComponent.animationDataRef))]
		public BlobAssetReference<AnimationDataDesc> animationDataRef;

		public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
		{
			AnimationDataComponent component = new AnimationDataComponent();
			component.animationDataRef = animationDataRef;
			dstManager.AddComponentData(entity, component);
		}
	}
}
