// Stand-in for UnityEngine.Jobs: IJobParallelForTransform scheduling, run at once (stubs/, see README).
using Unity.Jobs;

namespace UnityEngine.Jobs
{
    public static partial class IJobParallelForTransformExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, TransformAccessArray transforms, JobHandle dependsOn = default) where T : struct, IJobParallelForTransform
        {
            dependsOn.Complete();
            RunAll(ref jobData, transforms);
            return default;
        }
    }
}
