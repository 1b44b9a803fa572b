/*
 * Byte-sized clean-up mode; None, the first member, is the default.
 */
namespace NORDEVEX
{
    public enum CleanType : byte
    {
        None,
        CleanParticleSystem,
    }
}
