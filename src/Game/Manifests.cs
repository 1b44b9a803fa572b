// The game's ScriptableObject assets (loaded through Resources) and their item classes.
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Enemy data list; CoreLifetimeScope loads it from Manifests/EnemyDataManifest and registers
    /// that instance.
    /// </summary>
    public class EnemyManifest : ScriptableObject
    {
        public List<EnemyData> list = new List<EnemyData>();
    }

    [Serializable]
    public class EnemyData
    {
        public EnemyID enemyID;
        public float keepDistance;
        public KeepDistanceBehavior keepDistanceBehavior;
        public bool isElite;
        public EnemyAnimationData animationData;
        public bool enableSizeVariants;
        public Vector2 sizeVariantRange;
        /// <summary>
        /// The field initialisers give each new entry non-null nested data before any asset values
        /// are applied.
        /// </summary>
        public EnemyStreamSinkData streamSinkDownToGround = new EnemyStreamSinkData();
    }

    [Serializable]
    public class EnemyAnimationData
    {
        public AnimStateID initialState;
        public List<AnimationStateInfo> animationStates = new List<AnimationStateInfo>();
    }

    [Serializable]
    public class EnemyStreamSinkData
    {
        /// <summary>
        /// A reference to a separate VectorStream asset; unlike the nested classes it has no
        /// initialiser, so it stays null unless assigned.
        /// </summary>
        public VectorStream scaleStream;
        public float playBackSpeed;
    }

    public class AbilityEntityManifest : ScriptableObject
    {
        public List<AbilityEntityItem> list = new List<AbilityEntityItem>();
    }

    [Serializable]
    public class AbilityEntityItem
    {
        public AbilitySpawnID spawnID;
        public GameObject entityPrefab;
        public GameObject indicatorPrefab;
        public AbilitySpawnInfo spawnInfo;
        /// <summary>
        /// Each combo item pairs a prefab with a targetFrame.
        /// </summary>
        public List<ComboAttackProjectileItem> comboAttackProjectileInfo = new List<ComboAttackProjectileItem>();
    }

    [Serializable]
    public class ComboAttackProjectileItem
    {
        public GameObject entityPrefab;
        public int targetFrame;
    }

    public class EntityPropManifest : ScriptableObject
    {
        // Every prop prefab, found by GetPrefab; the other lists name which props play each part.
        public List<EntityPropInfo> props = new List<EntityPropInfo>();
        public List<EntityPropInfo> breakProps = new List<EntityPropInfo>();
        public List<EntityPropCurrencyInfo> currenciesProps = new List<EntityPropCurrencyInfo>();
        public List<EntityPropID> lifetimeBirthProps = new List<EntityPropID>();
        public List<StatusIndicatorInfo> statusIndicators = new List<StatusIndicatorInfo>();
        public List<BreakableEntityPropInfo> breakableEntityProps = new List<BreakableEntityPropInfo>();

        /// <summary>
        /// Searches props first and then breakProps, returning the first match. An ID listed in
        /// both resolves to its props entry, and an ID found in neither gives null.
        /// </summary>
        public GameObject GetPrefab(EntityPropID propID)
        {
            foreach (var p in props)
            {
                if (p.propID == propID)
                {
                    return p.prefab;
                }
            }
            foreach (var p in breakProps)
            {
                if (p.propID == propID)
                {
                    return p.prefab;
                }
            }
            return null;
        }
    }

    [Serializable]
    public class EntityPropInfo
    {
        public EntityPropID propID;
        public GameObject prefab;
    }

    [Serializable]
    public class StatusIndicatorInfo
    {
        public StatusEffectID statusID;
        public GameObject prefab;
        public GameObject prefabLowQuality;
        public GameObject additionalPrefab;
    }

    [Serializable]
    public class BreakableEntityPropInfo
    {
        public BreakableEntityType breakableEntityType;
        public GameObject prefab;
        public float attractDistance;
        public BreakableEntityTypeData typeData;
    }

    [Serializable]
    public class EntityPropCurrencyInfo
    {
        public int min;
        public EntityPropID propID;
    }

    public class EnemyChargeLineDataManifest : ScriptableObject
    {
        public List<ChargeLineData> linesData = new List<ChargeLineData>();
    }

    [Serializable]
    public class ChargeLineData
    {
        public ChargeLineID chargeLineID;
        public VectorStream3 lineStream3 = new VectorStream3();
    }

    [Serializable]
    public class VectorStream3
    {
        /// <summary>
        /// Array.Empty gives a non-null, zero-length default, so readers can take Length without a
        /// null check.
        /// </summary>
        public float3[] stream = Array.Empty<float3>();
    }

    public class AnimationStreamManifest : ScriptableObject
    {
        public List<AnimationStreamDataDescription> streamDescriptions = new List<AnimationStreamDataDescription>();
        public List<AnimationStreamDataDescription> v3trapStreamDescriptions = new List<AnimationStreamDataDescription>();
        /// <summary>
        /// Unlike the two lists above, these entries hold float3 streams inline rather than
        /// referencing a VectorStream asset.
        /// </summary>
        public List<AnimationStream3DataDescription> stream3Descriptions = new List<AnimationStream3DataDescription>();
    }

    [Serializable]
    public class AnimationStream3DataDescription
    {
        public StreamAnimationType animationType;
        public float speed;
        public VectorStream3 stream3 = new VectorStream3();
    }

    [Serializable]
    public class AnimationStreamDataDescription
    {
        public StreamAnimationType animationType;
        public float speed;
        public VectorStream scaleStream;
    }

    /// <summary>
    /// A ScriptableObject, so one float stream can be saved as its own asset and shared by several
    /// descriptions.
    /// </summary>
    public class VectorStream : ScriptableObject
    {
        public float[] stream = Array.Empty<float>();
    }

    /// <summary>
    /// Tuning values in one asset, loaded from Resources/GameConfig and registered as an instance
    /// in CoreLifetimeScope.
    /// </summary>
    public class GameConfig : ScriptableObject
    {
        public float bossAvoidanceModifier;
        public float regularAvoidanceModifier;
        public float regularAvoidanceForwardModifier;
        public float regularCollideSpeedModifier;
        public float stSystem_heroPushBackSpeedMod;
        public float avoidanceSmoothSpeed;
        public float um_ForceRetainRatio;
        public float um_ForceDepositRatio;
        public float ucCleanSystem_ForceMod;
        public float scaleMetaCurrencyEliteDrop;
        public int2 numberMetaCurrencyFinalBossDrop;
        public int2 numberMetaCurrencyNormalBossDrop;
        public int physic_SolverIterationCount;
    }
}
