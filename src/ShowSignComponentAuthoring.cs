/*
 * Authoring MonoBehaviour whose Convert adds a ShowSignComponent with Value copied from the
 * inspector float; DisallowMultipleComponent limits conversion to one such add per GameObject.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class ShowSignComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
		[Unity.Entities.RegisterBindingAttribute(typeof(NORDEVEX.ShowSignComponent), "Value")]
		public float Value;

		public void Convert(Unity.Entities.Entity entity, Unity.Entities.EntityManager dstManager, GameObjectConversionSystem conversionSystem)
		{
			NORDEVEX.ShowSignComponent componentData = default(NORDEVEX.ShowSignComponent);
			componentData.Value = Value;

			dstManager.AddComponentData(entity, componentData);
		}
    }
}
