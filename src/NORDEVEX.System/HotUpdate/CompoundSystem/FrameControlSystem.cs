/*
 * Advances each entity's displayed frame by speed × fps × delta, times a per-track speed when
 * there are several tracks. The frames form tracks whose end frames are held in tracks: track 0
 * runs from 0 to tracks[0], and track n runs from tracks[n-1] to tracks[n]. Track 0 loops, loops
 * from a start frame set by a negative policy, or hands over to track 1 at its end. Later tracks
 * loop inside their range or, with wrapToBeginning, restart track 0. Seek mode moves toward
 * targetFrame instead, and zero speed freezes everything, seeking included.
 */
using NORDEVEX.Compute;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    // 负责根据时间和速度调整所有正在播放着的表情的当前帧 FrameControl
    public class FrameControlSystem : SystemBase
    {
        protected override void OnUpdate()
        {
            float delta = Time.DeltaTime;
            Entities.WithName("FrameControlSystem").ForEach((Entity en, ref FrameControlComponent frameControl, ref DisplayFrame df) =>
            {
                if (frameControl.speed == 0)
                    return;

                if (frameControl.seekFrame)
                {
                    SeekFrame(ref frameControl, ref df, delta);
                    return;
                }

                // A requested track switch first snaps the frame to that track's start boundary.
                if (frameControl.currentTrackId != frameControl.targetTrack)
                {
                    frameControl.currentTrackId = frameControl.targetTrack;
                    df.Value = frameControl.targetTrack == 0 ? 0 : frameControl.tracks[frameControl.targetTrack - 1];
                }

                // 先算FPS
                var trackSpeed = frameControl.trackCount > 1 ? frameControl.trackSpeeds[frameControl.currentTrackId] : 1;
                df.Value += frameControl.speed * frameControl.fps * delta * trackSpeed;

                // With a single track nothing wraps, so the frame keeps growing.
                if (frameControl.trackCount > 1)
                {
                    if (frameControl.currentTrackId == 0) // 第一轨
                    {
                        if (frameControl.trackPolicies[0] == 0) // 重复Loop
                        {
                            // Wraps into the track; e.g. end 30 and frame 31.5 gives 1.5, while
                            // 30.2 gives 0.2, which is raised to 1.
                            df.Value = math.max(1, math.fmod(df.Value, frameControl.tracks[0]));
                        }
                        else if (frameControl.trackPolicies[0] < 0) // Loop，但可以设置起始。
                        {
                            // 判断是不是需要loop回来。
                            var start = math.abs(frameControl.trackPolicies[0]);
                            // A negative policy names the loop start; e.g. policy -10, end 30 and
                            // frame 32 gives 10 + fmod(22, 20) = 12.
                            var offsetFromStart = math.max(df.Value - start, 0f);
                            var range = frameControl.tracks[0] - start; // 重新计算最大值
                            df.Value = start + math.fmod(offsetFromStart, range); // 重新计算当前值
                        }
                        else if (df.Value >= frameControl.tracks[0])
                        {
                            // For a positive policy the frame keeps its value as it moves into
                            // track 1.
                            frameControl.currentTrackId++;
                            // Keeping targetTrack equal stops the next frame's switch check from
                            // snapping back to the boundary.
                            frameControl.targetTrack = frameControl.currentTrackId;
                        }
                    }
                    else
                    {
                        int trackId = frameControl.currentTrackId;
                        if (frameControl.wrapToBeginning)
                        {
                            int max = frameControl.tracks[trackId];
                            if (df.Value >= max)
                            {
                                df.Value = 1;
                                frameControl.currentTrackId = 0;
                                // targetTrack is reset too, for the same reason as on the forward
                                // hand-off.
                                frameControl.targetTrack = 0;
                            }
                        }
                        else
                        {
                            // Loops within the track; e.g. tracks [30, 60] on track 1 with frame
                            // 60.5 gives a diff of 30.5, then fmod 0.5, raised to 1, so frame 31.
                            float trackMin = frameControl.tracks[trackId - 1];
                            float diff = math.max(df.Value - trackMin, 0);
                            float max = frameControl.tracks[trackId] - trackMin;
                            diff = math.max(1, math.fmod(diff, max)); // 预计算是包含了最小值的 所以最小值也是循环范围之一
                            df.Value = diff + trackMin;
                        }
                    }
                }
            }).ScheduleParallel();
        }

        /// <summary>
        /// Seek mode clamps at once if the frame is already past targetFrame. Otherwise it applies
        /// any pending track switch, takes the same speed-scaled step and clamps on overshoot.
        /// seekDone is set only when the frame goes strictly past the target.
        /// </summary>
        private static void SeekFrame(ref FrameControlComponent frameControl, ref DisplayFrame df, float delta)
        {
            if (df.Value > frameControl.targetFrame)
            {
                df.Value = frameControl.targetFrame;
                frameControl.seekDone = true;
            }
            else
            {
                if (frameControl.currentTrackId != frameControl.targetTrack)
                {
                    frameControl.currentTrackId = frameControl.targetTrack;
                    // Seeking starts one frame past the boundary; e.g. track 2 with tracks[1] = 60
                    // begins at 61.
                    df.Value = (frameControl.targetTrack == 0 ? 0 : frameControl.tracks[frameControl.targetTrack - 1]) + 1;
                }

                var trackSpeed = frameControl.trackCount > 1 ? frameControl.trackSpeeds[frameControl.currentTrackId] : 1;
                df.Value += frameControl.speed * frameControl.fps * delta * trackSpeed;
                if (df.Value > frameControl.targetFrame)
                {
                    df.Value = frameControl.targetFrame;
                    frameControl.seekDone = true;
                }
            }
        }
    }
}
