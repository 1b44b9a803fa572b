/*
 * Removes or parks attack entities that have no pass-throughs left, unless they pass through
 * always or are already handled manually. Destruction goes through the end-of-simulation command
 * buffer from a parallel job, while parking moves the entity far below the scene and flags it
 * manually.
 */
using NORDEVEX.Shared;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace NORDEVEX
{
    [UpdateAfter(typeof(CastingSystem))]
    public class AttackCleanSystem : SystemBase
    {
        EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;
        protected override void OnCreate()
        {
            _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
        }

        protected override void OnDestroy()
        {
        }

        protected override void OnUpdate()
        {
            // Finishes all jobs this system depends on before the new job is scheduled.
            Dependency.Complete();

            var ecb = _endSimCmdBufferSystem.CreateCommandBuffer().AsParallelWriter();
            Entities.ForEach((Entity en, int entityInQueryIndex, ref AttackComponent atk, ref Translation trans) =>
            {
                if (!atk.alwayPassthrough && atk.passthroughCount <= 0 && !atk.manually)
                {
                    if (atk.cleanByDislocating)
                    {
                        // Setting manually keeps the outer check false, so a parked attack is
                        // handled only once.
                        atk.manually = true;
                        if (!atk.forceCleanDislocating)
                        {
                            // With forceCleanDislocating set, the attack is flagged but keeps its
                            // position.
                            trans.Value = new float3(0, -9999, 0);
                        }
                    }
                    else
                    {
                        ecb.DestroyEntity(entityInQueryIndex, en);
                    }
                }
            }).ScheduleParallel();
            // The buffer system must wait for this job before it plays back the queued destroys.
            _endSimCmdBufferSystem.AddJobHandleForProducer(Dependency);
        }
    }
}
