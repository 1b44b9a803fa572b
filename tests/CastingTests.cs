/*
 * Runs the casting and status-effect systems end to end. Each test calls Begin to start a fresh
 * world, then builds enemies, props and attacks as entities with unit box colliders. It runs one
 * or more frames through Game.Frame or Frames and reads back components, spawned number entities
 * and the CharacterActor and ImpactSpawner services. Attacks are placed so that their trigger
 * boxes overlap their targets, so each hit comes from the physics contact. The world field and
 * CastingSystem.showDamageNumber are static and shared between tests, so Begin has to run first in
 * every test to replace both.
 */
using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using Xunit;
using static NORDEVEX.Tests.Game;
using Material = Unity.Physics.Material;

namespace NORDEVEX.Tests
{
    // Hits through physics, status effects, attack clean-up.
    public class CastingTests
    {
        /// <summary>
        /// Holds the world of the test now running. Begin replaces it, and em always reads through
        /// it, so helpers called after Begin act on the new world.
        /// </summary>
        static World world;
        static EntityManager em => world.EntityManager;

        /// <summary>
        /// Must be the first call of each test. showDamageNumber is static, so it is set every time
        /// rather than kept from an earlier test. With numbers: true, hits spawn damage-number
        /// entities that the tests count. A camera tagged MainCamera is added only when Camera.main
        /// finds none, so repeated runs do not stack cameras.
        /// </summary>
        static void Begin(bool numbers = false)
        {
            world = Game.Start();
            CastingSystem.showDamageNumber = numbers;
            if (Camera.main == null)
                new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        }

        /// <summary>
        /// Builds a bare entity with a unit cube collider; Size 1 means it reaches 0.5 each way
        /// from pos. A trigger body raises trigger events instead of colliding, and it also gets a
        /// PhysicsVelocity, which the solid targets leave out.
        /// </summary>
        static Entity Body(float3 pos, bool trigger)
        {
            var e = em.CreateEntity();
            em.AddComponentData(e, new Translation { Value = pos });
            em.AddComponentData(e, new Rotation { Value = quaternion.identity });
            em.AddComponentData(e, new PhysicsCollider
            {
                Value = Unity.Physics.BoxCollider.Create(new BoxGeometry { Size = 1, Orientation = quaternion.identity }, CollisionFilter.Default,
                    new Material { CollisionResponse = trigger ? CollisionResponsePolicy.RaiseTriggerEvents : CollisionResponsePolicy.Collide })
            });
            if (trigger) em.AddComponentData(e, new PhysicsVelocity());
            return e;
        }

        /// <summary>
        /// An enemy as the casting tests need it: a solid body with speedMod 1, health equal to
        /// maxHealth, and an empty status buffer that hits and Afflicted can fill.
        /// </summary>
        static Entity Enemy(float health, float3 pos = default, bool elite = false)
        {
            var e = Body(pos, false);
            em.AddComponentData(e, new UnitMoveComponent { speedMod = 1, isElite = elite });
            em.AddComponentData(e, new UnitStatComponent { health = health, maxHealth = health });
            em.AddBuffer<StatusEffectComponent>(e);
            return e;
        }

        /// <summary>
        /// The attack's box is shifted 0.5 along x. With an enemy at pos, the attack spans 0 to 1
        /// on x and the enemy spans -0.5 to 0.5, so the two boxes still overlap by 0.5 and the hit
        /// comes from their contact.
        /// </summary>
        static Entity Attack(AttackComponent atk, float3 pos = default)
        {
            var e = Body(pos + new float3(0.5f, 0, 0), true);
            em.AddComponentData(e, atk);
            return e;
        }

