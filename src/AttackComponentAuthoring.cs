/*
 * Converts an attack GameObject into an entity with one AttackComponent, copying its damage, crit,
 * passthrough, proc and hit settings straight from the inspector. Every field except enProc is
 * bound one to one with RegisterBinding, and the float2 and float3 fields are bound per axis.
 * enProc is a GameObject reference. DeclareReferencedPrefabs adds it to the conversion, and
 * Convert then replaces it with its converted entity through GetPrimaryEntity. The conversion
 * workflow runs the declaration before Convert, which is why the lookup can find an entity.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using Unity.Entities.Hybrid.Internal;
using System.Collections.Generic;

namespace NORDEVEX
{
	/// <summary>
	/// IDeclareReferencedPrefabs is needed alongside conversion because enProc points at another
	/// GameObject that must be converted as well.
	/// </summary>
	[DisallowMultipleComponent]
	public class AttackComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity, IDeclareReferencedPrefabs
	{
				/// <summary>
				/// useDamageRange, damage and damageRange are all copied whatever the flag holds,
				/// so the component stores both the single value and the range.
				/// </summary>
				[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.useDamageRange))]
		public bool useDamageRange;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.damage))]
		public float damage;
		/// <summary>
		/// damageRange has two bindings, .x and .y, one for each lane of the float2.
		/// </summary>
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
		/// <summary>
		/// forceOrigin is copied exactly as typed. No transform is applied during conversion, so it
		/// stays in the coordinates entered in the inspector.
		/// </summary>
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.forceOrigin) + ".x", true)]
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.forceOrigin) + ".y", true)]
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.forceOrigin) + ".z", true)]
		public float3 forceOrigin;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.impactType))]
		public ImpactType impactType;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.alwayPassthrough))]
		public bool alwayPassthrough;
		/// <summary>
		/// passthroughCount and numberPassThrough are separate ints, copied independently alongside
		/// alwayPassthrough and ratioDamagePassThrough. Convert does not derive any of them from
		/// another.
		/// </summary>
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
		/// <summary>
		/// critProc is a short, so the inspector holds it within -32768 to 32767 before it is
		/// copied.
		/// </summary>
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
		/// <summary>
		/// procData and procData2 are each bound as a whole field rather than member by member, and
		/// each is carried over by one assignment in Convert.
		/// </summary>
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.procData))]
		public ProcData procData;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.damageScaleAtMaxDistance))]
		public float damageScaleAtMaxDistance;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.damageScalingDistance))]
		public float damageScalingDistance;
		[RegisterBinding(typeof(AttackComponent), nameof(AttackComponent.manually))]
		public bool manually;
		/// <summary>
		/// delay is a double, unlike the float timing fields, and it is copied without narrowing.
		/// </summary>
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
		/// <summary>
		/// enProc has no RegisterBinding because the component stores an Entity, not a GameObject.
		/// Convert fills that field by lookup instead of by copy.
		/// </summary>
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
		/// <summary>
		/// chanceGiveItemOnHit is a float2 bound per lane, with one binding for .x and one for .y.
		/// </summary>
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

		/// <summary>
		/// This runs after DeclareReferencedPrefabs has listed enProc, so by this point the
		/// referenced GameObject has a converted entity that can be looked up.
		/// </summary>
		public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
		{
			AttackComponent component = new AttackComponent();
			component.useDamageRange = useDamageRange;
			component.damage = damage;
			component.damageRange = damageRange;
			component.weapon = weapon;
			component.itemInstanceID = itemInstanceID;
			component.shakeType = shakeType;
			component.discard = discard;
			component.force = force;
			component.forceOrigin = forceOrigin;
			component.impactType = impactType;
			component.alwayPassthrough = alwayPassthrough;
			component.passthroughCount = passthroughCount;
			component.ratioDamagePassThrough = ratioDamagePassThrough;
			component.numberPassThrough = numberPassThrough;
			component.critChance = critChance;
			component.critModifier = critModifier;
			component.passthroughOnCrit = passthroughOnCrit;
			component.critProc = critProc;
			component.multihit = multihit;
			component.isHit = isHit;
			component.lifesteal = lifesteal;
			component.extraLifeStealOnKill = extraLifeStealOnKill;
			component.id = id;
			component.duration = duration;
			component.isStartDeactive = isStartDeactive;
			component.hasProc = hasProc;
			component.procData = procData;
			component.damageScaleAtMaxDistance = damageScaleAtMaxDistance;
			component.damageScalingDistance = damageScalingDistance;
			component.manually = manually;
			component.delay = delay;
			component.hitEnemies = hitEnemies;
			component.hitBreakables = hitBreakables;
			component.discardBreakable = discardBreakable;
			component.stampReset = stampReset;
			component.noDamageNoHit = noDamageNoHit;
			component.changeLogicPassthrough = changeLogicPassthrough;
			component.useDiscardAtk = useDiscardAtk;
			// GetPrimaryEntity returns the entity produced for enProc's GameObject. That mapping
			// exists only because DeclareReferencedPrefabs added the GameObject to the conversion.
			component.enProc = conversionSystem.GetPrimaryEntity(enProc);
			component.cleanByDislocating = cleanByDislocating;
			component.forceCleanDislocating = forceCleanDislocating;
			component.useAtkShared = useAtkShared;
			component.cantDoMainProcEventHandler = cantDoMainProcEventHandler;
			component.forceProcEventHandler = forceProcEventHandler;
			component.chanceGiveItemOnHit = chanceGiveItemOnHit;
			component.killTrack = killTrack;
			component.procData2 = procData2;
			component.changeImpactOnLastHit = changeImpactOnLastHit;
			component.secondImpact = secondImpact;
			// Every value is set before this call because the struct is added by value. Later
			// writes to the local variable would not reach the entity.
			dstManager.AddComponentData(entity, component);
		}
		/// <summary>
		/// Adds enProc to referencedPrefabs through the helper used by generated authoring
		/// components. The conversion then also converts that GameObject, which lets Convert
		/// resolve it.
		/// </summary>
		public void DeclareReferencedPrefabs(List<GameObject> referencedPrefabs)
		{
			GeneratedAuthoringComponentImplementation.AddReferencedPrefab(referencedPrefabs, enProc);
		}
	}
}
