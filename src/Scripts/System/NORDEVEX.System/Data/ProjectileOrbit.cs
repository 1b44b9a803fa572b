namespace NORDEVEX
{
    public enum ProjectileOrbitType
    {
        Straight,
        Curve,
        Return, // boomerang
        Circlic
    }

    public enum ProjectileParticleKeepTrail
    {
        Normal, // default
        CrossbowTornado,
        Throwing,
        IceCrossbow
    }

    public enum ProjectileCleanMode : byte
    {
        Immediately,
        ParticleSystem,
        InvokeEvent,
        ParticleSystemKeepTrail,
    }
}
