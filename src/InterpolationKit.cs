/*
 * Maps a progress value to an eased value through an extension method on the ease enum. Input is
 * clamped first, 0 or below giving 0 and 1 or above giving 1, so every curve meets its endpoints
 * exactly; between them the switch picks the curve, and an ease with no case falls back to linear.
 */
using Unity.Mathematics;
using UnityEngine;
//https://easings.net/ to each one

namespace NORDEVEX
{
    public static class InterpolationKit //floatINTERPOLATE Function
    {
        /// <summary>
        /// Overshoot constant for the Back curves; 2.70158 below is this plus one.
        /// </summary>
        private const float backCap = 1.70158f;
        /// <summary>
        /// Equals 2π/3, the angle factor shared by both elastic curves.
        /// </summary>
        private const float c4 = (2 * Mathf.PI) / 3;

        public static float Ease(this InterporlationEases ease, float time)
        {

            if (time <= 0)
            {
                return 0;
            }

            else if (time >= 1)
            {
                return 1;
            }
            switch (ease)
            {

                case InterporlationEases.Linear:
                    return time;
                case InterporlationEases.SineIn:
                    return 1 - math.cos((time * math.PI) / 2);
                case InterporlationEases.SineOut:
                    return math.sin((time * math.PI) / 2);
                case InterporlationEases.QuadraticIn:
                    return time * time;
                case InterporlationEases.QuadraticOut:
                    return 1 - (1 - time) * (1 - time);
                case InterporlationEases.CubicIn:
                    return time * time * time;
                case InterporlationEases.CubicOut:
                    return 1 - Mathf.Pow(1 - time, 3);
                case InterporlationEases.QuarticIn:
                    return time * time * time * time;
                case InterporlationEases.QuarticOut:
                    return 1 - Mathf.Pow(1 - time, 4);
                case InterporlationEases.ExponentialIn:
                    if (time == 0)
                        return 0;
                    return Mathf.Pow(2, 10 * time - 10);
                case InterporlationEases.ExponentialOut:
                    if (time >= 1)
                        return 1;
                    return 1 - Mathf.Pow(2, -10 * time);
                case InterporlationEases.ElasticIn:
                    return -Mathf.Pow(2, 10 * time - 10) * Mathf.Sin((time * 10 - 10.75f) * c4);
                case InterporlationEases.ElasticOut:
                    return Mathf.Pow(2, -10 * time) * Mathf.Sin((time * 10 - 0.75f) * c4) + 1;
                case InterporlationEases.BackIn:
                    // Dips below 0 before rising: at 0.5 it gives 0.3377 - 0.4254 = -0.0877.
                    return 2.70158f * time * time * time - backCap * time * time;
                case InterporlationEases.BackOut:
                    // Mirror of BackIn, overshooting past 1: at 0.5 it gives 1 - 0.3377 + 0.4254 =
                    // 1.0877.
                    return 1 + 2.70158f * Mathf.Pow(time - 1, 3) + backCap * Mathf.Pow(time - 1, 2);
                case InterporlationEases.BounceOut:
                    {
                        // Four parabolic arcs split at 1, 2 and 2.5 over 2.75; each later arc
                        // rests on a higher floor (0.75, 0.9375, 0.984375), so the bounces shrink
                        // toward 1.
                        float n1 = 7.5625f;
                        float d1 = 2.75f;
                        if (time < 1 / d1)
                        {
                            return n1 * time * time;
                        }
                        else if (time < 2 / d1)
                        {
                            // The assignment inside the expression shifts time before both factors
                            // read it, so the shifted value is squared: at 0.5, 7.5625 × (0.5 -
                            // 0.5455)² + 0.75 = 0.7656.
                            return n1 * (time -= 1.5f / d1) * time + 0.75f;
                        }
                        else if (time < 2.5 / d1)
                        {
                            return n1 * (time -= 2.25f / d1) * time + 0.9375f;
                        }
                        else
                        {
                            return n1 * (time -= 2.625f / d1) * time + 0.984375f;
                        }
                    }
                case InterporlationEases.BounceBack:
                    {
                        float n1 = 7.5625f;
                        float d1 = 2.75f;
                        // The first 30% of progress falls from 1 to 0 as (1 - t)², e.g. time 0.15
                        // gives t = 0.5 and 0.25; the rest is rescaled to 0–1 and runs the
                        // BounceOut arcs.
                        float d = 0.3f;
                        if (time < d)
                        {
                            time = time / d;
                            return 1 - time * (2 - time);
                        }
                        time = (time - d) / (1 - d);
                        if (time < 1 / d1)
                        {
                            return n1 * time * time;
                        }
                        else if (time < 2 / d1)
                        {
                            return n1 * (time -= 1.5f / d1) * time + 0.75f;
                        }
                        else if (time < 2.5 / d1)
                        {
                            return n1 * (time -= 2.25f / d1) * time + 0.9375f;
                        }
                        else
                        {
                            return n1 * (time -= 2.625f / d1) * time + 0.984375f;
                        }
                    }
                // Same formula as QuadraticOut.
                case InterporlationEases.QuadOut:
                    return 1 - (1 - time) * (1 - time);

            }

            // Reached only by eases without a case, which act as linear.
            return time;
        }

    }
}