        [Fact]
        public void AttackOverlappingAnEnemyHitsItThroughPhysics()
        {
            Begin(numbers: true);
            var enemy = Enemy(50);
            var attack = Attack(new AttackComponent
            {
                damage = 20, passthroughCount = 1, force = 3, forceOrigin = new float3(-2, 0, 0), itemInstanceID = 7, weapon = (ItemID)3, lifesteal = 1,
                hasProc = true, procData = new ProcData { statusEffectID = StatusEffectID.frozen, duration = 2, value = 0.5f, chance = 1 }, forceProcEventHandler = true
            });

            // A single frame is expected to find the overlap and apply every effect checked below.
            Game.Frame(world);

            var us = Get<UnitStatComponent>(world, enemy);
            var uc = Get<UnitMoveComponent>(world, enemy);
            // Health 50 less damage 20 gives 30. The knockbackForce is the attack's force of 3.
            // The +x direction points from forceOrigin (-2, 0, 0) toward the enemy at the origin.
            Assert.Equal(30, us.health);
            Assert.Equal(0.1f, us.flashTime);
            Assert.Equal(3, uc.knockbackForce);
            Assert.Equal(new float3(1, 0, 0), uc.knockbackDirection);
            // The proc has chance 1, so frozen is always inflicted, and it becomes the first entry
            // of the buffer that started empty.
            Assert.Equal(StatusEffectID.frozen, em.GetBuffer<StatusEffectComponent>(enemy)[0].statusID);
            // The attack's single pass (passthroughCount 1) is used up by this one hit, so the
            // attack entity is gone after the frame.
            Assert.False(em.Exists(attack));
            // Prefab number entities also carry NumberValueComponent, so they are filtered out to
            // find the one number spawned by the hit.
            var number = All<NumberValueComponent>(em).Single(e => !em.HasComponent<Prefab>(e));
            Assert.Equal(20, Get<NumberValueComponent>(world, number).Value);
            Assert.Equal(WorldNumberID.Damage, Get<WorldNumberComponent>(world, number).type);
            var actor = Service<CharacterActor>();
            Assert.Equal(1, actor.HitCount);
            // LifeStealHits is keyed by itemInstanceID 7 and DamageByWeapon by weapon id 3, the
            // values the attack carried. DamageByWeapon sums to the 20 dealt.
            Assert.Equal(1, actor.LifeStealHits[7]);
            Assert.Equal(20, actor.DamageByWeapon[3]);
            Assert.Equal(1, actor.StatusEffectInflictCount);
            Assert.Equal(enemy, Assert.Single(actor.ProcPoints).enProc);
        }

        [Fact]
        public void TheHeroAuraHitsOnlyTheEnemiesItsSphereTouches()
        {
            Begin();
            // Boss instances come from the converted enemy prefab in WorldContainer, so their
            // colliders and health are the prefab's, not ones built by Body.
            Entity Boss(float3 pos)
            {
                var e = em.Instantiate(Service<WorldContainer>().enemiesEntityDict[EnemyID.Boss_10001]);
                em.SetComponentData(e, new Translation { Value = pos });
                return e;
            }
            var near = Boss(new float3(-1.8f, 0, 0));
            var far = Boss(new float3(1.9f, 0, 1.9f));  // 2.69 away: the bounds overlap, the spheres (1.5, 0.6) do not
            em.Instantiate(Convert(world, Resources.Load<GameObject>("Prefabs/HeroAura")));

            Game.Frame(world);

            // near sits 1.8 from the origin, below 1.5 + 0.6 = 2.1, so the spheres touch and it
            // loses health. far is 2.69 away, above 2.1, so it keeps 120, the health it was
            // instantiated with.
            Assert.Equal(80, Get<UnitStatComponent>(world, near).health);
            Assert.Equal(120, Get<UnitStatComponent>(world, far).health);
        }

        [Fact]
        public void KillsWithItemsAndStatusesReachTheStatisticsAndImpactsTheSpawner()
        {
            Begin();
            var enemy = Enemy(10);
            // The burn is present before the kill. That is why the kill is expected to count under
            // StatusEffectID.Any for the actor and under burn for the spawner.
            em.GetBuffer<StatusEffectComponent>(enemy).Add(new StatusEffectComponent { statusID = StatusEffectID.burn, duration = 5, isEnemy = true });
            // Damage 10 equals the enemy's health of 10, so the single hit kills it. killTrack and
            // itemInstanceID 7 tie the kill to that item.
            Attack(new AttackComponent { damage = 10, passthroughCount = 1, itemInstanceID = 7, killTrack = true, impactType = ImpactType.Only_Vfx });

            Game.Frame(world);

            Assert.True(Get<UnitMoveComponent>(world, enemy).die);
            var actor = Service<CharacterActor>();
            Assert.Equal(1, actor.KillCountByInstanceID[7]);
            Assert.Equal(7, actor.KillTrack.Single().instancedID);
            Assert.Equal(1, actor.KillCountWithStatus[(int)StatusEffectID.Any]);
            var impacts = Service<ImpactSpawner>();
            Assert.Equal(1, impacts.ImpactCount);
            Assert.Equal(1, impacts.KillsWithStatus[(int)StatusEffectID.burn]);
        }

