using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class ArrowProjectileComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
	{
				[RegisterBinding(typeof(ArrowProjectileComponent), nameof(ArrowProjectileComponent.hasEmitted))]
		public bool hasEmitted;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			ArrowProjectileComponent __component = new ArrowProjectileComponent();
						__component.hasEmitted = hasEmitted;
			__dstManager.AddComponentData(__entity, __component);
		}
	}
}
