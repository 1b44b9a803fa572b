using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Jobs;
using Unity.Transforms;

namespace Unity.Transforms
{
    /// <summary>
    /// A special ECS system that copies the positions and rotations from any GameObject with a Transform to its corresponding Entity. This system generates and calls two jobs, Stash and Copy.
    /// </summary>
    [ExecuteAlways]
    [UpdateInGroup(typeof(TransformSystemGroup))]
    [UpdateBefore(typeof(TRSToLocalToWorldSystem))]
    public partial class CustomCopyTRSFromGOSystem : SystemBase
    {
        EntityQuery m_TransformGroup;
        /// <summary>
        /// World-space position and rotation, plus local scale, read from one Transform; one
        /// element per entity in the query.
        /// </summary>
        private struct TransformStash
        {
            public float3 position;
            public quaternion rotation;
            public float3 scale;
        }
        // Step 1 of copying: stash all position and rotation values for later processing on the main thread.
        [BurstCompile]
        private struct StashTransforms : IJobParallelForTransform
        {
            public NativeArray<TransformStash> transformStashes;
            /// <summary>
            /// The index follows the order of the query's transform access array, and
            /// CopyTransforms relies on entityInQueryIndex matching that order.
            /// </summary>
            public void Execute(int index, TransformAccess transform)
            {
                transformStashes[index] = new TransformStash
                {
                    rotation = transform.rotation,
                    position = transform.position,
                    scale = transform.localScale
                };
            }
        }

        // Step 2 of copying: Use the data generated in Step 1 to set position/rotation for each entity.
        [BurstCompile]
        private partial struct CopyTransforms : IJobEntity
        {
            /// <summary>
            /// The TempJob array is freed when this job finishes, so OnUpdate never disposes it and
            /// nothing may read it after this job.
            /// </summary>
            [DeallocateOnJobCompletion] public NativeArray<TransformStash> transformStashes;

            public void Execute([EntityInQueryIndex] int entityInQueryIndex, in NORDEVEX.CopyTRSFromGOComponent cc, ref Translation trans, ref Rotation rot, ref LocalToWorld localToWorld)
            {
                TransformStash stash = transformStashes[entityInQueryIndex];

                if (cc.copyTransform)
                {
                    trans.Value = stash.position;
                }
                if (cc.copyRotation)
                {
                    rot.Value = stash.rotation;
                }
                if (cc.copyLocalToWorld)
                {
                    // Built from world position and rotation; when copyScale is false the scale is
                    // a uniform 1, so the GameObject's scale is dropped.
                    localToWorld = new LocalToWorld
                    {
                        Value = float4x4.TRS(
                                stash.position,
                                stash.rotation,
                                cc.copyScale ? stash.scale : 1)
                    };
                }
            }
        }

        protected override void OnCreate()
        {
            m_TransformGroup = GetEntityQuery(
                ComponentType.ReadOnly<NORDEVEX.CopyTRSFromGOComponent>(),
                typeof(UnityEngine.Transform),
                ComponentType.ReadWrite<Translation>(),
                ComponentType.ReadWrite<Rotation>(),
                ComponentType.ReadWrite<LocalToWorld>()
                );
            // OnUpdate is skipped while no entity matches the query, so an empty access array is
            // never scheduled.
            RequireForUpdate(m_TransformGroup);
        }
        protected override void OnUpdate()
        {
            var transformAccessArray = m_TransformGroup.GetTransformAccessArray();

            // One slot per transform, so the stash job's index and the copy job's
            // entityInQueryIndex address the same element.
            var transformStashes = new NativeArray<TransformStash>(transformAccessArray.length, Allocator.TempJob);

            // Schedule jobs and create a dependency chain between them to ensure they run in the correct order. See comments on jobs for further explanation.
            var stashTransforms = new StashTransforms { transformStashes = transformStashes };
            Dependency = stashTransforms.Schedule(transformAccessArray, Dependency);

            // Chained on the stash job's handle so every stash write finishes before the copy job
            // reads it.
            Dependency = new CopyTransforms { transformStashes = transformStashes }.Schedule(m_TransformGroup, Dependency);
        }
    }
}