        [Fact]
        public void CritsScaleDamageAndTheCritProcKillsOrDoublesAtZeroHealthTheEnemyDies()
        {
            Begin(numbers: true);
            // critChance 1 makes every hit with this component a crit, and critModifier 2 doubles
            // the 10 damage to 20.
            var crit = new AttackComponent { damage = 10, passthroughCount = 1, critChance = 1, critModifier = 2, critProc = (short)CritProc.x2_Damage };
            var common = Enemy(100);
            var elite = Enemy(100, new float3(10, 0, 0), elite: true);
            var plain = Enemy(100, new float3(20, 0, 0));
            Attack(crit);
            Attack(crit, new float3(10, 0, 0));
            // This attack has no critChance, so the plain enemy takes the bare 10 despite
            // critModifier 2: 100 to 90.
            Attack(new AttackComponent { damage = 10, passthroughCount = 1, critModifier = 2 }, new float3(20, 0, 0));

            Game.Frame(world);

            // The common enemy goes straight to 0 health and dies. The elite at 60 has lost 40,
            // which is 10 × 2 for the crit and × 2 again for the x2_Damage proc.
            Assert.Equal(0, Get<UnitStatComponent>(world, common).health);
            Assert.True(Get<UnitMoveComponent>(world, common).die);
            Assert.Equal(60, Get<UnitStatComponent>(world, elite).health);
            Assert.False(Get<UnitMoveComponent>(world, elite).die);
            Assert.Equal(90, Get<UnitStatComponent>(world, plain).health);
            // Of the spawned, non-prefab numbers, exactly two are expected to have a blue channel
            // of 0, one for each crit attack.
            var colors = All<ColorValueComponent>(em).Where(e => !em.HasComponent<Prefab>(e)).Select(e => Get<ColorValueComponent>(world, e).Value.z).ToList();
            Assert.Equal(2, colors.Count(z => z == 0));
        }

        [Fact]
        public void AnAttackHitsEachEnemyOnceUnlessMultihitAfterItsDelayAndNeverTheDeadOrInvulnerable()
        {
            Begin();
            var once = Enemy(100);
            var multi = Enemy(100, new float3(10, 0, 0));
            var delayed = Enemy(100, new float3(20, 0, 0));
            var dead = Enemy(100, new float3(30, 0, 0));
            var shielded = Enemy(100, new float3(40, 0, 0));
            // SetComponentData replaces the whole UnitMoveComponent built by Enemy, so these two
            // enemies keep only die or invulnerable set.
            em.SetComponentData(dead, new UnitMoveComponent { die = true });
            em.SetComponentData(shielded, new UnitMoveComponent { invulnerable = true });
            // alwayPassthrough keeps this attack alive after hitting. Without multihit it still
            // hits the enemy only once across all four frames: 100 to 90.
            Attack(new AttackComponent { damage = 10, alwayPassthrough = true });
            // multihit with duration 0.05 lets this attack hit the same enemy again, which the
            // test expects exactly once more: 100 to 80.
            Attack(new AttackComponent { damage = 10, alwayPassthrough = true, multihit = true, duration = 0.05f }, new float3(10, 0, 0));
            // delay 0.05 holds the hit back past the first frame, which the check after that frame
            // confirms before Frames runs.
            Attack(new AttackComponent { damage = 10, passthroughCount = 1, delay = 0.05 }, new float3(20, 0, 0));
            Attack(new AttackComponent { damage = 10, alwayPassthrough = true }, new float3(30, 0, 0));
            Attack(new AttackComponent { damage = 10, alwayPassthrough = true }, new float3(40, 0, 0));

            Game.Frame(world);
            Assert.Equal(100, Get<UnitStatComponent>(world, delayed).health);
            Frames(world, 3);

            Assert.Equal(90, Get<UnitStatComponent>(world, once).health);
            Assert.Equal(80, Get<UnitStatComponent>(world, multi).health);
            Assert.Equal(90, Get<UnitStatComponent>(world, delayed).health);
            Assert.Equal(100, Get<UnitStatComponent>(world, dead).health);
            // The dead enemy and the invulnerable one are overlapped like the others, but both
            // keep all 100 health.
            Assert.Equal(100, Get<UnitStatComponent>(world, shielded).health);
        }

