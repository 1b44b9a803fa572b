/*
 * Bakes lifetime settings into a LifeTimeComponent on the converted entity. Convert copies every
 * Inspector field unchanged: the remaining and total lifetime, the prop, command and enemy IDs,
 * start time, scale, the keep-alive and clean options, and an optional colour. RegisterBinding
 * ties each field to the component field of the same name, and the colour is bound one element at
 * a time.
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
    public class LifeTimeComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(LifeTimeComponent), nameof(LifeTimeComponent.lifetime))]
        public float lifetime;
        [RegisterBinding(typeof(LifeTimeComponent), nameof(LifeTimeComponent.totalLifetime))]
        public float totalLifetime;
        [RegisterBinding(typeof(LifeTimeComponent), nameof(LifeTimeComponent.birthAtDead))]
        public bool birthAtDead;
        [RegisterBinding(typeof(LifeTimeComponent), nameof(LifeTimeComponent.birthPropID))]
        public EntityPropID birthPropID;
        /// <summary>
        /// commandType and commandNearLifeTimeExpire share the AfterLifetimeCommandType enum but
        /// are separate values, and Convert copies each on its own.
        /// </summary>
        [RegisterBinding(typeof(LifeTimeComponent), nameof(LifeTimeComponent.commandType))]
        public AfterLifetimeCommandType commandType;
        [RegisterBinding(typeof(LifeTimeComponent), nameof(LifeTimeComponent.enemyID))]
        public EnemyID enemyID;
        [RegisterBinding(typeof(LifeTimeComponent), nameof(LifeTimeComponent.commandNearLifeTimeExpire))]
        public AfterLifetimeCommandType commandNearLifeTimeExpire;
        [RegisterBinding(typeof(LifeTimeComponent), nameof(LifeTimeComponent.startTime))]
        public float startTime;
        [RegisterBinding(typeof(LifeTimeComponent), nameof(LifeTimeComponent.scale))]
        public float scale;
        [RegisterBinding(typeof(LifeTimeComponent), nameof(LifeTimeComponent.keepAlive))]
        public bool keepAlive;
        [RegisterBinding(typeof(LifeTimeComponent), nameof(LifeTimeComponent.cleanType))]
        public CleanType cleanType;
        /// <summary>
        /// useDifferentClean and forceClean are copied alongside cleanType. Nothing here makes one
        /// depend on another.
        /// </summary>
        [RegisterBinding(typeof(LifeTimeComponent), nameof(LifeTimeComponent.useDifferentClean))]
        public bool useDifferentClean;
        [RegisterBinding(typeof(LifeTimeComponent), nameof(LifeTimeComponent.forceClean))]
        public bool forceClean;

        [RegisterBinding(typeof(LifeTimeComponent), nameof(LifeTimeComponent.changeColor))]
        public bool changeColor;
        /// <summary>
        /// Each of the four elements of color has its own path-string binding. color is copied
        /// whether or not changeColor is set.
        /// </summary>
        [RegisterBinding(typeof(LifeTimeComponent), "color.x", true)]
        [RegisterBinding(typeof(LifeTimeComponent), "color.y", true)]
        [RegisterBinding(typeof(LifeTimeComponent), "color.z", true)]
        [RegisterBinding(typeof(LifeTimeComponent), "color.w", true)]
        public float4 color;




        /// <summary>
        /// lifetime is not checked against totalLifetime, so an authored lifetime above the total
        /// reaches the entity as is.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = new LifeTimeComponent
            {
                lifetime = this.lifetime,
                totalLifetime = this.totalLifetime,
                birthAtDead = this.birthAtDead,
                birthPropID = this.birthPropID,
                commandType = this.commandType,
                enemyID = this.enemyID,
                commandNearLifeTimeExpire = this.commandNearLifeTimeExpire,
                startTime = this.startTime,
                scale = this.scale,
                keepAlive = this.keepAlive,
                cleanType = this.cleanType,
                useDifferentClean = this.useDifferentClean,
                forceClean = this.forceClean,
                changeColor = this.changeColor,
                color = this.color
            };
            dstManager.AddComponentData(entity, component);
        }
    }
}
