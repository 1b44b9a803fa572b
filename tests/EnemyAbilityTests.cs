/*
 * Drives the enemy ability, elite movement and attack indicator systems through whole frames. Each
 * test starts a world and places the hero by writing HeroPositionProvider.TargetPosition3. It then
 * builds an enemy with the animator, frame, stat, seek and ability components those systems read,
 * and runs frames until an ability should have fired or finished. Results are read back from
 * AbilityComponent, UnitMoveComponent, SeekTarget, EliteMovementComponent and from the
 * EnemyProjectileComponent entities that abilities spawn. Some tests move the hero or the enemy
 * between frames to test range checks, tracking and cooldowns.
 */
using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Xunit;
using static NORDEVEX.Tests.Game;

namespace NORDEVEX.Tests
{
    public class EnemyAbilityTests
    {
        /// <summary>
        /// Each test gets a fresh world. The hero's position lives in a service, so later writes to
        /// the same property move the hero mid-test.
        /// </summary>
        static World StartWithHeroAt(float3 heroPos)
        {
            var world = Game.Start();
            Service<HeroPositionProvider>().TargetPosition3 = heroPos;
            return world;
        }

        /// <summary>
        /// Builds an enemy facing +z (identity rotation) with the Boss_10001 animation data, the
        /// Running state, health 50 and a projectile damage of 7, which spawned projectiles are
        /// expected to carry. SeekTarget's speed and defaultSpeed are both 2, the value that
        /// abilities changing the speed are expected to restore.
        /// </summary>
        static Entity Enemy(World world, AbilityComponent ability, float3 pos = default)
        {
            var em = world.EntityManager;
            var e = em.CreateEntity();
            em.AddComponentData(e, new Translation { Value = pos });
            em.AddComponentData(e, new Rotation { Value = quaternion.identity });
            em.AddComponentData(e, new LocalToWorld { Value = float4x4.identity });
            em.AddComponentData(e, ability);
            // Running matches sourceAnimStateID in Shot and in the anim-state-based abilities
            // below, so those abilities can start from the first frames.
            em.AddComponentData(e, new AnimatorComponent { currentState = AnimStateID.Running });
            em.AddComponentData(e, new FrameControlComponent { fps = 30, speed = 1, trackCount = 2, tracks = new int3(20, 21, 0), trackSpeeds = 1 });
            em.AddComponentData(e, new DisplayFrame());
            em.AddComponentData(e, new UnitMoveComponent { enemyID = EnemyID.Boss_10001, speedMod = 1f, levelSpeedMod = 1f, hitDistance = 1f });
            em.AddComponentData(e, new UnitStatComponent { enemyID = EnemyID.Boss_10001, health = 50, maxHealth = 50, damageProjectile = 7f, attackSkillChance = 1f });
            em.AddComponentData(e, new AnimationDataComponent
            {
                animationDataRef = world.GetExistingSystem<AnimatorSystem>().GetAnimationDataDescription(EnemyID.Boss_10001)
            });
            em.AddComponentData(e, new SeekTarget { speed = 2f, defaultSpeed = 2f, rotationSpeed = 0.5f });
            return e;
        }

        /// <summary>
        /// A routine spawn ability: it fires when the hero is within withinRadius 10 and the
        /// cooldown of 1 allows, and it plays ATTRACT_EXP, which the first test counts.
        /// </summary>
        static AbilityComponent Routine(AbilitySpawnID spawnID) => new AbilityComponent
        {
            activationType = UnitAbilityActivationType.Routine, activationCondition = UnitAbilityActivationCondition.None,
            abilityType = UnitAbilityType.SpawnEntity, spawnID = spawnID, withinRadius = 10f, cooldownTime = 1f,
            abilitySoundID = GameSoundID.ATTRACT_EXP
        };

        /// <summary>
        /// Returns every EnemyProjectileComponent in the world as values, so a count or a field
        /// check covers all spawned projectiles.
        /// </summary>
        static EnemyProjectileComponent[] Projectiles(World world) =>
            All<EnemyProjectileComponent>(world.EntityManager).Select(e => Get<EnemyProjectileComponent>(world, e)).ToArray();

