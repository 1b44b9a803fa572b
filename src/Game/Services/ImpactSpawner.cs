// Muzzle flashes and impacts only show: counted. Kills with a status are counted per status id.
using System.Collections.Generic;
using Unity.Collections;
using Unity.Mathematics;

namespace NORDEVEX
{
    public class ImpactSpawner : IImpactSpawner
    {
        public int MuzzleCount { get; set; }
        public int ImpactCount { get; set; }
        public Dictionary<int, int> KillsWithStatus { get; } = new Dictionary<int, int>();

        /// <summary>
        /// Position, rotation and id are ignored; only the total grows.
        /// </summary>
        public void SpawnMuzzle(MuzzleID muzzleID, float3 position, quaternion rotation)
        {
            MuzzleCount++;
        }

        public void SpawnImpacts(NativeList<ImpactPoint> impacts)
        {
            ImpactCount += impacts.Length;
        }

        public void SpawnImpacts(ImpactPoint impact)
        {
            ImpactCount++;
        }

        /// <summary>
        /// Every value adds one, not every key: a map holding three kills under status id 2 raises
        /// KillsWithStatus[2] by 3. Totals add up across calls and are never reset here.
        /// </summary>
        public void SpawnItemByKillWithStatusData(NativeParallelMultiHashMap<int, EnemyKilledData> killWithStatus)
        {
            foreach (var pair in killWithStatus)
            {
                // A missing key leaves count at 0, so its first kill stores 1.
                KillsWithStatus.TryGetValue(pair.Key, out var count);
                KillsWithStatus[pair.Key] = count + 1;
            }
        }
    }
}
