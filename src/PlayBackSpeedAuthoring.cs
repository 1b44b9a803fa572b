/*
 * Converts this GameObject's inspector float into a PlayBackSpeed component on the entity; only
 * one such authoring is allowed per GameObject.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class PlayBackSpeedAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
		[Unity.Entities.RegisterBindingAttribute(typeof(NORDEVEX.PlayBackSpeed), "Value")]
		public float Value;

		public void Convert(Unity.Entities.Entity entity, Unity.Entities.EntityManager dstManager, GameObjectConversionSystem conversionSystem)
		{
			// Built from default, so any other field of the component stays zero.
			NORDEVEX.PlayBackSpeed componentData = default(NORDEVEX.PlayBackSpeed);
			componentData.Value = Value;

			dstManager.AddComponentData(entity, componentData);
		}
    }
}
