/*
 * Holds one WorldNumberSetting in an asset that the editor's Create menu can make.
 */
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(fileName = "WorldNumberScripableObject", menuName = "WaifuSurvivors/WorldNumberScripableObject", order = 0)]
    public class WorldNumberScripableObject : ScriptableObject
    {
        public WorldNumberSetting worldNumberSetting;
    }
}
