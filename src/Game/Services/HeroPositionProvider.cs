// The hero's position and facing, set by the host's hero each frame.
using Unity.Mathematics;

namespace NORDEVEX
{
    public class HeroPositionProvider : IHeroPositionProvider
    {
        public float3 TargetPosition3 { get; set; }
        public float3 Forward { get; set; } = new float3(0f, 0f, 1f);

        public float3 GetTargetForward()
        {
            return Forward;
        }
    }
}
