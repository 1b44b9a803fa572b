using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using Unity.Entities.Hybrid.Internal;
using System.Collections.Generic;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class AttackIndicatorComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity, IDeclareReferencedPrefabs
	{
				[RegisterBinding(typeof(AttackIndicatorComponent), nameof(AttackIndicatorComponent.radius))]
		public float radius;
		[RegisterBinding(typeof(AttackIndicatorComponent), nameof(AttackIndicatorComponent.size) + ".x", true)]
		[RegisterBinding(typeof(AttackIndicatorComponent), nameof(AttackIndicatorComponent.size) + ".y", true)]
		public float2 size;
		[RegisterBinding(typeof(AttackIndicatorComponent), nameof(AttackIndicatorComponent.useTrackingEntity))]
		public bool useTrackingEntity;
		public GameObject trackingEntity;
		[RegisterBinding(typeof(AttackIndicatorComponent), nameof(AttackIndicatorComponent.fadeInDuration))]
		public float fadeInDuration;
		[RegisterBinding(typeof(AttackIndicatorComponent), nameof(AttackIndicatorComponent.fadeOutDuration))]
		public float fadeOutDuration;
		[RegisterBinding(typeof(AttackIndicatorComponent), nameof(AttackIndicatorComponent.useTargetFrame))]
		public bool useTargetFrame;
		[RegisterBinding(typeof(AttackIndicatorComponent), nameof(AttackIndicatorComponent.targetFrame))]
		public float targetFrame;
		[RegisterBinding(typeof(AttackIndicatorComponent), nameof(AttackIndicatorComponent.targetTrackDuration))]
		public float targetTrackDuration;
		[RegisterBinding(typeof(AttackIndicatorComponent), nameof(AttackIndicatorComponent.targetLockDuration))]
		public float targetLockDuration;
		[RegisterBinding(typeof(AttackIndicatorComponent), nameof(AttackIndicatorComponent.timer))]
		public float timer;
		[RegisterBinding(typeof(AttackIndicatorComponent), nameof(AttackIndicatorComponent.fadeTimer))]
		public float fadeTimer;
		[RegisterBinding(typeof(AttackIndicatorComponent), nameof(AttackIndicatorComponent.clean))]
		public bool clean;
		[RegisterBinding(typeof(AttackIndicatorComponent), nameof(AttackIndicatorComponent.indicatorType))]
		public AttackIndicatorComponent.IndicatorType indicatorType;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			AttackIndicatorComponent __component = new AttackIndicatorComponent();
						__component.radius = radius;
			__component.size = size;
			__component.useTrackingEntity = useTrackingEntity;
			__component.trackingEntity = __conversionSystem.GetPrimaryEntity(trackingEntity);
			__component.fadeInDuration = fadeInDuration;
			__component.fadeOutDuration = fadeOutDuration;
			__component.useTargetFrame = useTargetFrame;
			__component.targetFrame = targetFrame;
			__component.targetTrackDuration = targetTrackDuration;
			__component.targetLockDuration = targetLockDuration;
			__component.timer = timer;
			__component.fadeTimer = fadeTimer;
			__component.clean = clean;
			__component.indicatorType = indicatorType;
			__dstManager.AddComponentData(__entity, __component);
		}
		public void DeclareReferencedPrefabs(List<GameObject> __referencedPrefabs)
		{
			GeneratedAuthoringComponentImplementation.AddReferencedPrefab(__referencedPrefabs, trackingEntity);
		}
	}
}