        [Fact]
        public void EnemyInRangeFiresAProjectileWhenItsCooldownRunsOut()
        {
            var world = StartWithHeroAt(new float3(0, 0, 5));
            Enemy(world, Routine((AbilitySpawnID)1));
            Frames(world, 3);

            // The hero at z 5 is within withinRadius 10, so three frames give exactly one shot.
            // The shot has damage 7, taken from damageProjectile, and the hero's position as its
            // target.
            var projectile = Assert.Single(Projectiles(world));
            Assert.Equal(7f, projectile.damage);
            Assert.Equal(new float3(0, 0, 5), projectile.targetPosition);
            // The projectile's direction is expected to lie along +z, straight from the enemy at
            // the origin toward the hero.
            Assert.True(math.dot(projectile.direction, new float3(0, 0, 1)) > 0.99f);
            Assert.Equal(1, Service<ImpactSpawner>().MuzzleCount);
            Assert.Equal(1, Service<SoundPlayer>().PlayCounts[GameSoundID.ATTRACT_EXP]);
        }

        /// <summary>
        /// Components are structs, so a change has to be read, applied to the copy, and written
        /// back. This helper does all three.
        /// </summary>
        static void Set<T>(World world, Entity e, System.Func<T, T> change) where T : struct, IComponentData =>
            world.EntityManager.SetComponentData(e, change(Get<T>(world, e)));

        [Fact]
        public void AbilityFiresOnlyInRangeAndOncePerCooldown()
        {
            // At z 20, the hero is outside withinRadius 10, so ten frames spawn nothing.
            var world = StartWithHeroAt(new float3(0, 0, 20));
            Enemy(world, Routine((AbilitySpawnID)1));
            Frames(world, 10);
            Assert.Empty(Projectiles(world));

            Service<HeroPositionProvider>().TargetPosition3 = new float3(0, 0, 5);
            Frames(world, 10);
            // Once the hero is moved within range, a shot follows within ten frames. The next 40
            // frames are expected to let the cooldown of 1 allow exactly one more.
            Assert.Single(Projectiles(world));
            Frames(world, 40);
            Assert.Equal(2, Projectiles(world).Length);
        }

        /// <summary>
        /// An ability started from the animator: it goes from Running to KAMIKAZE_ATTACK, with
        /// targetFrame 125 and abilityParameter z of 30. The action and the spawn id are given by
        /// each test.
        /// </summary>
        static AbilityComponent Shot(AbilityActionID action, int spawnID) => new AbilityComponent
        {
            activationType = UnitAbilityActivationType.AnimStateBased, activationCondition = UnitAbilityActivationCondition.None,
            actionID = action, spawnID = (AbilitySpawnID)spawnID, withinRadius = 10f, cooldownTime = 1f, sourceAnimStateID = AnimStateID.Running,
            targetAnimStateID = AnimStateID.KAMIKAZE_ATTACK, additionalTargetAnimStateID = AnimStateID.KAMIKAZE_ATTACK, targetFrame = 125,
            abilityParameter = new float4(0, 0, 30, 0)
        };

        [Theory]
        [InlineData(AbilityActionID.ChargingProjectileOnDelay)]
        [InlineData(AbilityActionID.AimingFollowPlayer)]
        [InlineData(AbilityActionID.TeleportNearPlayer)]
        public void ChargingAimingAndTeleportAbilitiesFireOnEveryCooldown(AbilityActionID action)
        {
            // Each action is expected to spawn one projectile in the first 30 frames and a second
            // in the next 30, one per cooldown.
            var world = StartWithHeroAt(new float3(0, 0, 5));
            Enemy(world, Shot(action, 1));
            Frames(world, 30);
            Assert.Single(Projectiles(world));
            Frames(world, 30);
            Assert.Equal(2, Projectiles(world).Length);
        }

        [Theory]
        [InlineData(AbilityActionID.Spring)]
        [InlineData(AbilityActionID.ChargingProjectileOnDelay)]
        public void AbilityFacingAHeroOneUnitHigherPassesItsAngleCheck(AbilityActionID action)
        {
            var world = StartWithHeroAt(new float3(0, 1, 5)); // 11.3 degrees above the enemy's forward
            var ability = Shot(action, 1);
            // PerformAction with z and w of 15 puts the facing check under test. The expected
            // switch to KAMIKAZE_ATTACK within two frames shows that the 11.3 degree offset is
            // accepted.
            ability.abilityType = UnitAbilityType.PerformAction;
            ability.abilityParameter = new float4(0, 0, 15, 15);
            var enemy = Enemy(world, ability);
            Frames(world, 2);
            Assert.Equal(AnimStateID.KAMIKAZE_ATTACK, Get<AnimatorComponent>(world, enemy).currentState);
        }

