/*
 * Converts this GameObject into an entity with one AnimatorComponent, and Convert copies its five
 * flags and four AnimStateID values unchanged.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class AnimatorComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
	{
				[RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.discard))]
		public bool discard;
		[RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.init))]
		public bool init;
		[RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.isTriggering))]
		public bool isTriggering;
		[RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.triggerState))]
		public AnimStateID triggerState;
		[RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.currentState))]
		public AnimStateID currentState;
		[RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.seekFrame))]
		public bool seekFrame;
		[RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.nextState))]
		public AnimStateID nextState;
		/// <summary>
		/// overrideInitialState and initialState are copied as separate fields. Convert does not
		/// write initialState into currentState, so any choice between them is made by whatever
		/// reads the component.
		/// </summary>
		[RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.overrideInitialState))]
		public bool overrideInitialState;
		[RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.initialState))]
		public AnimStateID initialState;

		/// <summary>
		/// Each inspector field maps to a runtime field of the same name. A new AnimatorComponent
		/// field needs a matching public field, binding and assignment here before it can be
		/// authored.
		/// </summary>
		public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
		{
			AnimatorComponent component = new AnimatorComponent();
			component.discard = discard;
			component.init = init;
			component.isTriggering = isTriggering;
			component.triggerState = triggerState;
			component.currentState = currentState;
			component.seekFrame = seekFrame;
			component.nextState = nextState;
			component.overrideInitialState = overrideInitialState;
			component.initialState = initialState;
			dstManager.AddComponentData(entity, component);
		}
	}
}
