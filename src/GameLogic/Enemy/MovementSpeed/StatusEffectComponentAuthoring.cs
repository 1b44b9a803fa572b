/*
 * Turns an Inspector array of status-effect entries into a dynamic buffer of StatusEffectComponent
 * elements on the converted entity. There is one element per array entry, in the same order.
 */
using System;
using Unity.Mathematics;
using Unity.Entities;
using UnityEngine;
using Unity.Entities.Hybrid;

namespace NORDEVEX {
    [DisallowMultipleComponent]
    public class StatusEffectComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        /// <summary>
        /// The struct is Serializable so the Inspector can show and edit the array, and its fields
        /// mirror StatusEffectComponent one to one.
        /// </summary>
        [Serializable] public struct StatusEffectElement
        {
            public StatusEffectID statusID;
            public float duration;
            public float value;
            public float accumulatedValue;
            public bool indicatorInitialized;
            /// <summary>
            /// Entity fields in these entries are copied into the buffer as stored values, with no
            /// lookup through the conversion system.
            /// </summary>
            public Entity indicatorEntity;
            public byte indicatorId;
            public Entity vfxEntity;
            public bool isEnemy;
            public int currentInstancedItemID;
            public int previousInstancedItemID;
        }
        public StatusEffectComponentAuthoring.StatusEffectElement[] Values;

        public void Convert(Entity entity, EntityManager dstManager, global::GameObjectConversionSystem conversionSystem)
        {
            var buffer = dstManager.AddBuffer<StatusEffectComponent>(entity);
            // ResizeUninitialized leaves element contents undefined, which is fine here because
            // the loop writes every index from 0 to Values.Length - 1. An empty array gives an
            // empty buffer.
            buffer.ResizeUninitialized(Values.Length);
            for (var i = 0; i < buffer.Length; ++i)
            {
                var data = new StatusEffectComponent();
                data.statusID = Values[i].statusID;
                data.duration = Values[i].duration;
                data.value = Values[i].value;
                data.accumulatedValue = Values[i].accumulatedValue;
                data.indicatorInitialized = Values[i].indicatorInitialized;
                data.indicatorEntity = Values[i].indicatorEntity;
                data.indicatorId = Values[i].indicatorId;
                data.vfxEntity = Values[i].vfxEntity;
                data.isEnemy = Values[i].isEnemy;
                data.currentInstancedItemID = Values[i].currentInstancedItemID;
                data.previousInstancedItemID = Values[i].previousInstancedItemID;
                buffer[i] = data;
            }
        }
    }
}
