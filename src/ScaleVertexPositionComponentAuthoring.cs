using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class ScaleVertexPositionComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
		[Unity.Entities.RegisterBindingAttribute(typeof(NORDEVEX.ScaleVertexPositionComponent), "Value.x", true)]
		[Unity.Entities.RegisterBindingAttribute(typeof(NORDEVEX.ScaleVertexPositionComponent), "Value.y", true)]
		public Unity.Mathematics.float2 Value;

		public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			NORDEVEX.ScaleVertexPositionComponent componentData = default(NORDEVEX.ScaleVertexPositionComponent);
			componentData.Value = Value;

			__dstManager.AddComponentData(__entity, componentData);
		}
    }
}
