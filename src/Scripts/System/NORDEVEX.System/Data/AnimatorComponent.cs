using Unity.Entities;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct AnimatorComponent : IComponentData
    {
        /// <summary>
        /// With default values, every AnimStateID holds its first enum value and every flag is
        /// false.
        /// </summary>
        public bool discard;
        public bool init;

        // This state runs once and then exits
        public bool isTriggering;
        public AnimStateID triggerState;

        //Trigger: momentarily a trigger state is running
        public AnimStateID currentState;
        public bool seekFrame;

        // Start this once the trigger state is finished
        public AnimStateID nextState;

        public bool overrideInitialState;
        public AnimStateID initialState;
    }
}
