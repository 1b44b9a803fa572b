/*
 * Bakes an enemy's death-playback settings into an entity. When the GameObject is converted to an
 * entity, Convert copies each Inspector field unchanged into one EnemyDeathComponent on the
 * converted entity. RegisterBinding ties each authoring field to the component field of the same
 * name.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    using Unity.Mathematics;
    using NORDEVEX;
    using Unity.Physics;
    using UnityEngine.Scripting;

    /// <summary>
    /// DisallowMultipleComponent limits a GameObject to one of these, so this class adds at most
    /// one EnemyDeathComponent per converted entity.
    /// </summary>
    [DisallowMultipleComponent]
    public class EnemyDeathComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(EnemyDeathComponent), nameof(EnemyDeathComponent.enemyID))]
        public EnemyID enemyID;
        [RegisterBinding(typeof(EnemyDeathComponent), nameof(EnemyDeathComponent.frameCount))]
        public float frameCount;
        [RegisterBinding(typeof(EnemyDeathComponent), nameof(EnemyDeathComponent.currentFrame))]
        public float currentFrame;
        [RegisterBinding(typeof(EnemyDeathComponent), nameof(EnemyDeathComponent.playbackSpeed))]
        public float playbackSpeed;
        [RegisterBinding(typeof(EnemyDeathComponent), nameof(EnemyDeathComponent.sinkFrame))]
        public float sinkFrame;
        [RegisterBinding(typeof(EnemyDeathComponent), nameof(EnemyDeathComponent.sinkTimer))]
        public float sinkTimer;
        [RegisterBinding(typeof(EnemyDeathComponent), nameof(EnemyDeathComponent.keepAlive))]
        public bool keepAlive;
        [RegisterBinding(typeof(EnemyDeathComponent), nameof(EnemyDeathComponent.isDeadPrefab))]
        public bool isDeadPrefab;
        [RegisterBinding(typeof(EnemyDeathComponent), nameof(EnemyDeathComponent.sinkActive))]
        public bool sinkActive;



        /// <summary>
        /// The conversion system calls this for the converted GameObject. Nothing is checked:
        /// currentFrame is not clamped to frameCount, and sinkActive and sinkTimer start as
        /// authored.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = new EnemyDeathComponent
            {
                enemyID = this.enemyID,
                frameCount = this.frameCount,
                currentFrame = this.currentFrame,
                playbackSpeed = this.playbackSpeed,
                sinkFrame = this.sinkFrame,
                sinkTimer = this.sinkTimer,
                keepAlive = this.keepAlive,
                isDeadPrefab = this.isDeadPrefab,
                sinkActive = this.sinkActive
            };
            dstManager.AddComponentData(entity, component);
        }
    }
}
