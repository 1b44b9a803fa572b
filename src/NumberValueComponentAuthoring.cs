using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class NumberValueComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
		[Unity.Entities.RegisterBindingAttribute(typeof(NORDEVEX.NumberValueComponent), "Value")]
		public float Value;

		public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			NORDEVEX.NumberValueComponent componentData = default(NORDEVEX.NumberValueComponent);
			componentData.Value = Value;

			__dstManager.AddComponentData(__entity, componentData);
		}
    }
}
