/*
 * Authoring MonoBehaviour that, during GameObject-to-entity conversion, adds a HybridScaleVector
 * component whose Value copies the inspector float4; DisallowMultipleComponent keeps it to one per
 * GameObject.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class HybridScaleVectorAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
		/// <summary>
		/// One binding attribute per lane maps x, y, z and w of this field to the same lanes of the
		/// component's Value.
		/// </summary>
		[Unity.Entities.RegisterBindingAttribute(typeof(NORDEVEX.HybridScaleVector), "Value.y", true)]
		[Unity.Entities.RegisterBindingAttribute(typeof(NORDEVEX.HybridScaleVector), "Value.x", true)]
		[Unity.Entities.RegisterBindingAttribute(typeof(NORDEVEX.HybridScaleVector), "Value.w", true)]
		[Unity.Entities.RegisterBindingAttribute(typeof(NORDEVEX.HybridScaleVector), "Value.z", true)]
		public Unity.Mathematics.float4 Value;

		public void Convert(Unity.Entities.Entity entity, Unity.Entities.EntityManager dstManager, GameObjectConversionSystem conversionSystem)
		{
			NORDEVEX.HybridScaleVector componentData = default(NORDEVEX.HybridScaleVector);
			componentData.Value = Value;

			dstManager.AddComponentData(entity, componentData);
		}
    }
}
