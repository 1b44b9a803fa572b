/*
 * Declares ability data for units in ECS. AbilityComponent is an unmanaged component, and Unity
 * generates its authoring MonoBehaviour. It packs enum ids, flags, floats, counters, a timer and a
 * float3 position into one struct. AbilityCollectionInfo wraps one such component by value
 * together with a flag, and AbilityDynamicItemInfo pairs one with a float inside a blob array. The
 * short-backed enums supply the ids stored in these fields.
 */
using System;
using NORDEVEX.Addressable;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;


namespace NORDEVEX
{	
	[Serializable]
	[GenerateAuthoringComponent]
	public struct AbilityComponent : IComponentData
	{
		public UnitAbilityActivationType activationType;
		public UnitAbilityActivationCondition activationCondition;
		public UnitAbilityType abilityType;
		
		public bool stopAndSpawn;
		public float cooldownTime;
		public float withinRadius;
		public AbilitySpawnID spawnID;
		public AbilitySpawnID additionalSpawnID;
		public AbilityActionID actionID;
		public GameSoundID abilitySoundID;
		
		public bool removalOnActivation;
		public bool autoActivateOnDeath;

		public bool isAccelerateOverTime;
		public bool activateWhileAccelerate;

		public bool hasEliteMovement;

		public AnimStateID sourceAnimStateID;
		public AnimStateID targetAnimStateID;
		public AnimStateID additionalTargetAnimStateID;
		public bool useAnimTurnIntoOtherUnit;
		public int targetTrackId;
		public bool smoothWrapAnimation;
		public float targetFrame;
		public bool useSeekFrame;
		public float validAfter;
		public float abilityDuration;
		public float additionalAbilityDuration;
		
		public float4 abilityParameter; // for custom ability data if needed

		public bool isActivating; // practical purpose for animation and delay
		public int activationCount;
		
		public bool isOperating; // practical purpose for animation looping
		public bool isComboAttacking; // attack that is a combo with different ability, updated only the specific ability and the combo abilities.
		public bool comboAttacked;
		
		public float timer;

		public float3 indicatedSpawnPos;
    }

	[Serializable]
	public struct AbilityCollectionInfo
	{		
		public AbilityComponent unitAbilityInfo;
		public bool hasDynamicCollection;
	}

	/// <summary>
	/// Members after None count up by one, so Respawn is 1 and RandomizeSpawnEntity is 17;
	/// inserting a member mid-list renumbers every later one and changes what stored values mean.
	/// </summary>
	public enum AbilityActionID : short
	{
		None = 0,
		Respawn,
		Phase,
		PhaseIfOutOfSight,
		HoundCharge,
		Spring,
		Pull,
		SpawnEntityUponDeath,
		SpawnEntityOneTimeByCooldown,
		SpeedUp,
		ChargingProjectileOnDelay,
		AimingFollowPlayer,
		TeleportNearPlayer,
		ErraticMovement,
		JumpAttack,
		SuicideCharge,
		GroundSlamJump,
		RandomizeSpawnEntity,
	}

	public enum AbilityCollectionID : short
	{
		None = 0,
		SkeletonNecromancer_SpawnEntity,
	}
	
	/// <summary>
	/// BlobArray data lives only in blob memory, so this struct has to be built through a
	/// BlobBuilder and read by ref via a BlobAssetReference; count is a field separate from the
	/// array's own Length.
	/// </summary>
	public struct AbilityDynamicCollectionInfo
	{
    	public int count;
    	public BlobArray<AbilityDynamicItemInfo> dynamicAbilityInfo;
	}

	public struct AbilityDynamicItemInfo
	{
		public float activeChance;
		public AbilityComponent ability;
	}

}
