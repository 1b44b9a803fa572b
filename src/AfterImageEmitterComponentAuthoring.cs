/*
 * Converts this GameObject into an entity with one AfterImageEmitterComponent, and Convert copies
 * each inspector value straight across. offset and colorOverride are bound per lane, .x to .z for
 * the float3 and .x to .w for the float4, while the quaternion rotation and the scalar fields are
 * each bound as a single field.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class AfterImageEmitterComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
	{
				[RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.lifetime))]
		public float lifetime;
		[RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.interval))]
		public float interval;
		/// <summary>
		/// timer is copied as authored, so a nonzero inspector value becomes the entity's starting
		/// timer instead of being reset.
		/// </summary>
		[RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.timer))]
		public float timer;
		[RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.propID))]
		public EntityPropID propID;
		[RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.offset) + ".x", true)]
		[RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.offset) + ".y", true)]
		[RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.offset) + ".z", true)]
		public float3 offset;
		[RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.changeScale))]
		public bool changeScale;
		[RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.scaleValue))]
		public float scaleValue;
		[RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.useOffsetRotation))]
		public bool useOffsetRotation;
		/// <summary>
		/// The rotation is stored and bound as a whole quaternion, not as separate angles, and it
		/// is copied with no conversion step.
		/// </summary>
		[RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.eulerOffsetRotation))]
		public quaternion eulerOffsetRotation;
		[RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.useGradient))]
		public bool useGradient;
		/// <summary>
		/// colorOverride gets four bindings because it is a float4; each suffix names one lane of
		/// the same component field.
		/// </summary>
		[RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.colorOverride) + ".x", true)]
		[RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.colorOverride) + ".y", true)]
		[RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.colorOverride) + ".z", true)]
		[RegisterBinding(typeof(AfterImageEmitterComponent), nameof(AfterImageEmitterComponent.colorOverride) + ".w", true)]
		public float4 colorOverride;

		public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
		{
			AfterImageEmitterComponent component = new AfterImageEmitterComponent();
			component.lifetime = lifetime;
			component.interval = interval;
			component.timer = timer;
			component.propID = propID;
			component.offset = offset;
			component.changeScale = changeScale;
			component.scaleValue = scaleValue;
			component.useOffsetRotation = useOffsetRotation;
			component.eulerOffsetRotation = eulerOffsetRotation;
			component.useGradient = useGradient;
			component.colorOverride = colorOverride;
			// The struct is passed by value, so the entity receives a copy of every field set
			// above.
			dstManager.AddComponentData(entity, component);
		}
	}
}
