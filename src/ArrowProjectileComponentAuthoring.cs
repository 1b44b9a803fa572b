/*
 * Converts this GameObject into an entity carrying an ArrowProjectileComponent whose single
 * hasEmitted flag is copied from the inspector, so a prefab can start with the flag already set.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class ArrowProjectileComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
	{
				[RegisterBinding(typeof(ArrowProjectileComponent), nameof(ArrowProjectileComponent.hasEmitted))]
		public bool hasEmitted;

		public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
		{
			ArrowProjectileComponent component = new ArrowProjectileComponent();
			component.hasEmitted = hasEmitted;
			dstManager.AddComponentData(entity, component);
		}
	}
}
