/*
 * Converts authored unit stats into a UnitStatComponent on the entity: identity and ability enums,
 * reward counts, health and damage values, flags, and a float4 named parameters. Convert copies
 * each field verbatim into a new component and adds it in one call; nothing is derived, clamped or
 * cross-checked.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
    [DisallowMultipleComponent]
    public class UnitStatComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        
        /// <summary>
        /// Separate from UnitMoveComponentAuthoring.enemyID; the two are authored and copied
        /// independently.
        /// </summary>
        [RegisterBinding(typeof(UnitStatComponent), "enemyID")]
        public EnemyID enemyID;

        [RegisterBinding(typeof(UnitStatComponent), "isBoss")]
        public bool isBoss;

        [RegisterBinding(typeof(UnitStatComponent), "isBerserk")]
        public bool isBerserk;

        [RegisterBinding(typeof(UnitStatComponent), "abilityCollectionID")]
        public AbilityCollectionID abilityCollectionID;

        [RegisterBinding(typeof(UnitStatComponent), "isAbilitySwitch")]
        public bool isAbilitySwitch;

        /// <summary>
        /// experience, gold and material are ints copied as is, and a negative value is not
        /// rejected.
        /// </summary>
        [RegisterBinding(typeof(UnitStatComponent), "experience")]
        public int experience;

        [RegisterBinding(typeof(UnitStatComponent), "gold")]
        public int gold;

        [RegisterBinding(typeof(UnitStatComponent), "material")]
        public int material;

        /// <summary>
        /// attackSkillChance is copied without a 0 to 1 clamp, so 1.5 stays 1.5.
        /// </summary>
        [RegisterBinding(typeof(UnitStatComponent), "attackSkillChance")]
        public float attackSkillChance;

        [RegisterBinding(typeof(UnitStatComponent), "relocate")]
        public bool relocate;

        /// <summary>
        /// Convert does not relate health to maxHealth: health 150 with maxHealth 100 arrives as
        /// 150 and 100.
        /// </summary>
        [RegisterBinding(typeof(UnitStatComponent), "health")]
        public float health;

        [RegisterBinding(typeof(UnitStatComponent), "maxHealth")]
        public float maxHealth;

        /// <summary>
        /// damage, damageProjectile and damageMod are stored side by side; Convert does not combine
        /// them, so damage 10 with damageMod 2 stays 10 and 2.
        /// </summary>
        [RegisterBinding(typeof(UnitStatComponent), "damage")]
        public float damage;

        [RegisterBinding(typeof(UnitStatComponent), "damageProjectile")]
        public float damageProjectile;

        [RegisterBinding(typeof(UnitStatComponent), "damageMod")]
        public float damageMod;

        [RegisterBinding(typeof(UnitStatComponent), "flashTime")]
        public float flashTime;

        [RegisterBinding(typeof(UnitStatComponent), "discardExp")]
        public bool discardExp;

        [RegisterBinding(typeof(UnitStatComponent), "variantScale")]
        public float variantScale;

        [RegisterBinding(typeof(UnitStatComponent), "hasLoot")]
        public bool hasLoot;

        /// <summary>
        /// Bound per lane, x through w, and copied together as one float4.
        /// </summary>
        [RegisterBinding(typeof(UnitStatComponent), "parameters.x", true)]
        [RegisterBinding(typeof(UnitStatComponent), "parameters.y", true)]
        [RegisterBinding(typeof(UnitStatComponent), "parameters.z", true)]
        [RegisterBinding(typeof(UnitStatComponent), "parameters.w", true)]
        public float4 parameters;

        /// <summary>
        /// Each component field is assigned from the authoring field of the same name, so a new
        /// stat needs both a binding above and a line here.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var itemData = new UnitStatComponent();

            itemData.enemyID = enemyID;
            itemData.isBoss = isBoss;
            itemData.isBerserk = isBerserk;
            itemData.abilityCollectionID = abilityCollectionID;
            itemData.isAbilitySwitch = isAbilitySwitch;
            itemData.experience = experience;
            itemData.gold = gold;
            itemData.material = material;
            itemData.attackSkillChance = attackSkillChance;
            itemData.relocate = relocate;
            itemData.health = health;
            itemData.maxHealth = maxHealth;
            itemData.damage = damage;
            itemData.damageProjectile = damageProjectile;
            itemData.damageMod = damageMod;
            itemData.flashTime = flashTime;
            itemData.discardExp = discardExp;
            itemData.variantScale = variantScale;
            itemData.hasLoot = hasLoot;
            itemData.parameters = parameters;
            dstManager.AddComponentData(entity, itemData);
        }
    }
}
