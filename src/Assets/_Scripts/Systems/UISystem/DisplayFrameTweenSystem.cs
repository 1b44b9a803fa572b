/*
 * Tweens either DisplayFrame or DisplayValue linearly from `from` to `to` over `duration` seconds;
 * isDisplayFrame chooses which one, though both components must be on the entity.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX {
    public class DisplayFrameTweenSystem : SystemBase {
        protected override void OnUpdate() {
            float delta = Time.DeltaTime;
            Entities.ForEach((ref DisplayFrameTweenComponent dfTween, ref DisplayValue dv, ref DisplayFrame df) => {
                dfTween.time += delta;
                // Capping time at duration holds the end value: with duration 0.5 and time 0.25,
                // frame is 0.5, which gives the midpoint.
                float frame = math.min(dfTween.time, dfTween.duration) / dfTween.duration;
                if (dfTween.isDisplayFrame) {
                    df.Value = math.lerp(dfTween.from, dfTween.to, frame);
                }
                else {
                    dv.Value = math.lerp(dfTween.from, dfTween.to, frame);
                }
            }).ScheduleParallel();
        }
    }
}
