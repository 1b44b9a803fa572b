/*
 * Ramps emission intensity while an entity's display frame lies inside a frame window. Inside the
 * window, a timer counted in frames (deltaTime × fps × speed) is divided by the window length to
 * lerp from defaultValue to targetValue. Outside the window, the timer resets and the default
 * value is restored.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX {
    public class EmissionEnemySystem : SystemBase {
        protected override void OnUpdate() {
            float deltaTime = Time.DeltaTime;

            Entities
                .ForEach((Entity en, int entityInQueryIndex,
                          ref EmissionEnemyControlComponent emissionControl,
                          ref EmissionIntensityComponent emission,
                          ref DisplayFrame displayFrame,
                          ref FrameControlComponent frameControl) => {
                              if (displayFrame.Value >= emissionControl.startFrame && displayFrame.Value <= emissionControl.endFrame) {
                                  // Example: start 10, end 30 gives duration 20. At fps 60 and
                                  // speed 1, the timer reaches 20 after a third of a second, so
                                  // the emission holds at the target.
                                  float duration = emissionControl.endFrame - emissionControl.startFrame;
                                  emissionControl.currentTime += deltaTime * frameControl.fps * frameControl.speed;
                                  float sampleT = math.clamp(emissionControl.currentTime / duration, 0f, 1f);

                                  emission.Value = math.lerp(emissionControl.defaultValue, emissionControl.targetValue, sampleT);
                              }
                              else {
                                  // Resetting makes the ramp restart from the default whenever the
                                  // frame re-enters the window.
                                  emissionControl.currentTime = 0f;

                                  emission.Value = emissionControl.defaultValue;
                              }
                          })
                .ScheduleParallel();
        }
    }
}
