/*
 * Tests for enemy deaths, loot, pickups, breakable props and spike traps. Each test creates
 * entities directly through EntityManager, runs frames and checks both components and shared
 * services. Those services include the actor's currencies, the kill count, hero health, spawner
 * death counts, the broken-prop count and trap castings. Death and turn-into variants are
 * registered on UCCleanSystem as Prefab-tagged entities, so only their copies take part in the
 * update.
 */
using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using Xunit;
using static NORDEVEX.Tests.Game;

namespace NORDEVEX.Tests
{
    // Enemy deaths and loot, pickups, breakable props, spike traps.
    public class PropsAndLootTests
    {
        static CharacterActor Actor => Service<CharacterActor>();
        static GameStateProvider State => Service<GameStateProvider>();
        static HeroSystemStat Hero => Service<HeroSystemStat>();

        /// <summary>
        /// Creates the entity in one step with the given types plus Translation, Rotation and
        /// LocalToWorld. It then places the entity at pos with an identity rotation.
        /// </summary>
        static Entity Make(EntityManager em, float3 pos, params ComponentType[] types)
        {
            var e = em.CreateEntity(types.Concat(new ComponentType[] { typeof(Translation), typeof(Rotation), typeof(LocalToWorld) }).ToArray());
            em.SetComponentData(e, new Translation { Value = pos });
            em.SetComponentData(e, new Rotation { Value = quaternion.identity });
            return e;
        }

        static AttractorComponent[] Pickups(EntityManager em, AttractorType type) =>
            All<AttractorComponent>(em).Select(em.GetComponentData<AttractorComponent>).Where(a => a.attractorType == type).ToArray();

        /// <summary>
        /// Every test enemy stands at (2, 0, 3) with both ids set to Boss_10001, so the variants
        /// registered for that id apply to it. turnInto selects the turn-into path over the normal
        /// death.
        /// </summary>
        static Entity Enemy(EntityManager em, UnitStatComponent usc, UnitMoveComponent uc, bool turnInto = false)
        {
            var e = Make(em, new float3(2, 0, 3), typeof(UnitStatComponent), typeof(UnitMoveComponent), typeof(SeekTarget), typeof(AbilityComponent));
            usc.enemyID = uc.enemyID = EnemyID.Boss_10001;
            em.SetComponentData(e, usc);
            em.SetComponentData(e, uc);
            em.SetComponentData(e, new AbilityComponent { useAnimTurnIntoOtherUnit = turnInto });
            return e;
        }

        /// <summary>
        /// The Prefab tag keeps the template out of ordinary queries, so it is only a source for
        /// copies.
        /// </summary>
        static Entity Variant(EntityManager em, params ComponentType[] types) =>
            Make(em, float3.zero, types.Append(typeof(Prefab)).ToArray());

        [Fact]
        public void DeadEnemyBecomesItsCorpseDropsGoldAndPaysExperienceAndKill()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            world.GetExistingSystem<UCCleanSystem>().AddDeathPrefab(EnemyID.Boss_10001, Variant(em, typeof(EnemyDeathComponent)), false);
            var enemy = Enemy(em, new UnitStatComponent { gold = 5, experience = 7 }, new UnitMoveComponent { die = true });

            Game.Frame(world);

            // The dead enemy is destroyed and replaced by a copy of the death variant at its old
            // position.
            Assert.False(em.Exists(enemy));
            Assert.Equal(new float3(2, 0, 3), em.GetComponentData<Translation>(All<EnemyDeathComponent>(em).Single()).Value);
            var gold = Pickups(em, AttractorType.Gold).Single();
            Assert.Equal(5f, gold.bonus);
            // A 5-gold drop is expected to scale to 0.5. The 12-gold drop in the next test scales
            // to 0.75.
            Assert.Equal(0.5f, gold.targetScale);
            Assert.Equal(7f, Actor.Experience);
            Assert.Equal(1, State.KillCount);
            // DeathCounts is keyed by enemy id, so this counts deaths of Boss_10001 only.
            Assert.Equal(1, Service<SpawnerManager>().DeathCounts[EnemyID.Boss_10001]);
        }

