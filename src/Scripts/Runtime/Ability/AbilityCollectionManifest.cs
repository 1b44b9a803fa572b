/*
 * Asset created from the Database/AbilityCollectionManifest menu that lists ability collections.
 * Each entry pairs an AbilityCollectionID with its AbilityCollectionInfo and a list of dynamic
 * entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/AbilityCollectionManifest")]
    public class AbilityCollectionManifest : ScriptableObject
    {
        //These are items in the manifest
        public List<AbilityCollectionItem> list;
    }

    [Serializable]
    public class AbilityCollectionItem
    {
        public AbilityCollectionID collectionID;
        public AbilityCollectionInfo abilityInfo;
        public List<abilityDynamicCollectionItem> dynamicAbilityInfo;
    }
}