        [Fact]
        public void AnAttackHittingABreakablePropTakesItsHitPoints()
        {
            Begin();
            var prop = Body(default, false);
            em.AddComponentData(prop, new BreakablePropComponent { hp = 25 });
            // passthroughCount 2 leaves one pass after the prop, so the attack survives and can be
            // read back.
            var attack = Attack(new AttackComponent { damage = 10, passthroughCount = 2, forceOrigin = new float3(1, 0, 1) });

            Game.Frame(world);

            var bp = Get<BreakablePropComponent>(world, prop);
            // 25 hp minus 10 damage gives 15. The prop's flashTime of 0.2 differs from the 0.1 an
            // enemy gets, and the attack's forceOrigin is copied onto the prop.
            Assert.Equal(15, bp.hp);
            Assert.Equal(0.2f, bp.flashTime);
            Assert.Equal(new float3(1, 0, 1), bp.forceOrigin);
            Assert.Equal(1, Get<AttackComponent>(world, attack).passthroughCount);
        }

        [Fact]
        public void AForcedProcHandlerAddsOneProcPointAtTheEnemyOrPropHit()
        {
            Begin();
            var enemy = Enemy(100, new float3(10, 0, 0));
            Attack(new AttackComponent
            {
                damage = 10, passthroughCount = 1, hasProc = true, forceProcEventHandler = true, procData = new ProcData { useProcHandler = true, chance = 1 },
                procData2 = new ProcData { statusEffectID = StatusEffectID.frozen, duration = 2, value = 0.5f, chance = 1 }
            }, new float3(10, 0, 0));
            // This attack has no proc of its own. forceProcEventHandler alone is expected to make
            // its hit on the prop at the origin add a proc point.
            Attack(new AttackComponent { damage = 10, passthroughCount = 1, forceProcEventHandler = true });
            var prop = Body(default, false);
            em.AddComponentData(prop, new BreakablePropComponent { hp = 25 });

            Game.Frame(world);

            var points = Service<CharacterActor>().ProcPoints;
            // Each target gets exactly one point: one keyed to the enemy, and one for the prop,
            // placed at the prop's translation, float3.zero.
            Assert.Single(points, p => p.enProc == enemy);
            Assert.Equal(float3.zero, points.Single(p => p.enProc == prop).position);
        }

        [Fact]
        public void ScheduledDamageNumbersSpawnFromThePrefabsOnlyWhenShown()
        {
            Begin();
            // ScheduleDamageNumber is called directly here, so no attack or enemy takes part.
            var casting = world.GetExistingSystem<CastingSystem>();
            casting.ScheduleDamageNumber(5, new float3(1, 2, 3), false);
            Game.Frame(world);
            // With showDamageNumber off, as Begin leaves it by default, the scheduled number
            // spawns nothing.
            Assert.Empty(Numbers());

            CastingSystem.showDamageNumber = true;
            casting.ScheduleDamageNumber(0, new float3(1, 2, 3), false);
            Game.Frame(world);

            var number = All<NumberValueComponent>(em).Single(e => !em.HasComponent<Prefab>(e));
            // A damage of 0 is expected to show as 1, at the scheduled position, with a lifetime
            // of 1.
            Assert.Equal((1f, new float3(1, 2, 3), 1f), (Get<NumberValueComponent>(world, number).Value, Get<Translation>(world, number).Value, Get<LifeTimeComponent>(world, number).lifetime));
        }