        [Fact]
        public void TurnIntoVariantReplacesTheEnemyWithoutLoot()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            world.GetExistingSystem<UCCleanSystem>().AddTurnIntoPrefab(EnemyID.Boss_10001, Variant(em, typeof(EnemyDeathComponent)));
            Enemy(em, new UnitStatComponent { gold = 5 }, new UnitMoveComponent { die = true }, turnInto: true);
            Game.Frame(world);
            // Turning into the variant still counts as a kill but creates no pickups.
            Assert.Single(All<EnemyDeathComponent>(em));
            Assert.Empty(All<AttractorComponent>(em));
            Assert.Equal(1, State.KillCount);
        }

        [Fact]
        public void BossesElitesMarkedAndExpiredEnemiesDropTheirLoot()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            Enemy(em, new UnitStatComponent { gold = 5 }, new UnitMoveComponent { die = true, isBoss = true });
            Enemy(em, new UnitStatComponent { gold = 5 }, new UnitMoveComponent { die = true, isElite = true });
            Enemy(em, new UnitStatComponent { gold = 12 }, new UnitMoveComponent { die = true, isMarked = true });
            // A lifetime of 0.01 s is shorter than one update, so this enemy expires without its
            // die flag and is still counted as a kill.
            Enemy(em, new UnitStatComponent(), new UnitMoveComponent { hasLifetime = true, lifetime = 0.01f });

            Game.Frame(world);

            Assert.Equal(1 + 6, Pickups(em, AttractorType.MetaCurrency1).Length);  // 5..10, seeded by entity and position: 6 every run
            var gold = Pickups(em, AttractorType.Gold);
            Assert.Equal(new[] { 5f, 5f, 5f, 12f }, gold.Select(g => g.bonus).OrderBy(b => b));
            Assert.Equal(0.75f, gold.Single(g => g.bonus == 12f).targetScale);
            Assert.Single(Pickups(em, AttractorType.PotionIncreaseMeleePower));
            // All four count, the expired one included.
            Assert.Equal(4, State.KillCount);

            for (var i = 0; i < 129; i++) // two loot items each: past the loot buffer's first 256
                Enemy(em, new UnitStatComponent(), new UnitMoveComponent { die = true, isMarked = true });
            Game.Frame(world);
            Assert.Equal(4 + 129, State.KillCount);
        }

        static Entity Pickup(EntityManager em, float3 pos, AttractorType type, float value)
        {
            // Every test pickup attracts within 1.5 units at speed 5, with inverse mass 1 so
            // velocity changes can move it.
            var e = Make(em, pos, typeof(AttractorComponent), typeof(CompositeScale), typeof(PhysicsMass), typeof(PhysicsVelocity));
            em.SetComponentData(e, new AttractorComponent { attractorType = type, bonus = value, attractDistance = 1.5f, speed = 5, targetScale = 1 });
            em.SetComponentData(e, new PhysicsMass { InverseMass = 1 });
            return e;
        }

        [Fact]
        public void DroppedPickupsAppearFlyToTheHeroAndPayOut()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            // The hero stands where the enemy dies, so its drops and the two nearby props' drops
            // are within reach.
            Service<HeroPositionProvider>().TargetPosition3 = new float3(2, 0, 3);
            Enemy(em, new UnitStatComponent { gold = 3, experience = 2 }, new UnitMoveComponent { die = true });
            Prop(em, new float3(2, 0, 4), BreakableEntityType.CRYSTAL);
            Prop(em, new float3(3, 0, 3), BreakableEntityType.GOLD);

            Game.Frame(world);
            // Runs at most 30 more updates and stops as soon as every pickup has been collected.
            for (int i = 0; i < 30 && All<AttractorComponent>(em).Length > 0; i++)
            {
                Game.Frame(world);
            }

            Assert.Empty(All<AttractorComponent>(em));
            // The enemy pays 3 gold and 2 experience. The two props are expected to add 1 gold and
            // 1 experience.
            Assert.Equal(3 + 1, Actor.Gold);
            Assert.Equal(2f + 1, Actor.Experience);
        }

        [Fact]
        public void PickupsWaitOutOfReachOrForADeadHeroAndPayByType()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            // Ten units away, well outside its 1.5 attract distance, so it is never collected.
            var far = Pickup(em, new float3(10, 0, 0), AttractorType.Gold, 1);
            Pickup(em, new float3(0.5f, 0, 0), AttractorType.Experience, 2);
            Pickup(em, new float3(0, 0, 0.5f), AttractorType.Healthpoint, 0.5f);
            Pickup(em, new float3(-0.5f, 0, 0), AttractorType.MetaCurrency1, 1);
            Pickup(em, new float3(0, 0, -0.5f), AttractorType.ExpandInventory, 1);
            Pickup(em, new float3(0.5f, 0, 0.5f), AttractorType.PotionIncreaseMeleePower, 2);
            Pickup(em, new float3(-0.5f, 0, -0.5f), AttractorType.Invulnerable, 100);
            Pickup(em, new float3(-0.5f, 0, 0.5f), AttractorType.MetaCurrency2, 2);
            var shield = Pickup(em, new float3(0, 0, 10), AttractorType.Invulnerable, 100);
            // With the hero at 0 health, no pickup may be collected, even those within reach.
            Hero.Health = 0;
            Frames(world, 5);
            Assert.Equal(9, All<AttractorComponent>(em).Length);
            Assert.True(em.GetComponentData<EnemyCleanControlComponent>(shield).initialized); // its flourish is added once, then plays

            // Back at positive health, the pickups within reach, and the shield, are collected
            // over the next 30 updates.
            Hero.Health = 20;
            Frames(world, 30);

            Assert.Equal(new[] { far }, All<AttractorComponent>(em));
            // An unreached pickup is not moved toward the hero.
            Assert.Equal(new float3(10, 0, 0), em.GetComponentData<Translation>(far).Value);
            Assert.Equal(2f, Actor.Experience);
            Assert.Equal(70f, Hero.Health);
            // MetaCurrency1 and MetaCurrency2 both pay into the same MetaCurrency total.
            Assert.Equal(1 + 2, Actor.MetaCurrency);
            Assert.Equal(1, Actor.InventoryPoints);
            Assert.Equal(2f, Actor.PermanentPowerUps.Single().value);
            Assert.True(Hero.IsInvulnerable);
            Assert.Equal(0, Actor.Gold);
        }

        static Entity Prop(EntityManager em, float3 pos, BreakableEntityType type, float hp = 0, EntityPropID breakProp = EntityPropID.None)
        {
            // hp defaults to 0, so a prop breaks on its first update unless a test gives it more.
            var e = Make(em, pos, typeof(BreakablePropComponent), typeof(Flash), typeof(PhysicsCollider));
            em.SetComponentData(e, new BreakablePropComponent { hp = hp, isBreakableEntity = true, type = type, breakPropID = breakProp });
            em.SetComponentData(e, new PhysicsCollider { Value = BoxCollider.Create(new BoxGeometry { Size = 1, Orientation = quaternion.identity }, CollisionFilter.Default, default) });
            return e;
        }

        [Fact]
        public void BrokenPropLosesItsColliderSpawnsItsBrokenPropAndDropsItsPickup()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            var prop = Prop(em, new float3(4, 0, 4), BreakableEntityType.GOLD, breakProp: EntityPropID.MetaCurrency2);

            Game.Frame(world);

            Assert.False(em.HasComponent<PhysicsCollider>(prop));
            Assert.True(em.GetComponentData<BreakablePropComponent>(prop).isBroken);
            var gold = All<AttractorComponent>(em).Single(e => em.GetComponentData<AttractorComponent>(e).attractorType == AttractorType.Gold);
            // The gold drop appears at the prop's position, 0.1 above the ground.
            Assert.Equal(new float3(4, 0.1f, 4), em.GetComponentData<Translation>(gold).Value);
            // breakPropID adds one extra drop of that pickup type.
            Assert.Single(Pickups(em, AttractorType.MetaCurrency2));
            Assert.Equal(1, Service<BreakablePropManager>().BrokenBarrelCount);
        }

        [Fact]
        public void PropsFlashWhileStandingBreakOnceAndDropByType()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            var standing = Prop(em, float3.zero, BreakableEntityType.GOLD, hp: 10);
            var data = em.GetComponentData<BreakablePropComponent>(standing);
            // 0.05 s is longer than one update of 1/30 s but shorter than two, so the flash is
            // expected to last exactly one frame.
            data.flashTime = 0.05f;
            em.SetComponentData(standing, data);
            Prop(em, new float3(1, 0, 0), BreakableEntityType.MULTI_GOLD);
            Game.Frame(world);
            Assert.Equal(1f, em.GetComponentData<Flash>(standing).Value);
            // MULTI_GOLD drops five gold pickups, each with attract distance 4. The standing prop
            // with 10 hp drops nothing.
            Assert.Equal(new[] { 4f, 4f, 4f, 4f, 4f }, Pickups(em, AttractorType.Gold).Select(g => g.attractDistance));
            Game.Frame(world);
            Assert.Equal(0f, em.GetComponentData<Flash>(standing).Value);
            Assert.True(em.HasComponent<PhysicsCollider>(standing));
            Assert.Equal(5, Pickups(em, AttractorType.Gold).Length);

            // While the stage is clearing, a prop still breaks and loses its collider but drops no
            // loot.
            State.IsStageClearing = true;
            var cleared = Prop(em, new float3(2, 0, 0), BreakableEntityType.GOLD);
            Game.Frame(world);
            Assert.False(em.HasComponent<PhysicsCollider>(cleared));
            Assert.Equal(5, Pickups(em, AttractorType.Gold).Length);
        }

        [Fact]
        public void RandomPropsEachDropOneShippedLootOnce()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            for (int i = 0; i < 6; i++)
            {
                Prop(em, new float3(10 + 2 * i, 0, 10), BreakableEntityType.RANDOM);
            }
            Frames(world, 4);
            // Six loot items plus four extra gold each from the two MULTI_GOLD drops gives 6 + 2 ×
            // 4 = 14 pickups.
            Assert.Equal(6 + 2 * 4, All<AttractorComponent>(em).Length); // one loot each, two of them MULTI_GOLD (five gold)
            Assert.Equal(6, Service<BreakablePropManager>().BrokenBarrelCount);
        }

        static Entity Trap(EntityManager em, TrapComponent tc)
        {
            // Each trap starts sunk at y −1. It acts for 0.2 s per cycle and then cools down for
            // 0.5 s.
            var e = Make(em, new float3(5, -1, 5), typeof(TrapComponent));
            tc.appearAnimationType = StreamAnimationType.SpikesUp;
            tc.durationAct = 0.2f;
            tc.cooldown = 0.5f;
            em.SetComponentData(e, tc);
            return e;
        }

        [Fact]
        public void SpikeTrapRisesCastsLowersAndWaitsItsCooldown()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            var casts = Service<TrapManager>().SpikesCastings;
            var trap = Trap(em, new TrapComponent());
            Trap(em, new TrapComponent());
            Frames(world, 3);
            // Within three updates the trap has risen to y 0, and both traps have cast once at the
            // same spot.
            Assert.Equal(0f, em.GetComponentData<Translation>(trap).Value.y);
            Assert.Equal(new[] { new float3(7, 0, 7), new float3(7, 0, 7) }, casts.Select(c => c.position));

            Frames(world, 12);
            // After the 0.2 s act, the trap has lowered back to y −1 and no further casts have
            // happened.
            Assert.Equal(-1f, em.GetComponentData<Translation>(trap).Value.y);
            Assert.Equal(2, casts.Count);
            Frames(world, 20);
            // By about 1.17 s, both traps have finished their cooldown and cast a second time.
            Assert.Equal(4, casts.Count);
        }

        [Fact]
        public void TrapsRestForADeadHeroAndStartAtARandomTimeWhenSpawned()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            var casts = Service<TrapManager>().SpikesCastings;
            var trap = Trap(em, new TrapComponent { randActiveWhenSpawn = true, posYOffsetWhenSpawn = -2, randomTimeStart = 1 });
            Hero.Health = 0;
            Game.Frame(world);
            // While the hero is dead, the trap stays at its starting height and its random start
            // is not yet applied.
            Assert.Equal(-1f, em.GetComponentData<Translation>(trap).Value.y);

            Hero.Health = 100;
            Game.Frame(world);
            var tc = em.GetComponentData<TrapComponent>(trap);
            // The spawn offset of −2 replaces the starting height.
            Assert.Equal(-2f, em.GetComponentData<Translation>(trap).Value.y);
            Assert.InRange(tc.timer, 0.15f - 1f / 30f, 1f);
            // The random start runs once: its flag is cleared and no spikes have been cast yet.
            Assert.False(tc.randActiveWhenSpawn);
            Assert.Empty(casts);
        }
    }
}
