// Whether the stage (its elevator) is ready; set by the host.
namespace NORDEVEX
{
    public class StageController : IStageController
    {
        public bool IsReady { get; set; } = true;
    }
}