        /// <summary>
        /// An enemy at x that already has one enemy-side status effect in its buffer, so the status
        /// system finds the effect on the first frame.
        /// </summary>
        static Entity Afflicted(float health, StatusEffectID id, float value, float duration, float x = 0)
        {
            var e = Enemy(health, new float3(x, 0, 0));
            em.GetBuffer<StatusEffectComponent>(e).Add(new StatusEffectComponent { statusID = id, value = value, duration = duration, isEnemy = true });
            return e;
        }

        /// <summary>
        /// Returns the values of every spawned damage number, prefabs left out, in ascending order
        /// so that tests can compare them with a fixed array.
        /// </summary>
        static float[] Numbers() => All<NumberValueComponent>(em).Where(e => !em.HasComponent<Prefab>(e)).Select(e => Get<NumberValueComponent>(world, e).Value).OrderBy(v => v).ToArray();

        [Fact]
        public void ASlowLowersTheEnemysSpeedWhileItLasts()
        {
            Begin();
            // frozen with value 0.4 is expected to set speedMod to 0.4 and mark the enemy cold.
            // electrified with value 0 drops the other enemy's speedMod to 0.
            var enemy = Afflicted(100, StatusEffectID.frozen, 0.4f, 0.1f);
            var stunned = Afflicted(100, StatusEffectID.electrified, 0, 0.1f, 10);

            Game.Frame(world);
            Assert.Equal(0.4f, Get<UnitMoveComponent>(world, enemy).speedMod);
            Assert.Equal(0f, Get<UnitMoveComponent>(world, stunned).speedMod);
            Assert.True(Get<UnitMoveComponent>(world, enemy).cold);
            // The test expects the 0.1 duration to run out in these three frames. speedMod then
            // returns to 1 and the effect is removed from the buffer.
            Frames(world, 3);

            Assert.Equal(1f, Get<UnitMoveComponent>(world, enemy).speedMod);
            Assert.Equal(0, em.GetBuffer<StatusEffectComponent>(enemy).Length);
        }

        [Fact]
        public void AFrozenBombWritesItsAccumulatedDamageToItsIndicator()
        {
            Begin();
            // The effect is written again below with indicatorInitialized and a hand-made
            // indicator entity, so the accumulated value can be read from a known entity.
            var enemy = Afflicted(100, StatusEffectID.frozenBomb, 30, 1f);
            var indicator = em.CreateEntity();
            em.AddComponentData(indicator, new Translation());
            em.AddComponentData(indicator, new StatusIndicatorTargetComponent { hostEntity = enemy, isEnemy = true });
            // The buffer is fetched only after the indicator entity is created, because creating
            // an entity invalidates buffer handles taken earlier. Assigning buffer[0] changes the
            // enemy's stored effect.
            var buffer = em.GetBuffer<StatusEffectComponent>(enemy);
            buffer[0] = new StatusEffectComponent { statusID = StatusEffectID.frozenBomb, value = 30, duration = 1, isEnemy = true, indicatorInitialized = true, indicatorEntity = indicator };

            Frames(world, 3);

            // Only 3 of the bomb's 30 are expected to have accumulated after three frames,
            // compared to three decimal places.
            Assert.Equal(3f, Get<StatusIndicatorTargetComponent>(world, indicator).accumulatedValue, 3);
        }

        [Fact]
        public void BurnAndCurseTakeHealthOverTimeKillAndShowTheirDamage()
        {
            Begin(numbers: true);
            // The durations and values differ so that each effect can be checked on its own.
            // burnt's burn ends after 0.15, cursed keeps its curse for longer than the test runs,
            // and killed has only 1 health.
            var burnt = Afflicted(100, StatusEffectID.burn, 30, 0.15f);
            var cursed = Afflicted(100, StatusEffectID.curse, 60, 1f, 10);
            var killed = Afflicted(1, StatusEffectID.burn, 60, 1f, 20);

            Game.Frame(world);
            // The burn kills the 1-health enemy in the first frame. The test then destroys it, so
            // it takes no part in the later frames.
            Assert.True(Get<UnitMoveComponent>(world, killed).die);
            em.DestroyEntity(killed);
            Frames(world, 5);

            // Over six frames, burnt is expected to lose 4 health and cursed 12. The curse also
            // halves speedMod, and the damage numbers left showing are 2 and 4.
            Assert.Equal(96, Get<UnitStatComponent>(world, burnt).health, 3);
            Assert.Equal(88, Get<UnitStatComponent>(world, cursed).health, 3);
            Assert.Equal(0.5f, Get<UnitMoveComponent>(world, cursed).speedMod);
            Assert.Equal(new[] { 2f, 4f }, Numbers());
        }

