/*
 * Authoring MonoBehaviour that, during GameObject-to-entity conversion, adds a ThicknessScale
 * component holding the inspector float; the binding attribute maps the field onto the component's
 * Value.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class ThicknessScaleAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
		[Unity.Entities.RegisterBindingAttribute(typeof(NORDEVEX.ThicknessScale), "Value")]
		public float Value;

		public void Convert(Unity.Entities.Entity entity, Unity.Entities.EntityManager dstManager, GameObjectConversionSystem conversionSystem)
		{
			NORDEVEX.ThicknessScale componentData = default(NORDEVEX.ThicknessScale);
			componentData.Value = Value;

			dstManager.AddComponentData(entity, componentData);
		}
    }
}
