/*
 * Authoring MonoBehaviour that adds a Rendering Progress component to the converted entity,
 * copying its single inspector float into Value.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX.Rendering
{
    [DisallowMultipleComponent]
    public class ProgressAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
		[Unity.Entities.RegisterBindingAttribute(typeof(NORDEVEX.Rendering.Progress), "Value")]
		public float Value;

		public void Convert(Unity.Entities.Entity entity, Unity.Entities.EntityManager dstManager, GameObjectConversionSystem conversionSystem)
		{
			// Starting from default leaves every field but Value at zero.
			NORDEVEX.Rendering.Progress componentData = default(NORDEVEX.Rendering.Progress);
			componentData.Value = Value;

			dstManager.AddComponentData(entity, componentData);
		}
    }
}
