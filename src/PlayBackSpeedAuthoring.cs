using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class PlayBackSpeedAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
		[Unity.Entities.RegisterBindingAttribute(typeof(NORDEVEX.PlayBackSpeed), "Value")]
		public float Value;

		public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			NORDEVEX.PlayBackSpeed componentData = default(NORDEVEX.PlayBackSpeed);
			componentData.Value = Value;

			__dstManager.AddComponentData(__entity, componentData);
		}
    }
}
