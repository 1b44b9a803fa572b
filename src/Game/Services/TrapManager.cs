// Spike castings only show: recorded.
using System.Collections.Generic;
using Unity.Mathematics;

namespace NORDEVEX
{
    public class TrapManager : ITrapManager
    {
        public List<(TrapID trapID, float3 position, quaternion rotation)> SpikesCastings { get; } =
            new List<(TrapID trapID, float3 position, quaternion rotation)>();

        /// <summary>
        /// Each call appends one entry in call order; duplicates are kept and the list is never
        /// cleared here.
        /// </summary>
        public void SpawnSpikesCasting(TrapID trapID, float3 position, quaternion rotation)
        {
            SpikesCastings.Add((trapID, position, rotation));
        }
    }
}
