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
		[RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.overrideInitialState))]
		public bool overrideInitialState;
		[RegisterBinding(typeof(AnimatorComponent), nameof(AnimatorComponent.initialState))]
		public AnimStateID initialState;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			AnimatorComponent __component = new AnimatorComponent();
						__component.discard = discard;
			__component.init = init;
			__component.isTriggering = isTriggering;
			__component.triggerState = triggerState;
			__component.currentState = currentState;
			__component.seekFrame = seekFrame;
			__component.nextState = nextState;
			__component.overrideInitialState = overrideInitialState;
			__component.initialState = initialState;
			__dstManager.AddComponentData(__entity, __component);
		}
	}
}
