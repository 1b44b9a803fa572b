using System;
using Unity.Mathematics;
using Unity.Entities;
using UnityEngine;
using Unity.Entities.Hybrid;

namespace NORDEVEX {
    [DisallowMultipleComponent]
    public class StatusEffectComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [Serializable] public struct StatusEffectElement
        {
            public StatusEffectID statusID;
            public float duration;
            public float value;
            public float accumulatedValue;
            public bool indicatorInitialized;
            public Entity indicatorEntity;
            public byte indicatorId;
            public Entity vfxEntity;
            public bool isEnemy;
            public int currentInstancedItemID;
            public int previousInstancedItemID;
        }
        public StatusEffectComponentAuthoring.StatusEffectElement[] Values;

        public void Convert(Entity __entity, EntityManager __dstManager, global::GameObjectConversionSystem __conversionSystem)
        {
            var __buffer = __dstManager.AddBuffer<StatusEffectComponent>(__entity);
            __buffer.ResizeUninitialized(Values.Length);
            for (var i = 0; i < __buffer.Length; ++i)
            {
                var __data = new StatusEffectComponent();
                __data.statusID = Values[i].statusID;
                __data.duration = Values[i].duration;
                __data.value = Values[i].value;
                __data.accumulatedValue = Values[i].accumulatedValue;
                __data.indicatorInitialized = Values[i].indicatorInitialized;
                __data.indicatorEntity = Values[i].indicatorEntity;
                __data.indicatorId = Values[i].indicatorId;
                __data.vfxEntity = Values[i].vfxEntity;
                __data.isEnemy = Values[i].isEnemy;
                __data.currentInstancedItemID = Values[i].currentInstancedItemID;
                __data.previousInstancedItemID = Values[i].previousInstancedItemID;
                __buffer[i] = __data;
            }
        }
    }
}
