// The loot of broken props: a random type, and per type an attract distance (0 keeps the prefab's) and its rotation data.
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace NORDEVEX
{
    public class BreakableEntityProvider : IBreakableEntityProvider
    {
        private static readonly BreakableEntityType[] Types =
            Array.FindAll((BreakableEntityType[])Enum.GetValues(typeof(BreakableEntityType)), t => t != BreakableEntityType.RANDOM);

        private Unity.Mathematics.Random _random = new Unity.Mathematics.Random(1);
        public Dictionary<BreakableEntityType, float> AttractDistances { get; } = new Dictionary<BreakableEntityType, float>();

        public BreakableEntityType GetRandomType()
        {
            return Types[_random.NextInt(0, Types.Length)];
        }

        public float GetAttractDistance(BreakableEntityType type)
        {
            return AttractDistances.TryGetValue(type, out var distance) ? distance : 0f;
        }

        public BreakableEntityTypeData GetBreakableEntityTypeData(BreakableEntityType type)
        {
            return new BreakableEntityTypeData { rotation = quaternion.identity };
        }
    }
}
