/*
 * Runs last in the simulation group, after the end-of-simulation command buffer plays back, and
 * updates every frame even with no entities; it invokes callbacks added through AddUpdateCallback.
 */
using System;
using Unity.Entities;

namespace NORDEVEX {
    [AlwaysUpdateSystem]
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    [UpdateAfter(typeof(EndSimulationEntityCommandBufferSystem))]
    public class EndSimTaskSystem : SystemBase {
        public event Action OnAllJobsComplete;

        public void AddUpdateCallback(Action callbackAction) {
            OnAllJobsComplete += callbackAction;
        }

        protected override void OnCreate() {

        }

        protected override void OnDestroy() {
            OnAllJobsComplete = null;
        }

        protected override void OnUpdate() {
            OnAllJobsComplete?.Invoke();
            // Clearing after invoking makes each callback one-shot, so it must be re-added to run
            // again next frame.
            OnAllJobsComplete = null;
        }
    }
}
