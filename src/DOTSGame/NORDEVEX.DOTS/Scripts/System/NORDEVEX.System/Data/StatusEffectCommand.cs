/*
 * Plain value carrying one status-effect command: its kind, the status, the target and indicator
 * entities, indicator id, position, value and accumulated value, enemy and breakable flags, and an
 * instanced item ID.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct StatusEffectCommand
    {
        public enum StatusEffectCommandID
        {
            /// <summary>
            /// This is the first member, so an unset commandType reads as InitIndicator.
            /// </summary>
            InitIndicator,
            ClearIndicator,
            StopIndicator,
            SpawnDamageNumber,
            WriteAccumulatedValueToIndicator,
            ChangeInstancedItemID,
            AddDamageStatistic,
        }
        public StatusEffectCommandID commandType;
        public StatusEffectID statusID;
        public Entity entity;
        public Entity indicatorEntity;
        public int indicatorId;
        public float3 position;
        public float value;

        public bool isEnemy;
        public bool isBreakable;

        public float accumulatedValue;

        public int instancedItemID;
    }
}
