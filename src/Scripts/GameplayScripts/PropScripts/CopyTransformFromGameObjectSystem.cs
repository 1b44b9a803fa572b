/*
 * During GameObject-to-entity conversion, copies each CopyTransformFromGameObjectConverter's four
 * flags into a CopyTRSFromGOComponent on its primary entity and attaches the GameObject's
 * Transform to that entity.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Assertions;

namespace NORDEVEX
{
    public class CopyTransformFromGameObjectSystem : global::GameObjectConversionSystem
    {
        protected override void OnUpdate()
        {
            Entities.ForEach((CopyTransformFromGameObjectConverter input) =>
            {
                var entity = GetPrimaryEntity(input);
                var dstMgr = DstEntityManager;
                dstMgr.AddComponentData(entity, new CopyTRSFromGOComponent
                {
                    copyRotation = input.copyRotation,
                    copyScale = input.copyScale,
                    copyTransform = input.copyTransform,
                    copyLocalToWorld = input.copyLocalToWorld,
                });
                // AddComponentObject attaches the managed Transform reference, so code that reads
                // CopyTRSFromGOComponent can reach the GameObject's Transform from the entity.
                dstMgr.AddComponentObject(entity, input.transform);

            });
        }
    }
}
