/*
 * Defines the status data for units. Each unit keeps a dynamic buffer of status effect entries,
 * and each entry tracks a duration, a value, an accumulated value, and links to an indicator
 * entity and a VFX entity. Separate components mark the indicator entities themselves and point
 * back to their host entity.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Up to four elements are stored inside the entity's chunk, and a fifth element moves the
    /// buffer to heap storage.
    /// </summary>
    [InternalBufferCapacity(4)]
    [GenerateAuthoringComponent]
    public struct StatusEffectComponent : IBufferElementData
    {
        public StatusEffectID   statusID;
        public float            duration;
        public float            value;
        public float            accumulatedValue;
        public bool             indicatorInitialized;
        /// <summary>
        /// Entity fields default to Entity.Null until they are assigned.
        /// </summary>
        public Entity           indicatorEntity;
        public byte             indicatorId;
        public Entity           vfxEntity;
        public bool             isEnemy;
        public int              currentInstancedItemID;
        public int              previousInstancedItemID;
    }

    [GenerateAuthoringComponent]
    public struct StatusIndicatorComponent : IComponentData
    {
        public bool isCleaning;
        public float timer;
    }

    [GenerateAuthoringComponent]
    public struct StatusIndicatorTargetComponent : IComponentData
    {
        /// <summary>
        /// This field points back to the unit that owns the status, which is the reverse of
        /// indicatorEntity in the buffer element.
        /// </summary>
        public Entity               hostEntity;
        public bool                 isEnemy;
        public bool                 isBreakle;
        public float                accumulatedValue;
        public int                  instancedItemID;
        public StatusEffectID       statusEffectID;
        public bool                 clearFlag;
    }
}
