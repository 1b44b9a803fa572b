/*
 * Authoring MonoBehaviour that adds a ScaleVertexPositionComponent during conversion, copying the
 * inspector float2 into its Value.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class ScaleVertexPositionComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
		/// <summary>
		/// Each lane is bound separately, mapping x and y of this field to x and y of the
		/// component's Value.
		/// </summary>
		[Unity.Entities.RegisterBindingAttribute(typeof(NORDEVEX.ScaleVertexPositionComponent), "Value.x", true)]
		[Unity.Entities.RegisterBindingAttribute(typeof(NORDEVEX.ScaleVertexPositionComponent), "Value.y", true)]
		public Unity.Mathematics.float2 Value;

		public void Convert(Unity.Entities.Entity entity, Unity.Entities.EntityManager dstManager, GameObjectConversionSystem conversionSystem)
		{
			NORDEVEX.ScaleVertexPositionComponent componentData = default(NORDEVEX.ScaleVertexPositionComponent);
			componentData.Value = Value;

			dstManager.AddComponentData(entity, componentData);
		}
    }
}
