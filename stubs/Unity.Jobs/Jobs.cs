// Stand-in for Unity.Jobs: JobHandle (jobs run at once) (stubs/, see README).

namespace Unity.Jobs
{
    public struct JobHandle
    {
        public void Complete()
        {
        }

        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1) => default;
    }
}
