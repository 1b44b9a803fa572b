using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using VContainer;
using Xunit;

namespace NORDEVEX.Tests
{
    public class EnemyAbilityTests
    {
        static T Service<T>() => CoreLifetimeScope.SharedContainer.Resolve<T>();

        static World StartWithHeroAt(float3 heroPos)
        {
            var world = Game.Start();
            Service<HeroPositionProvider>().TargetPosition3 = heroPos;
            return world;
        }

        static Entity Enemy(World world, AbilityComponent ability, float3 pos = default)
        {
            var em = world.EntityManager;
            var e = em.CreateEntity();
            em.AddComponentData(e, new Translation { Value = pos });
            em.AddComponentData(e, new Rotation { Value = quaternion.identity });
            em.AddComponentData(e, new LocalToWorld { Value = float4x4.identity });
            em.AddComponentData(e, ability);
            em.AddComponentData(e, new AnimatorComponent { currentState = AnimStateID.Running });
            em.AddComponentData(e, new FrameControlComponent { fps = 30, speed = 1, trackCount = 2, tracks = new int3(20, 21, 0), trackSpeeds = 1 });
            em.AddComponentData(e, new DisplayFrame());
            em.AddComponentData(e, new UnitMoveComponent { enemyID = EnemyID.Boss_10001, levelSpeedMod = 1f, hitDistance = 1f });
            em.AddComponentData(e, new UnitStatComponent { enemyID = EnemyID.Boss_10001, health = 50, maxHealth = 50, damageProjectile = 7f, attackSkillChance = 1f });
            em.AddComponentData(e, new AnimationDataComponent
            {
                animationDataRef = world.GetExistingSystem<AnimatorSystem>().GetAnimationDataDescription(EnemyID.Boss_10001)
            });
            em.AddComponentData(e, new SeekTarget { speed = 2f, defaultSpeed = 2f, rotationSpeed = 0.5f });
            return e;
        }

        static AbilityComponent Routine(AbilitySpawnID spawnID) => new AbilityComponent
        {
            activationType = UnitAbilityActivationType.Routine, activationCondition = UnitAbilityActivationCondition.None,
            abilityType = UnitAbilityType.SpawnEntity, spawnID = spawnID, withinRadius = 10f, cooldownTime = 1f,
            abilitySoundID = GameSoundID.ATTRACT_EXP
        };

        static EnemyProjectileComponent[] Projectiles(World world) =>
            world.EntityManager.CreateEntityQuery(typeof(EnemyProjectileComponent)).ToComponentDataArray<EnemyProjectileComponent>(Unity.Collections.Allocator.Temp).ToArray();

        static void Frames(World world, int count)
        {
            for (var i = 0; i < count; i++) Game.Frame(world);
        }

        [Fact]
        public void EnemyInRangeFiresAProjectileWhenItsCooldownRunsOut()
        {
            var world = StartWithHeroAt(new float3(0, 0, 5));
            Enemy(world, Routine((AbilitySpawnID)1));
            Frames(world, 3);

            var projectile = Assert.Single(Projectiles(world));
            Assert.Equal(7f, projectile.damage);
            Assert.Equal(new float3(0, 0, 5), projectile.targetPosition);
            Assert.True(math.dot(projectile.direction, new float3(0, 0, 1)) > 0.99f);
            Assert.Equal(1, Service<ImpactSpawner>().MuzzleCount);
            Assert.Equal(1, Service<SoundPlayer>().PlayCounts[GameSoundID.ATTRACT_EXP]);
        }
    }
}