        [Fact]
        public void SummonAndIndicatorAbilitiesSpawnUnitsAndAnIndicatorThatGoesAway()
        {
            var world = StartWithHeroAt(new float3(0, 0, 5));
            // spawnID 2, from the enemy at (1, 0, 0), summons two units, both expected within 0.2
            // of that enemy. spawnID 5, from the other enemy, places an attack indicator at the
            // hero's position.
            Enemy(world, Routine((AbilitySpawnID)2), new float3(1, 0, 0));
            Enemy(world, Routine((AbilitySpawnID)5));
            Frames(world, 3);

            var units = All<Flash>(world.EntityManager); // the summoned enemies: the placed ones carry no Flash
            Assert.Equal(2, units.Length);
            Assert.All(units, u => Assert.True(math.distance(new float3(1, 0, 0), Get<Translation>(world, u).Value) < 0.2f));
            var indicator = Assert.Single(All<AttackIndicatorComponent>(world.EntityManager));
            Assert.Equal(new float3(0, 0, 5), Get<Translation>(world, indicator).Value);

            // The indicator is expected to be gone within 40 more frames.
            Frames(world, 40);
            Assert.False(world.EntityManager.Exists(indicator));
        }

        [Fact]
        public void ComboAttackFiresOneHitOnEachComboFrameThenEnds()
        {
            var world = StartWithHeroAt(new float3(0, 0, 5));
            // cooldownTime 10 keeps the combo to a single activation during the 23 frames the test
            // runs.
            var enemy = Enemy(world, new AbilityComponent
            {
                activationType = UnitAbilityActivationType.AnimStateBased, activationCondition = UnitAbilityActivationCondition.None,
                abilityType = UnitAbilityType.SpawnEntity, spawnID = (AbilitySpawnID)3, withinRadius = 10f, cooldownTime = 10f,
                sourceAnimStateID = AnimStateID.Running, targetAnimStateID = AnimStateID.ComboAttack
            });
            Frames(world, 3);
            Assert.True(Get<AbilityComponent>(world, enemy).isComboAttacking);
            // Three frames in, the combo is running but has not reached a combo frame, so no
            // projectile exists yet. Twenty frames later there are two, one per combo frame, and
            // every activity flag is clear.
            Assert.Empty(Projectiles(world));

            Frames(world, 20);
            Assert.Equal(2, Projectiles(world).Length);
            var ability = Get<AbilityComponent>(world, enemy);
            Assert.False(ability.isComboAttacking || ability.isOperating || ability.isActivating);
        }

        [Fact]
        public void OperatingHoundChargeRunsItsDurationThenEndsAndRestoresSpeed()
        {
            var world = StartWithHeroAt(new float3(0, 0, 5));
            // abilityParameter x of 5 is expected as SeekTarget's speed while the charge operates.
            // abilityDuration 0.5 limits how long the charge lasts.
            var ability = Routine(AbilitySpawnID.None);
            ability.abilityType = UnitAbilityType.PerformAction;
            ability.actionID = AbilityActionID.HoundCharge;
            ability.abilityDuration = 0.5f;
            ability.abilityParameter = new float4(5, 0, 0, 0);
            var enemy = Enemy(world, ability);
            Frames(world, 3);

            Assert.True(Get<AbilityComponent>(world, enemy).isOperating);
            Assert.True(Get<UnitMoveComponent>(world, enemy).charging);
            Assert.Equal(5f, Get<SeekTarget>(world, enemy).speed);

            // Sixteen more frames outlast the 0.5 duration: the charge ends and speed returns to
            // defaultSpeed 2.
            Frames(world, 16);
            Assert.False(Get<AbilityComponent>(world, enemy).isOperating);
            Assert.False(Get<UnitMoveComponent>(world, enemy).charging);
            Assert.Equal(2f, Get<SeekTarget>(world, enemy).speed);
        }

