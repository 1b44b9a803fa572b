// The loot of broken props: a random type among those the EntityPropManifest holds a prefab for, and per type the
// attract distance (0 keeps the prefab's) and rotation data of its manifest entry.
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    public class BreakableEntityProvider : IBreakableEntityProvider
    {
        private readonly List<BreakableEntityPropInfo> _props = Resources.Load<EntityPropManifest>("Manifests/EntityPropManifest").breakableEntityProps;

        private Unity.Mathematics.Random _random = new Unity.Mathematics.Random(1);

        public BreakableEntityType GetRandomType()
        {
            return _props[_random.NextInt(0, _props.Count)].breakableEntityType;
        }

        public float GetAttractDistance(BreakableEntityType type)
        {
            return Entry(type).attractDistance;
        }

        public BreakableEntityTypeData GetBreakableEntityTypeData(BreakableEntityType type)
        {
            return Entry(type).typeData;
        }

        private BreakableEntityPropInfo Entry(BreakableEntityType type)
        {
            return _props.Find(p => p.breakableEntityType == type);
        }
    }
}
