/*
 * Collects job handles from producer systems and runs main-thread callbacks once those jobs
 * finish. On its update, ordered last in the simulation group, it completes the combined handle,
 * then fires and clears every queued callback, so callbacks last one frame and must be
 * re-registered.
 */
using System;
using Unity.Entities;
using Unity.Jobs;

// ReSharper disable once CheckNamespace
namespace NORDEVEX
{
    [AlwaysUpdateSystem]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    [UpdateBefore(typeof(EndSimulationEntityCommandBufferSystem))]
    public class TaskMasterSystem : SystemBase
    {
        public event Action OnAllJobsComplete;

        private JobHandle m_ProducerHandle;

        // The producer job(s) need to call this function for each write access job
        public void AddJobHandleForProducer(JobHandle producerJob, Action CompleteAction)
        {
            // Folding each handle into the running one lets a single Complete wait for every
            // producer registered since the last update.
            m_ProducerHandle = JobHandle.CombineDependencies(m_ProducerHandle, producerJob);
            OnAllJobsComplete += CompleteAction;
        }

        public void AddUpdateCallback(Action callbackAction)
        {
            OnAllJobsComplete += callbackAction;
        }

        private void AddCallback(Action callback)
        {
        }

        void CompleteAllJobs()
        {
            m_ProducerHandle.Complete();
            // Resetting lets the next frame's combining start from an empty handle.
            m_ProducerHandle = default(JobHandle);
        }

        protected override void OnCreate()
        {
        }

        protected override void OnDestroy()
        {
            OnAllJobsComplete = null;
        }

        protected override void OnUpdate()
        {
            this.CompleteAllJobs();
            OnAllJobsComplete?.Invoke();
            OnAllJobsComplete = null;
        }
    }
}
