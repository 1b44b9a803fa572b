using System;
using Unity.Mathematics;
using Unity.Entities;
using UnityEngine;
using Unity.Entities.Hybrid;

namespace NORDEVEX {
    [DisallowMultipleComponent]
    public class RescueQuestTagAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {

        public void Convert(Entity __entity, EntityManager __dstManager, global::GameObjectConversionSystem __conversionSystem)
        {
            var __data = new RescueQuestTag();
            __dstManager.AddComponentData(__entity, __data);
        }
    }
}