        [Fact]
        public void RespawnAbilityRevivesADeadEnemyWithFullHealth()
        {
            var world = StartWithHeroAt(new float3(0, 0, 5));
            var enemy = Enemy(world, new AbilityComponent
            {
                activationType = UnitAbilityActivationType.OneTime, activationCondition = UnitAbilityActivationCondition.UponDeath,
                abilityType = UnitAbilityType.PerformAction, actionID = AbilityActionID.Respawn
            });
            // Death is set only after two frames. Both die and health 0 are written, because they
            // live in two separate components.
            Frames(world, 2);
            Set<UnitMoveComponent>(world, enemy, u => { u.die = true; return u; });
            Set<UnitStatComponent>(world, enemy, u => { u.health = 0; return u; });
            Frames(world, 8);
            var move = Get<UnitMoveComponent>(world, enemy);
            // OneTime with UponDeath revives the enemy once. It is alive again, no longer
            // invulnerable or operating, back at maxHealth 50, and activationCount is 1.
            Assert.False(move.die || move.invulnerable || Get<AbilityComponent>(world, enemy).isOperating);
            Assert.Equal(50f, Get<UnitStatComponent>(world, enemy).health);
            Assert.Equal(1, Get<AbilityComponent>(world, enemy).activationCount);
        }

        [Fact]
        public void EliteDashesTowardTheHeroWithItsOwnSpeedAndHitboxAndLaysItsTrail()
        {
            var world = StartWithHeroAt(new float3(0, 0, 5));
            var ability = Routine(AbilitySpawnID.None);
            ability.hasEliteMovement = true;
            ability.additionalSpawnID = (AbilitySpawnID)4;
            // The test expects SeekTarget to take x, 6, as its dash speed. additionalSpawnID 4 is
            // tied to the trail projectile checked later, whose host is the elite.
            ability.abilityParameter = new float4(6, 0, 180, 0);
            var elite = Enemy(world, ability);
            Set<UnitMoveComponent>(world, elite, u => { u.isElite = true; return u; });
            world.EntityManager.AddComponentData(elite, new EliteMovementComponent
            {
                movementType = UnitAbilityMovementType.DashAndSpawnProjectile, movementRadiusCondition = 10f, cooldown = 3f,
                timer = -1f, targetAnimState = AnimStateID.TURRET_TEMPORARY_DURATION, additionalAnimState = AnimStateID.KAMIKAZE_ATTACK,
                parameter = new float4(0, 1, 0, 0), jitter = new float2(3, 3)
            });
            Frames(world, 2);
            Assert.True(Get<UnitMoveComponent>(world, elite).eliteMoveSystem);
            Assert.Equal(6f, Get<SeekTarget>(world, elite).speed);
            // hitDistance drops to 0 for the dash and is expected back at 1 one frame after the
            // dash ends.
            Assert.Equal(0f, Get<UnitMoveComponent>(world, elite).hitDistance);

            // Frames run until the elite movement flag clears. frames++ is checked after that flag
            // and stops the loop at 100 frames, so a move that never ends fails the asserts
            // instead of hanging.
            var frames = 0;
            while (Get<UnitMoveComponent>(world, elite).eliteMoveSystem && frames++ < 100) Game.Frame(world);
            // The hero is at z 5, and the dash is expected to stop short of it, between 2.5 and
            // 3.5.
            Assert.InRange(Get<Translation>(world, elite).Value.z, 2.5f, 3.5f);
            var trail = Assert.Single(Projectiles(world));
            Assert.Equal(elite, trail.hostEntity);

            Game.Frame(world);
            Assert.Equal(2f, Get<SeekTarget>(world, elite).speed);
            Assert.Equal(1f, Get<UnitMoveComponent>(world, elite).hitDistance);
        }

