/*
 * Authoring MonoBehaviour that, during GameObject-to-entity conversion, adds a GameTimeFirstFrame
 * component whose Value copies the inspector float; DisallowMultipleComponent allows only one
 * instance per GameObject.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class GameTimeFirstFrameAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
		[Unity.Entities.RegisterBindingAttribute(typeof(NORDEVEX.GameTimeFirstFrame), "Value")]
		public float Value;

		public void Convert(Unity.Entities.Entity entity, Unity.Entities.EntityManager dstManager, GameObjectConversionSystem conversionSystem)
		{
			NORDEVEX.GameTimeFirstFrame componentData = default(NORDEVEX.GameTimeFirstFrame);
			componentData.Value = Value;

			dstManager.AddComponentData(entity, componentData);
		}
    }
}
