/*
 * Marks the converted entity with a RescueQuestTag component. The authoring object has no fields,
 * so the tag carries only default data.
 */
using System;
using Unity.Mathematics;
using Unity.Entities;
using UnityEngine;
using Unity.Entities.Hybrid;

namespace NORDEVEX {
    [DisallowMultipleComponent]
    public class RescueQuestTagAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {

        public void Convert(Entity entity, EntityManager dstManager, global::GameObjectConversionSystem conversionSystem)
        {
            var data = new RescueQuestTag();
            dstManager.AddComponentData(entity, data);
        }
    }
}
