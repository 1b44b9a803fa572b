/*
 * Copies the single authored float into an EnemyDeathDissolveTrack component on the converted
 * entity during GameObject-to-entity conversion. The binding attribute links the field to the
 * component's value field.
 */
using Unity.Entities;
using Unity.Mathematics;
using NORDEVEX;
using Unity.Physics;
using UnityEngine;
using UnityEngine.Scripting;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class EnemyDeathDissolveTrackAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(EnemyDeathDissolveTrack), nameof(EnemyDeathDissolveTrack.value))]
        public float value;






        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = new EnemyDeathDissolveTrack
            {
                value = this.value
            };
            dstManager.AddComponentData(entity, component);
        }
    }
}
