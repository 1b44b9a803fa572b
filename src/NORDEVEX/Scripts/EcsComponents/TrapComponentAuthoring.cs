/*
 * Converts an authored trap into a TrapComponent on the entity. Convert copies every Inspector
 * field (enums, timers, frame values and flags) into the struct in one pass and then adds it.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class TrapComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        /// <summary>
        /// Unity stores enum fields by their numeric value, so appearAnimationType and trapID
        /// convert to whatever member holds that number.
        /// </summary>
        [RegisterBinding(typeof(TrapComponent), "appearAnimationType")] public StreamAnimationType appearAnimationType;
        [RegisterBinding(typeof(TrapComponent), "trapID")] public TrapID trapID;
        /// <summary>
        /// durationAct, actionTimer, cooldown, timer and randomTimeStart are copied independently;
        /// Convert does not tie timer to cooldown or cap actionTimer at durationAct, so cooldown 2
        /// with timer 5 reaches the entity as authored.
        /// </summary>
        [RegisterBinding(typeof(TrapComponent), "durationAct")] public float durationAct;
        [RegisterBinding(typeof(TrapComponent), "actionTimer")] public float actionTimer;
        [RegisterBinding(typeof(TrapComponent), "cooldown")] public float cooldown;
        [RegisterBinding(typeof(TrapComponent), "timer")] public float timer;
        [RegisterBinding(typeof(TrapComponent), "onFloor")] public bool onFloor;
        [RegisterBinding(typeof(TrapComponent), "displayFrame")] public float displayFrame;
        [RegisterBinding(typeof(TrapComponent), "secondFrame")] public float secondFrame;
        [RegisterBinding(typeof(TrapComponent), "randActiveWhenSpawn")] public bool randActiveWhenSpawn;
        [RegisterBinding(typeof(TrapComponent), "posYOffsetWhenSpawn")] public float posYOffsetWhenSpawn;
        [RegisterBinding(typeof(TrapComponent), "activedOnFloor")] public bool activedOnFloor;
        [RegisterBinding(typeof(TrapComponent), "randomTimeStart")] public float randomTimeStart;

        /// <summary>
        /// Each assignment pairs an authoring field with the component field of the same name; a
        /// field added on only one side never reaches the entity.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var itemData = new TrapComponent();
            itemData.appearAnimationType = appearAnimationType;
            itemData.trapID = trapID;
            itemData.durationAct = durationAct;
            itemData.actionTimer = actionTimer;
            itemData.cooldown = cooldown;
            itemData.timer = timer;
            itemData.onFloor = onFloor;
            itemData.displayFrame = displayFrame;
            itemData.secondFrame = secondFrame;
            itemData.randActiveWhenSpawn = randActiveWhenSpawn;
            itemData.posYOffsetWhenSpawn = posYOffsetWhenSpawn;
            itemData.activedOnFloor = activedOnFloor;
            itemData.randomTimeStart = randomTimeStart;

            dstManager.AddComponentData(entity, itemData);
        }
    }
}