        [Fact]
        public void RotatingEliteFiresAnArcOfProjectilesInItsWaitWindowThenStops()
        {
            var world = StartWithHeroAt(new float3(0, 0, 5));
            var ability = Routine(AbilitySpawnID.None);
            ability.hasEliteMovement = true;
            var elite = Enemy(world, ability);
            Set<UnitMoveComponent>(world, elite, u => { u.isElite = true; return u; });
            // RotateSpawnProjectile with moveDuration 1 and spawn id 1. No projectile is expected
            // in the first 8 frames, before the wait window.
            world.EntityManager.AddComponentData(elite, new EliteMovementComponent
            {
                movementType = UnitAbilityMovementType.RotateSpawnProjectile, movementRadiusCondition = 10f, cooldown = 3f, timer = -1f,
                moveDuration = 1f, abilitySpawnEntityID = (AbilitySpawnID)1, targetAnimState = AnimStateID.TURRET_TEMPORARY_DURATION,
                additionalAnimState = AnimStateID.KAMIKAZE_ATTACK, parameter = new float4(3, 3, 0, 0), jitter = new float2(30, 30)
            });
            Frames(world, 8);
            Assert.Empty(Projectiles(world));

            Frames(world, 32);
            // Counting distinct directions counts the separate angles of the arc: three, each with
            // z above 0.8, so all lean toward the hero along +z.
            var directions = Projectiles(world).Select(p => p.direction).Distinct().ToArray();
            Assert.Equal(3, directions.Length);
            Assert.All(directions, d => Assert.True(d.z > 0.8f));
            // By frame 40 the rotation has stopped, and the elite movement flag is clear.
            Assert.False(Get<EliteMovementComponent>(world, elite).isMoving || Get<UnitMoveComponent>(world, elite).eliteMoveSystem);
        }

        [Fact]
        public void JumpAttackStartsOnlyFacingTheHeroLeapsAlongItsChargeLineLandsAndJumpsAgainAfterItsCooldown()
        {
            var world = StartWithHeroAt(new float3(0, 0, 6));
            var jump = new AbilityComponent
            {
                activationType = UnitAbilityActivationType.AnimStateBased, activationCondition = UnitAbilityActivationCondition.None,
                abilityType = UnitAbilityType.PerformAction, actionID = AbilityActionID.JumpAttack, withinRadius = 10f, cooldownTime = 1f,
                sourceAnimStateID = AnimStateID.Running, targetAnimStateID = AnimStateID.WeaponRifle,
                additionalTargetAnimStateID = AnimStateID.WeaponRifle, targetFrame = 61, abilityDuration = 0.3f,
                abilityParameter = new float4(8, 10, 30, 0)
            };
            // Both enemies share the same jump. The second sits at z -2, turned 89 degrees about
            // y, so its forward is near +x while the hero lies along +z. It is expected to stay
            // Running.
            var enemy = Enemy(world, jump);
            var away = Enemy(world, jump, new float3(0, 0, -2));
            Set<Rotation>(world, away, r => new Rotation { Value = quaternion.RotateY(math.radians(89)) });
            world.EntityManager.AddComponentData(enemy, new ChargeComponent());
            world.EntityManager.AddComponentData(away, new ChargeComponent());
            Frames(world, 2);
            AnimStateID State() => Get<AnimatorComponent>(world, enemy).currentState;
            Assert.Equal(AnimStateID.WeaponRifle, State());
            Assert.Equal(AnimStateID.Running, Get<AnimatorComponent>(world, away).currentState);

            // Tracks the highest y and the highest rotationSpeed seen while the jump lasts, for at
            // most 60 frames, until the state falls back to Running.
            float highest = 0f, turn = 0f;
            for (var i = 0; i < 60 && State() != AnimStateID.Running; i++)
            {
                Game.Frame(world);
                highest = math.max(highest, Get<Translation>(world, enemy).Value.y);
                turn = math.max(turn, Get<SeekTarget>(world, enemy).rotationSpeed);
            }

            Assert.Equal(AnimStateID.Running, State());
            // The landing is expected between z 4 and 7, near the hero at 6. A height above 0.5
            // shows the enemy left the ground, and the peak rotationSpeed equals abilityParameter
            // x, 8.
            Assert.InRange(Get<Translation>(world, enemy).Value.z, 4f, 7f);
            Assert.True(highest > 0.5f);
            Assert.Equal(8f, turn);
            var move = Get<UnitMoveComponent>(world, enemy);
            Assert.False(move.charging || move.chargeSystem || Get<AbilityComponent>(world, enemy).isOperating);
            // Speed returns to defaultSpeed 2 and one activation is counted. After 30 more frames,
            // the cooldown of 1 has allowed a second.
            Assert.Equal(2f, Get<SeekTarget>(world, enemy).speed);
            Assert.Equal(1, Get<AbilityComponent>(world, enemy).activationCount);
            Frames(world, 30);
            Assert.Equal(2, Get<AbilityComponent>(world, enemy).activationCount);
        }

