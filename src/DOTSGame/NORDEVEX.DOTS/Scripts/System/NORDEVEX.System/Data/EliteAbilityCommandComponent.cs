/*
 * Plain value carrying one command request: a general ability command type with entity, count,
 * transform, lock, duration and sound fields, plus a second group selected by an elite command ID.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct EliteAbilityCommand
    {
        public enum EliteAbilityCommandID
        {
            /// <summary>
            /// This is the only member, so its value is 0 and an unset EliteCommandID reads as it.
            /// </summary>
            SpawnProjectileInArc
        }

        /// <summary>
        /// Typed by AbilityCommand.AbilityCommandID, not by the nested enum above; EliteCommandID
        /// holds that one.
        /// </summary>
        public AbilityCommand.AbilityCommandID commandType;
        public Entity  entity;
        public Entity  additionalEntity;
        public int     entityID;
        public int     amount;
        public float3  position;
        public quaternion rotation;
        public float3  direction;
        public bool    isMovementLock;
        public bool    isRotationLock;
        public float   duration;
        public int     soundfxID;


        public EliteAbilityCommandID EliteCommandID;
        public Entity  abilityEntity;
        public SpawnAbilityItemInfo abilitySpawnInfo;
        public float3  targetPostion;
        public int     abilityActiveCount;
        public float4  value;
        public bool    boolParameter;
    }
}
