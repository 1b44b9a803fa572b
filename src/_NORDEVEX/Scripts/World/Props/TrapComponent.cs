/*
 * Per-entity ECS component for a trap, holding its identifier, appearance animation type, timers,
 * cooldown and spawn-time options, and authorable from a GameObject.
 */
using Unity.Entities;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct TrapComponent : IComponentData
    {
        public StreamAnimationType  appearAnimationType;
        public TrapID               trapID;

        /// <summary>
        /// The timing fields are plain floats, and the struct applies no units or limits to them.
        /// </summary>
        public float                durationAct;
        public float                actionTimer;
        public float                cooldown;
        public float                timer;

        public bool                 onFloor;
        public float                displayFrame;
        public float                secondFrame;
        public bool                 randActiveWhenSpawn;
        public float                posYOffsetWhenSpawn;
        public bool                 activedOnFloor;
        public float                randomTimeStart;
    }
}
