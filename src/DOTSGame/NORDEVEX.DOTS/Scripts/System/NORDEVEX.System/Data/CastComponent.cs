/*
 * Plain value holding, in double precision, the remaining lifetime until the next cast.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct CastingStamp
    {
        public double lifetimeToNextCasting;
    }

}
