using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    /// <summary>
    /// ECS component for frame playback: fps, speed, track count, current and target track, wrap
    /// and seek flags with a short target frame and a seek-done flag. Up to three tracks, with
    /// their speeds and policies, are packed into int3 and float3 vectors.
    /// </summary>
    [GenerateAuthoringComponent]
    public struct FrameControlComponent : IComponentData
    {
        public float fps;
        public float speed;
        public int trackCount;
        public int currentTrackId;
        public int targetTrack;
        public bool wrapToBeginning;
        public bool seekFrame;
        public short targetFrame;
        public int3 tracks;
        public float3 trackSpeeds;
        public int3 trackPolicies;
        public bool seekDone;
    }
}
