/*
 * Enum of easing curves with in and out variants; members count from 0, so Linear is the default.
 */
namespace NORDEVEX
{
    public enum InterporlationEases
    {
        Linear,
        QuadraticIn,
        QuadraticOut,
        CubicIn,
        CubicOut,
        QuarticIn,
        QuarticOut,
        ExponentialIn,
        ExponentialOut,
        ElasticIn,
        ElasticOut,
        BackIn,
        BackOut,
        BounceOut,
        BounceBack,
        SineIn,
        SineOut,
        QuadOut
    }
}
