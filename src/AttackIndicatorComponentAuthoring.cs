/*
 * Converts an attack-indicator GameObject into an entity with one AttackIndicatorComponent,
 * copying its sizes, fade durations, target timing and timers unchanged. trackingEntity is the
 * only GameObject reference. DeclareReferencedPrefabs puts it into the conversion, and Convert
 * resolves it to its entity with GetPrimaryEntity; the lookup finds a match only because the
 * declaration lists it.
 */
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
		/// <summary>
		/// useTrackingEntity and trackingEntity are handled independently, and the tracked entity
		/// is resolved even when the flag is false.
		/// </summary>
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
		/// <summary>
		/// timer and fadeTimer are copied as authored, so their inspector values become the
		/// entity's starting values and nothing here resets them.
		/// </summary>
		[RegisterBinding(typeof(AttackIndicatorComponent), nameof(AttackIndicatorComponent.timer))]
		public float timer;
		[RegisterBinding(typeof(AttackIndicatorComponent), nameof(AttackIndicatorComponent.fadeTimer))]
		public float fadeTimer;
		[RegisterBinding(typeof(AttackIndicatorComponent), nameof(AttackIndicatorComponent.clean))]
		public bool clean;
		/// <summary>
		/// indicatorType uses the enum nested in AttackIndicatorComponent, so the inspector offers
		/// exactly that enum's values.
		/// </summary>
		[RegisterBinding(typeof(AttackIndicatorComponent), nameof(AttackIndicatorComponent.indicatorType))]
		public AttackIndicatorComponent.IndicatorType indicatorType;

		public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
		{
			AttackIndicatorComponent component = new AttackIndicatorComponent();
			component.radius = radius;
			component.size = size;
			component.useTrackingEntity = useTrackingEntity;
			// Looks up the entity converted from trackingEntity. This relies on
			// DeclareReferencedPrefabs below having added the GameObject to the conversion.
			component.trackingEntity = conversionSystem.GetPrimaryEntity(trackingEntity);
			component.fadeInDuration = fadeInDuration;
			component.fadeOutDuration = fadeOutDuration;
			component.useTargetFrame = useTargetFrame;
			component.targetFrame = targetFrame;
			component.targetTrackDuration = targetTrackDuration;
			component.targetLockDuration = targetLockDuration;
			component.timer = timer;
			component.fadeTimer = fadeTimer;
			component.clean = clean;
			component.indicatorType = indicatorType;
			dstManager.AddComponentData(entity, component);
		}
		/// <summary>
		/// Lists trackingEntity so that the conversion includes it before Convert resolves it.
		/// </summary>
		public void DeclareReferencedPrefabs(List<GameObject> referencedPrefabs)
		{
			GeneratedAuthoringComponentImplementation.AddReferencedPrefab(referencedPrefabs, trackingEntity);
		}
	}
}
