using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using Unity.Entities.Hybrid.Internal;
using System.Collections.Generic;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class AttackComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity, IDeclareReferencedPrefabs
	{
				[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.useDamageRange))]
		public bool useDamageRange;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.damage))]
		public float damage;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.damageRange) + ".x", true)]
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.damageRange) + ".y", true)]
		public float2 damageRange;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.weapon))]
		public ItemID weapon;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.itemInstanceID))]
		public int itemInstanceID;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.shakeType))]
		public ShakeType shakeType;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.discard))]
		public bool discard;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.force))]
		public float force;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.forceOrigin) + ".x", true)]
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.forceOrigin) + ".y", true)]
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.forceOrigin) + ".z", true)]
		public float3 forceOrigin;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.impactType))]
		public ImpactType impactType;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.alwayPassthrough))]
		public bool alwayPassthrough;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.passthroughCount))]
		public int passthroughCount;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.ratioDamagePassThrough))]
		public float ratioDamagePassThrough;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.numberPassThrough))]
		public int numberPassThrough;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.critChance))]
		public float critChance;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.critModifier))]
		public float critModifier;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.passthroughOnCrit))]
		public bool passthroughOnCrit;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.critProc))]
		public short critProc;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.multihit))]
		public bool multihit;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.isHit))]
		public bool isHit;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.lifesteal))]
		public float lifesteal;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.extraLifeStealOnKill))]
		public float extraLifeStealOnKill;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.id))]
		public int id;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.duration))]
		public float duration;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.isStartDeactive))]
		public bool isStartDeactive;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.hasProc))]
		public bool hasProc;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.procData))]
		public ProcData procData;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.damageScaleAtMaxDistance))]
		public float damageScaleAtMaxDistance;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.damageScalingDistance))]
		public float damageScalingDistance;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.manually))]
		public bool manually;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.delay))]
		public double delay;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.hitEnemies))]
		public bool hitEnemies;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.hitBreakables))]
		public bool hitBreakables;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.discardBreakable))]
		public bool discardBreakable;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.stampReset))]
		public bool stampReset;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.noDamageNoHit))]
		public bool noDamageNoHit;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.changeLogicPassthrough))]
		public bool changeLogicPassthrough;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.useDiscardAtk))]
		public bool useDiscardAtk;
		public GameObject enProc;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.cleanByDislocating))]
		public bool cleanByDislocating;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.forceCleanDislocating))]
		public bool forceCleanDislocating;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.useAtkShared))]
		public bool useAtkShared;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.cantDoMainProcEventHandler))]
		public bool cantDoMainProcEventHandler;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.forceProcEventHandler))]
		public bool forceProcEventHandler;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.chanceGiveItemOnHit) + ".x", true)]
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.chanceGiveItemOnHit) + ".y", true)]
		public float2 chanceGiveItemOnHit;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.killTrack))]
		public bool killTrack;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.procData2))]
		public ProcData procData2;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.changeImpactOnLastHit))]
		public bool changeImpactOnLastHit;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.secondImpact))]
		public ImpactType secondImpact;

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			AttackComponent __component = new AttackComponent();
						__component.useDamageRange = useDamageRange;
			__component.damage = damage;
			__component.damageRange = damageRange;
			__component.weapon = weapon;
			__component.itemInstanceID = itemInstanceID;
			__component.shakeType = shakeType;
			__component.discard = discard;
			__component.force = force;
			__component.forceOrigin = forceOrigin;
			__component.impactType = impactType;
			__component.alwayPassthrough = alwayPassthrough;
			__component.passthroughCount = passthroughCount;
			__component.ratioDamagePassThrough = ratioDamagePassThrough;
			__component.numberPassThrough = numberPassThrough;
			__component.critChance = critChance;
			__component.critModifier = critModifier;
			__component.passthroughOnCrit = passthroughOnCrit;
			__component.critProc = critProc;
			__component.multihit = multihit;
			__component.isHit = isHit;
			__component.lifesteal = lifesteal;
			__component.extraLifeStealOnKill = extraLifeStealOnKill;
			__component.id = id;
			__component.duration = duration;
			__component.isStartDeactive = isStartDeactive;
			__component.hasProc = hasProc;
			__component.procData = procData;
			__component.damageScaleAtMaxDistance = damageScaleAtMaxDistance;
			__component.damageScalingDistance = damageScalingDistance;
			__component.manually = manually;
			__component.delay = delay;
			__component.hitEnemies = hitEnemies;
			__component.hitBreakables = hitBreakables;
			__component.discardBreakable = discardBreakable;
			__component.stampReset = stampReset;
			__component.noDamageNoHit = noDamageNoHit;
			__component.changeLogicPassthrough = changeLogicPassthrough;
			__component.useDiscardAtk = useDiscardAtk;
			__component.enProc = __conversionSystem.GetPrimaryEntity(enProc);
			__component.cleanByDislocating = cleanByDislocating;
			__component.forceCleanDislocating = forceCleanDislocating;
			__component.useAtkShared = useAtkShared;
			__component.cantDoMainProcEventHandler = cantDoMainProcEventHandler;
			__component.forceProcEventHandler = forceProcEventHandler;
			__component.chanceGiveItemOnHit = chanceGiveItemOnHit;
			__component.killTrack = killTrack;
			__component.procData2 = procData2;
			__component.changeImpactOnLastHit = changeImpactOnLastHit;
			__component.secondImpact = secondImpact;
			__dstManager.AddComponentData(__entity, __component);
		}
		public void DeclareReferencedPrefabs(List<GameObject> __referencedPrefabs)
		{
			GeneratedAuthoringComponentImplementation.AddReferencedPrefab(__referencedPrefabs, enProc);
		}
	}
}
