using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace NORDEVEX
{
    // Gives a pickup prefab the CompositeScale that AttractorSystem animates, from the prefab's scale.
    [DisallowMultipleComponent]
    public class CompositeScaleAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            dstManager.AddComponentData(entity, new CompositeScale { Value = float4x4.Scale(transform.localScale.x) });
        }
    }
}
