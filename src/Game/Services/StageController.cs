// Whether the stage (its elevator) is ready: always.
namespace NORDEVEX
{
    public class StageController : IStageController
    {
        /// <summary>
        /// A constant true; nothing here reports the stage as not ready.
        /// </summary>
        public bool IsReady => true;
    }
}
