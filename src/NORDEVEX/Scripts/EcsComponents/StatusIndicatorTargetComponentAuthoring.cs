/*
 * Converts a GameObject into an entity with a StatusIndicatorTargetComponent filled from the
 * Inspector, including an Entity reference made from the hostEntity GameObject. The declaration
 * phase, which runs before Convert, registers hostEntity so that conversion also produces its
 * entity.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class StatusIndicatorTargetComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity, IDeclareReferencedPrefabs
    {
        /// <summary>
        /// The only field without a binding; because it is a GameObject, Convert turns it into an
        /// Entity.
        /// </summary>
        public GameObject hostEntity;
        [RegisterBinding(typeof(StatusIndicatorTargetComponent), "isEnemy")] public bool isEnemy;
        [RegisterBinding(typeof(StatusIndicatorTargetComponent), "isBreakle")] public bool isBreakle;
        [RegisterBinding(typeof(StatusIndicatorTargetComponent), "accumulatedValue")] public float accumulatedValue;
        [RegisterBinding(typeof(StatusIndicatorTargetComponent), "instancedItemID")] public int instancedItemID;
        [RegisterBinding(typeof(StatusIndicatorTargetComponent), "statusEffectID")] public StatusEffectID statusEffectID;
        [RegisterBinding(typeof(StatusIndicatorTargetComponent), "clearFlag")] public bool clearFlag;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var itemData = new StatusIndicatorTargetComponent();

            // GetPrimaryEntity returns the entity the conversion system made for hostEntity, so
            // the stored reference points at converted data rather than at the GameObject.
            itemData.hostEntity = conversionSystem.GetPrimaryEntity(hostEntity);
            itemData.isEnemy = isEnemy;
            itemData.isBreakle = isBreakle;
            itemData.accumulatedValue = accumulatedValue;
            itemData.instancedItemID = instancedItemID;
            itemData.statusEffectID = statusEffectID;
            itemData.clearFlag = clearFlag;
            dstManager.AddComponentData(entity, itemData);
        }

        /// <summary>
        /// Passes hostEntity to the Entities helper that adds it to referencedPrefabs, so it is
        /// included in the same conversion that Convert looks it up in.
        /// </summary>
        public void DeclareReferencedPrefabs(System.Collections.Generic.List<GameObject> referencedPrefabs)
        {
            global::Unity.Entities.Hybrid.Internal.GeneratedAuthoringComponentImplementation.AddReferencedPrefab(referencedPrefabs, hostEntity);
        }
    }
}
