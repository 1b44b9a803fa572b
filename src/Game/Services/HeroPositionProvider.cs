// The hero's position, set by the host's hero each frame; the hero faces +Z.
using Unity.Mathematics;

namespace NORDEVEX
{
    public class HeroPositionProvider : IHeroPositionProvider
    {
        public float3 TargetPosition3 { get; set; }

        public float3 GetTargetForward()
        {
            return new float3(0f, 0f, 1f);
        }
    }
}
