using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class GameTimeFirstFrameAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
		[Unity.Entities.RegisterBindingAttribute(typeof(NORDEVEX.GameTimeFirstFrame), "Value")]
		public float Value;

		public void Convert(Unity.Entities.Entity __entity, Unity.Entities.EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			NORDEVEX.GameTimeFirstFrame componentData = default(NORDEVEX.GameTimeFirstFrame);
			componentData.Value = Value;

			__dstManager.AddComponentData(__entity, componentData);
		}
    }
}
