/*
 * Three projectile enums, each with an alias: Linear equals Straight, None equals Normal, and
 * DestroyEntity equals Immediately, so each pair compares equal.
 */
namespace NORDEVEX
{
    public enum ProjectileOrbitType
    {
        Straight,
        Curve,
        Return, // boomerang
        Circlic,
        Linear = Straight
    }

    public enum ProjectileParticleKeepTrail
    {
        Normal, // default
        CrossbowTornado,
        Throwing,
        IceCrossbow,
        None = Normal
    }

    public enum ProjectileCleanMode : byte
    {
        Immediately,
        ParticleSystem,
        InvokeEvent,
        ParticleSystemKeepTrail,
        DestroyEntity = Immediately,
    }
}
