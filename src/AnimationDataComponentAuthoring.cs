using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class AnimationDataComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
	{
				[RegisterBinding(typeof(AnimationDataComponent), nameof(AnimationDataComponent.animationDataRef))]
		public BlobAssetReference<AnimationDataDesc> animationDataRef;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			AnimationDataComponent __component = new AnimationDataComponent();
						__component.animationDataRef = animationDataRef;
			__dstManager.AddComponentData(__entity, __component);
		}
	}
}
