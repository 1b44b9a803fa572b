using Unity.Entities;
using UnityEngine;

namespace NORDEVEX.Rendering
{
    [DisallowMultipleComponent]
    public class ProgressAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
		[Unity.Entities.RegisterBindingAttribute(typeof(NORDEVEX.Rendering.Progress), "Value")]
		public float Value;

		public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			NORDEVEX.Rendering.Progress componentData = default(NORDEVEX.Rendering.Progress);
			componentData.Value = Value;

			__dstManager.AddComponentData(__entity, componentData);
		}
    }
}
