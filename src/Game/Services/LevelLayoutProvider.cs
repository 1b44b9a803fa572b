// The level's rect on XZ (xy the min corner, zw the size).
using Unity.Mathematics;

namespace NORDEVEX
{
    public class LevelLayoutProvider : ILevelLayoutProvider
    {
        public float4 GetLevelLayoutRect()
        {
            return new float4(-100f, -100f, 200f, 200f);
        }
    }
}
