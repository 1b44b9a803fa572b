/*
 * Sets up looping playback on an entity: writes a FrameControlComponent with two tracks built from
 * the state's frame end, start and playback speed at 30 fps and speed 1, then sets the displayed
 * frame to frameStart so playback begins at the state's first frame.
 */
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public static partial class VectorKit
    {
        public static void ConfigureLoopingFrameControlComponents(this EntityManager entityManager, AnimationStateInfo stateInfo,
            Entity entity)
        {
            var frameControl = new FrameControlComponent
            {
                speed = 1,
                fps = 30,
                trackCount = 2,
                targetTrack = 0,
                currentTrackId = 0,
                tracks = new int3(stateInfo.frameEnd, stateInfo.frameEnd + 1, 0),
                trackPolicies = new int3(-stateInfo.frameStart, 0, 0),
                trackSpeeds = new float3(stateInfo.playbackSpeed, stateInfo.playbackSpeed, 0)
            };

            entityManager.SetComponentData(entity, frameControl);
            entityManager.SetComponentData(entity, new DisplayFrame {Value = stateInfo.frameStart});
        }
    }
}
