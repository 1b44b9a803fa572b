/*
 * Turns the remaining lifetime into an age from 0 to 1; e.g. totalLifetime 4 with lifetime 1 left
 * gives 0.75.
 */
using NORDEVEX.Compute;
using NORDEVEX.Data;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    // 这是一个专门负责状态计算的System
    public class EntityAgeSystem : SystemBase
    {
        protected override void OnUpdate()
        {
            // 有一个EntityAge版的生命期
            Entities.WithName("EntityAgeSystem").ForEach((ref LifeTimeComponent lt, ref EntityAge age) =>
            {
                // A nonpositive total skips the division and leaves age unchanged.
                if (lt.totalLifetime > 0)
                {
                    age.Value = 1 - lt.lifetime / lt.totalLifetime;
                }
            }).ScheduleParallel();
        }
    }
}
