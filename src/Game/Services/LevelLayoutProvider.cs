// The level's rect on XZ (xy the min corner, zw the size); set by the host's level.
using Unity.Mathematics;

namespace NORDEVEX
{
    public class LevelLayoutProvider : ILevelLayoutProvider
    {
        public float4 LevelLayoutRect { get; set; } = new float4(-100f, -100f, 200f, 200f);

        public float4 GetLevelLayoutRect()
        {
            return LevelLayoutRect;
        }
    }
}
