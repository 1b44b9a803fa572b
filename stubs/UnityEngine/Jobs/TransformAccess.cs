// Stand-in for UnityEngine.Jobs: TransformAccess, TransformAccessArray, IJobParallelForTransform (stubs/, see README).
using System;
using System.Collections.Generic;

namespace UnityEngine.Jobs
{
    public struct TransformAccess
    {
        readonly Transform t;
        internal TransformAccess(Transform t) { this.t = t; }
        public Vector3 position { get => t.position; set => t.position = value; }
        public Quaternion rotation { get => t.rotation; set => t.rotation = value; }
        public Vector3 localScale { get => t.localScale; set => t.localScale = value; }
    }

    public struct TransformAccessArray : IDisposable
    {
        List<Transform> m_List;

        public TransformAccessArray(Transform[] transforms, int desiredJobCount = -1) { m_List = new List<Transform>(transforms); }

        public int length => m_List.Count;
        public Transform this[int index] { get => m_List[index]; set => m_List[index] = value; }

        public void Dispose() => m_List = null;
    }

    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }

    public static partial class IJobParallelForTransformExtensions
    {
        static void RunAll<T>(ref T job, TransformAccessArray transforms) where T : struct, IJobParallelForTransform
        {
            // Runs every index in order on the calling thread, unlike Unity, which spreads them
            // over worker threads.
            for (int i = 0; i < transforms.length; i++) job.Execute(i, new TransformAccess(transforms[i]));
        }
    }
}