        [Fact]
        public void MultiChargeEliteChargesThroughTheHeroLayingItsTrailThenRestores()
        {
            var world = StartWithHeroAt(new float3(0, 0, 5));
            var ability = Routine((AbilitySpawnID)4);
            ability.hasEliteMovement = true;
            // The ability gets timer -1 and TURRET_TEMPORARY_DURATION, as the elite movement
            // component set below does.
            ability.timer = -1f;
            ability.targetAnimStateID = AnimStateID.TURRET_TEMPORARY_DURATION;
            ability.abilityParameter = new float4(6, 8, 180, 0);
            var elite = Enemy(world, ability);
            Set<UnitMoveComponent>(world, elite, u => { u.isElite = true; return u; });
            world.EntityManager.AddComponentData(elite, new EliteMovementComponent
            {
                movementType = UnitAbilityMovementType.MultiChargeAndErraticMove, movementRadiusCondition = 10f, cooldown = 3f, timer = -1f,
                targetAnimState = AnimStateID.TURRET_TEMPORARY_DURATION, additionalAnimState = AnimStateID.KAMIKAZE_ATTACK, parameter = new float4(6, 3, 0, 0)
            });
            Frames(world, 2);
            // Two frames in, the elite has queued AttackCharge and runs at speed 6.
            Assert.Equal(UnitActivationAbilityType.AttackCharge, Get<EliteMovementComponent>(world, elite).activateAbilityQueue);
            Assert.Equal(6f, Get<SeekTarget>(world, elite).speed);

            // This loop runs frames until the elite movement flag clears, with the same 100-frame
            // cap as the dash test.
            var frames = 0;
            while (Get<UnitMoveComponent>(world, elite).eliteMoveSystem && frames++ < 100) Game.Frame(world);
            // Ending between z 8.5 and 9.2 means the charge ran past the hero at z 5 rather than
            // stopping at it.
            Assert.InRange(Get<Translation>(world, elite).Value.z, 8.5f, 9.2f);
            // One trail projectile is hosted by the elite, AttackCharge is recorded as the last
            // queued ability, and the speed is back at 2.
            Assert.Equal(elite, Assert.Single(Projectiles(world)).hostEntity);
            Assert.Equal(UnitActivationAbilityType.AttackCharge, Get<EliteMovementComponent>(world, elite).lastAbilityQueue);
            Assert.Equal(2f, Get<SeekTarget>(world, elite).speed);
        }

        [Fact]
        public void SuicideChargeRushesForwardUpToItsDistanceThenDiesAndBlowsUp()
        {
            var world = StartWithHeroAt(new float3(0, 0, 6));
            var enemy = Enemy(world, new AbilityComponent
            {
                activationType = UnitAbilityActivationType.AnimStateBased, activationCondition = UnitAbilityActivationCondition.None,
                abilityType = UnitAbilityType.PerformAction, actionID = AbilityActionID.SuicideCharge, withinRadius = 10f, cooldownTime = 10f,
                sourceAnimStateID = AnimStateID.Running, targetAnimStateID = AnimStateID.WeaponRifle, additionalTargetAnimStateID = AnimStateID.WeaponRifle,
                targetFrame = 61, abilityDuration = 0.3f, additionalAbilityDuration = 0.3f, abilityParameter = new float4(8, 2, 60, 0), spawnID = (AbilitySpawnID)1
            });
            world.EntityManager.AddComponentData(enemy, new ChargeComponent());
            var z = 0f;
            // z is read in the loop's iterator, after each frame. When die is found set, z holds
            // the position from the frame in which the charge ended. The loop is capped at 40
            // frames.
            for (var i = 0; i < 40 && !Get<UnitMoveComponent>(world, enemy).die; i++, z = Get<Translation>(world, enemy).Value.z) Game.Frame(world);

            // From z 0 toward the hero at 6, the rush is expected to stop between 2 and 2.8, well
            // short of the hero.
            Assert.InRange(z, 2f, 2.8f);
            // Three more frames remove the dead enemy and leave one projectile, the blast, whose
            // damage of 7 comes from damageProjectile.
            Frames(world, 3);
            Assert.False(world.EntityManager.Exists(enemy));
            Assert.Equal(7f, Assert.Single(Projectiles(world)).damage);
        }

