// Whether the stage (its elevator) is ready: always in this part.
namespace NORDEVEX
{
    public class StageController : IStageController
    {
        public bool IsReady => true;
    }
}
