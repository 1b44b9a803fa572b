/*
 * An inspector-serializable pairing of an ability with a chance slider that is limited to the
 * range 0 to 1.
 */
using System;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct abilityDynamicCollectionItem
    {
        [Range(0, 1)]
        public float        activeChance;
        public AbilityComponent ability;
    }
}