        /// <summary>
        /// An attack indicator that tracks host, with durations of 1 for tracking, 0.3 for the
        /// lock, and 0.1 for fading out.
        /// </summary>
        static Entity Indicator(World world, Entity host, AttackIndicatorComponent.IndicatorType type)
        {
            var em = world.EntityManager;
            var e = em.CreateEntity();
            em.AddComponentData(e, new Translation());
            em.AddComponentData(e, new Rotation { Value = quaternion.identity });
            em.AddComponentData(e, new AttackIndicatorComponent
            {
                useTrackingEntity = true, trackingEntity = host, indicatorType = type,
                targetTrackDuration = 1f, targetLockDuration = 0.3f, fadeOutDuration = 0.1f
            });
            return e;
        }

        /// <summary>
        /// A stationary host turned 90 degrees about y, so it faces +x, toward the hero that these
        /// tests place on the x axis.
        /// </summary>
        static Entity Host(World world, float3 pos)
        {
            var em = world.EntityManager;
            var e = em.CreateEntity();
            em.AddComponentData(e, new Translation { Value = pos });
            em.AddComponentData(e, new Rotation { Value = quaternion.RotateY(math.PI / 2) });
            em.AddComponentData(e, new UnitMoveComponent { isStationary = true });
            em.AddComponentData(e, new SeekTarget());
            em.AddComponentData(e, new AbilityComponent());
            return e;
        }

        [Fact]
        public void AimingAbilitysIndicatorFollowsItsHostTowardTheHeroLocksTheHostThroughItsWarningWindowAndGoes()
        {
            var world = StartWithHeroAt(new float3(0, 0, 6));
            // spawnID 6 yields the single indicator found after two frames. abilityDuration 1 and
            // additionalAbilityDuration 0.3 set the length of the ability's windows.
            var ability = Shot(AbilityActionID.AimingFollowPlayer, 6);
            ability.abilityType = UnitAbilityType.PerformAction;
            ability.abilityDuration = 1f;
            ability.additionalAbilityDuration = 0.3f;
            var host = Enemy(world, ability);
            Frames(world, 2);
            var indicator = Assert.Single(All<AttackIndicatorComponent>(world.EntityManager));

            Set<Translation>(world, host, t => new Translation { Value = new float3(0, 0, 2) });
            Service<HeroPositionProvider>().TargetPosition3 = new float3(0, 0, 10);
            Game.Frame(world);
            // With the host at z 2 and the hero at z 10, the indicator sits at their midpoint, z
            // 6, raised 0.15. Its radius is 4, half of the 8 between them.
            Assert.True(math.distance(new float3(0, 0.15f, 6), Get<Translation>(world, indicator).Value) < 1e-3f);
            Assert.Equal(4f, Get<AttackIndicatorComponent>(world, indicator).radius, 3);
            // While the indicator is still tracking, the host's rotation is not locked.
            Assert.False(Get<UnitMoveComponent>(world, host).lockRotation);

            Frames(world, 22);
            var move = Get<UnitMoveComponent>(world, host);
            // Twenty-two frames later, the host is in its warning window: rotation locked and
            // knockback resisted. Eight frames after that, both are released, and 10 more remove
            // the indicator.
            Assert.True(move.lockRotation && move.isKnockbackResist);

            Frames(world, 8);
            move = Get<UnitMoveComponent>(world, host);
            Assert.False(move.lockRotation || move.isKnockbackResist);
            Frames(world, 10);
            Assert.False(world.EntityManager.Exists(indicator));
        }

        [Fact]
        public void FlashIndicatorFollowsItsHostAndADeadHostEndsItsTracking()
        {
            var world = StartWithHeroAt(new float3(6, 0, 0));
            var host = Host(world, new float3(2, 0, 2));
            var flash = Indicator(world, host, AttackIndicatorComponent.IndicatorType.Flash);
            var path = Indicator(world, host, AttackIndicatorComponent.IndicatorType.Path);
            Game.Frame(world);
            // The flash indicator copies both the host's translation and the host's rotation.
            Assert.Equal(new float3(2, 0, 2), Get<Translation>(world, flash).Value);
            Assert.Equal(Get<Rotation>(world, host).Value, Get<Rotation>(world, flash).Value);

            Set<UnitMoveComponent>(world, host, u => { u.die = true; return u; });
            Game.Frame(world);
            // Once the host dies, the path indicator's timer is expected at 1, the
            // targetTrackDuration set in Indicator, which ends its tracking.
            Assert.Equal(1f, Get<AttackIndicatorComponent>(world, path).timer, 3);
        }
    }
}
