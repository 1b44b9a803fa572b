/*
 * Authoring MonoBehaviour that, during GameObject-to-entity conversion, adds a
 * NumberValueComponent holding the inspector float as Value; the binding attribute ties that field
 * to the component's Value.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class NumberValueComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
		[Unity.Entities.RegisterBindingAttribute(typeof(NORDEVEX.NumberValueComponent), "Value")]
		public float Value;

		public void Convert(Unity.Entities.Entity entity, Unity.Entities.EntityManager dstManager, GameObjectConversionSystem conversionSystem)
		{
			NORDEVEX.NumberValueComponent componentData = default(NORDEVEX.NumberValueComponent);
			componentData.Value = Value;

			dstManager.AddComponentData(entity, componentData);
		}
    }
}
