// The hero's position and forward, set by the host's hero each frame; the forward is +Z until the host sets it.
using Unity.Mathematics;

namespace NORDEVEX
{
    public class HeroPositionProvider : IHeroPositionProvider
    {
        public float3 TargetPosition3 { get; set; }
        public float3 TargetForward { get; set; } = new float3(0f, 0f, 1f);

        public float3 GetTargetForward()
        {
            return TargetForward;
        }
    }
}
