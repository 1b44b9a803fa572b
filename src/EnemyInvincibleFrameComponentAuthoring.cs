/*
 * Carries an enemy's invincibility-window settings into ECS. Convert copies the flag, the trigger
 * animation state and the start and end frames into one EnemyInvincibleFrameComponent on the
 * converted entity. RegisterBinding binds each field to the component field of the same name.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    using Unity.Mathematics;
    using NORDEVEX;
    using Unity.Physics;
    using UnityEngine.Scripting;

    [DisallowMultipleComponent]
    public class EnemyInvincibleFrameComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(EnemyInvincibleFrameComponent), nameof(EnemyInvincibleFrameComponent.isIframe))]
        public bool isIframe;
        [RegisterBinding(typeof(EnemyInvincibleFrameComponent), nameof(EnemyInvincibleFrameComponent.triggerState))]
        public AnimStateID triggerState;
        [RegisterBinding(typeof(EnemyInvincibleFrameComponent), nameof(EnemyInvincibleFrameComponent.startFrame))]
        public float startFrame;
        [RegisterBinding(typeof(EnemyInvincibleFrameComponent), nameof(EnemyInvincibleFrameComponent.endFrame))]
        public float endFrame;



        /// <summary>
        /// Values are copied as authored with no ordering check, so an endFrame below startFrame
        /// reaches the entity unchanged.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = new EnemyInvincibleFrameComponent
            {
                isIframe = this.isIframe,
                triggerState = this.triggerState,
                startFrame = this.startFrame,
                endFrame = this.endFrame
            };
            dstManager.AddComponentData(entity, component);
        }
    }
}