        [Fact]
        public void SpentAttacksAreDestroyedOrPooledOutOfTheWay()
        {
            Begin();
            // Spent attacks carry only a Translation and the AttackComponent, with no collider, so
            // nothing is hit and only the clean-up rules act on them.
            Entity Spent(AttackComponent atk)
            {
                var e = em.CreateEntity();
                em.AddComponentData(e, new Translation { Value = new float3(1, 0, 1) });
                em.AddComponentData(e, atk);
                return e;
            }
            var spent = Spent(new AttackComponent());
            var pooled = Spent(new AttackComponent { cleanByDislocating = true });
            var forced = Spent(new AttackComponent { cleanByDislocating = true, forceCleanDislocating = true });
            var left = Spent(new AttackComponent { passthroughCount = 1 });
            var always = Spent(new AttackComponent { alwayPassthrough = true });

            Game.Frame(world);

            // An attack with no passes left and no alwayPassthrough is destroyed.
            // cleanByDislocating moves the attack to y -9999 and sets manually instead. Adding
            // forceCleanDislocating also sets manually but leaves the attack at (1, 0, 1).
            Assert.False(em.Exists(spent));
            Assert.Equal(new float3(0, -9999, 0), Get<Translation>(world, pooled).Value);
            Assert.True(Get<AttackComponent>(world, pooled).manually);
            Assert.Equal(new float3(1, 0, 1), Get<Translation>(world, forced).Value);
            Assert.True(Get<AttackComponent>(world, forced).manually);
            // Attacks that still have passes left, or that have alwayPassthrough, are kept.
            Assert.True(em.Exists(left) && em.Exists(always));
        }

        [Fact]
        public void AStatusIndicatorFollowsItsHostAndIsCleanedUpWhenTheEffectEnds()
        {
            Begin();
            var enemy = Afflicted(100, StatusEffectID.burn, 1, 0.1f, 5);
            var stopped = 0;
            // Counts each time the status system raises OnStopIndicator; it is expected once, when
            // the burn ends.
            world.GetExistingSystem<StatusEffectSystem>().OnStopIndicator += cmd => stopped++;

            Game.Frame(world);
            // The first frame creates the indicator, stores it in the effect's indicatorEntity,
            // and points the indicator back at the enemy as its host.
            var indicator = em.GetBuffer<StatusEffectComponent>(enemy)[0].indicatorEntity;
            Assert.Equal(enemy, Get<StatusIndicatorTargetComponent>(world, indicator).hostEntity);
            em.SetComponentData(enemy, new Translation { Value = new float3(6, 1, 0) });
            Game.Frame(world);
            // After one frame, the indicator has followed the host to the host's new translation.
            Assert.Equal(new float3(6, 1, 0), Get<Translation>(world, indicator).Value);
            Frames(world, 3);

            Assert.True(Get<StatusIndicatorTargetComponent>(world, indicator).clearFlag);
            Assert.True(Get<StatusIndicatorComponent>(world, indicator).isCleaning);
            Assert.Equal(1, stopped);
            // The indicator's first child holds a ParticleSystem whose emission is switched off
            // while the indicator is cleaning.
            var particles = em.GetComponentObject<ParticleSystem>(em.GetBuffer<Child>(indicator)[0].Value);
            Assert.False(particles.emission.enabled);
            // After 31 more frames, the indicator entity itself is destroyed.
            Frames(world, 31);
            Assert.False(em.Exists(indicator));
        }
    }
}
