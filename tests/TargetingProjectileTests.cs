/*
 * Drives enemy seeking, hero targeting and both kinds of projectile through whole frames, then
 * checks positions, component values and hero stats. Small builders assemble bare entities: Body
 * adds Translation, identity Rotation and LocalToWorld, and Enemy adds seek, move, stat and
 * frame-control data. Player shots also get an AttackComponent with damage 10 and item instance 7.
 * Nearly every step uses a 0.1 s delta, so frame counts convert directly to travel distance. Hero
 * state is set and read through Game's Service lookup.
 */
using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using Xunit;
using static NORDEVEX.Tests.Game;

namespace NORDEVEX.Tests
{
    // Enemy movement, targeting and projectiles: SeekTargetSystem, ProximitySystem, ProjectileSystem, EnemyProjectileSystem.
    public class TargetingProjectileTests
    {
        /// <summary>
        /// With 0.1 s per frame, n frames advance n/10 seconds; a speed of 10 covers 1 unit per
        /// frame.
        /// </summary>
        static void Frames(World world, int n) => Game.Frames(world, n, 0.1f);

        static float3 Pos(World w, Entity e) => w.EntityManager.GetComponentData<Translation>(e).Value;

        static Entity Body(EntityManager em, float3 pos)
        {
            var e = em.CreateEntity();
            em.AddComponentData(e, new Translation { Value = pos });
            em.AddComponentData(e, new Rotation { Value = quaternion.identity });
            em.AddComponentData(e, new LocalToWorld { Value = float4x4.identity });
            return e;
        }

        static Entity Enemy(World w, float3 pos, float speed = 0f, float damage = 0f, UnitMoveComponent? move = null)
        {
            var em = w.EntityManager;
            var e = Body(em, pos);
            em.AddComponentData(e, new SeekTarget { speed = speed, rotationSpeed = 2f });
            // The default movement has speed modifier 1, hit and avoidance distance 1, and no
            // knockback. A caller-supplied value replaces all of it, so any field the caller omits
            // stays zero.
            em.AddComponentData(e, move ?? new UnitMoveComponent { speedMod = 1f, hitDistance = 1f, avoidanceDistance = 1f, avoidanceSpeed = 2f });
            em.AddComponentData(e, new UnitStatComponent { damage = damage });
            em.AddComponentData(e, new FrameControlComponent());
            return e;
        }

        static Entity Projectile(World w, float3 pos, ProjectileComponent p)
        {
            var e = Body(w.EntityManager, pos);
            w.EntityManager.AddComponentData(e, p);
            w.EntityManager.AddComponentData(e, new AttackComponent { damage = 10f, itemInstanceID = 7, alwayPassthrough = true });
            return e;
        }

        static Entity EnemyProjectile(World w, float3 pos, EnemyProjectileComponent p)
        {
            var e = Body(w.EntityManager, pos);
            w.EntityManager.AddComponentData(e, p);
            return e;
        }

        /// <summary>
        /// Creates a child entity holding a ParticleSystem object component and links it through
        /// the parent's Child buffer, where the keep-trail clean modes are expected to find and
        /// fade it. The returned system lets the test read its colours afterwards.
        /// </summary>
        static ParticleSystem ChildParticles(World w, Entity parent)
        {
            var em = w.EntityManager;
            var child = Body(em, float3.zero);
            var ps = new GameObject("Trail").AddComponent<ParticleSystem>();
            em.AddComponentObject(child, ps);
            em.AddBuffer<Child>(parent).Add(new Child { Value = child });
            return ps;
        }

        /// <summary>
        /// The enemy at 0.5 lies within hit distance 1 and hits on the first frame. Its damage of
        /// 10, halved by DamageReduction 0.5, gives the 5 recorded as DamageTaken and leaves health
        /// at 95. The walker moves at speed 3 for 20 frames of 0.1 s, i.e. 6 units, going from x=10
        /// to x=4 toward the origin. It must also face that way, with forward x below -0.5.
        /// </summary>
        [Fact]
        public void EnemiesSeekAndFaceTheHeroAndTheirContactDamageReachesItsHealth()
        {
            var world = Game.Start();
            Service<HeroSystemStat>().DamageReduction = 0.5f;
            var walker = Enemy(world, new float3(10f, 0f, 0f), speed: 3f);
            Enemy(world, new float3(0.5f, 0f, 0f), damage: 10f);

            Game.Frame(world, 0.1f);
            Assert.Equal(95f, Service<HeroSystemStat>().Health, 3);
            Assert.Equal(5f, Service<GameStateProvider>().DamageTaken, 3);

            Frames(world, 19);
            Assert.Equal(4f, Pos(world, walker).x, 1);
            var forward = math.mul(world.EntityManager.GetComponentData<Rotation>(walker).Value, math.forward());
            Assert.True(forward.x < -0.5f);
        }

        /// <summary>
        /// Enemies a and b start 0.3 apart and must end more than 0.5 apart. The pusher, with
        /// knockback 5 along +x, touches pushed, which is expected to get 2.5 along +x while the
        /// pusher keeps 4.5 after one frame. The armorless enemy takes 10 off health on the first
        /// frame despite the 0.5 reduction. With its interval mod 0.5, it does not hit again for
        /// four frames and brings health to 80 within two more.
        /// </summary>
        [Fact]
        public void CrowdedEnemiesPushApartKnockbackSpreadsAndHitsFollowTheirInterval()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            var a = Enemy(world, new float3(20f, 0f, 0f));
            var b = Enemy(world, new float3(20.3f, 0f, 0f));
            var pusher = Enemy(world, new float3(-20f, 0f, 0f), move: new UnitMoveComponent
            {
                speedMod = 1f, hitDistance = 1f, knockbackForce = 5f, knockbackDirection = new float3(1f, 0f, 0f)
            });
            var pushed = Enemy(world, new float3(-19.5f, 0f, 0f), move: new UnitMoveComponent { speedMod = 1f, hitDistance = 1f });
            var armorless = Enemy(world, new float3(0f, 0f, 0.5f), damage: 10f, move: new UnitMoveComponent
            {
                speedMod = 1f, hitDistance = 1f, buffDamage = true, nextHitIntervalMod = 0.5f
            });
            Service<HeroSystemStat>().DamageReduction = 0.5f;

            Game.Frame(world, 0.1f);
            var spread = em.GetComponentData<UnitMoveComponent>(pushed);
            Assert.Equal(2.5f, spread.knockbackForce, 3);
            Assert.True(spread.knockbackDirection.x > 0.99f);
            Assert.Equal(4.5f, em.GetComponentData<UnitMoveComponent>(pusher).knockbackForce, 3);
            Assert.Equal(90f, Service<HeroSystemStat>().Health, 3);

            Frames(world, 4);
            Assert.Equal(90f, Service<HeroSystemStat>().Health, 3);
            Frames(world, 2);
            Assert.Equal(80f, Service<HeroSystemStat>().Health, 3);
            Assert.True(math.distance(Pos(world, a), Pos(world, b)) > 0.5f);

            // Once IsGameEnded is set, three more frames must neither move enemies nor change
            // health.
            Service<GameStateProvider>().IsGameEnded = true;
            var before = Pos(world, a);
            Frames(world, 3);
            Assert.Equal(before, Pos(world, a));
            Assert.Equal(80f, Service<HeroSystemStat>().Health, 3);
        }

        /// <summary>
        /// The keeper sits at distance 3, inside its keepDistance of 5, so it is expected to set
        /// seekOtherTarget and move outward along +z. After hero health is set to 0, a new enemy at
        /// distance 2 must retreat past 2.5.
        /// </summary>
        [Fact]
        public void EnemiesBackAwayFromADeadHeroAndKeepTheirDistance()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            var keeper = Enemy(world, new float3(0f, 0f, 3f), speed: 2f);
            var st = em.GetComponentData<SeekTarget>(keeper);
            st.keepDistance = 5f;
            em.SetComponentData(keeper, st);

            Frames(world, 5);
            Assert.True(em.GetComponentData<SeekTarget>(keeper).seekOtherTarget);
            Assert.True(Pos(world, keeper).z > 3f);

            var near = Enemy(world, new float3(2f, 0f, 0f), speed: 2f);
            Service<HeroSystemStat>().Health = 0f;
            Frames(world, 10);
            Assert.True(math.length(Pos(world, near)) > 2.5f);
        }

        /// <summary>
        /// One frame fills ProximitySystem's static caches. The enemies at 3 and 6 and the chest at
        /// 4 count as targets, while the invulnerable enemy at 1 and the broken prop at 2 do not.
        /// That is why the sorted distances are 3, 4, 6, the nearest is (3,0,0), and (1,0,0) counts
        /// as blank.
        /// </summary>
        [Fact]
        public void TheHerosTargetsAreIndexedAndTheStaticQueriesReturnThem()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            Enemy(world, new float3(3f, 0f, 0f));
            Enemy(world, new float3(6f, 0f, 0f));
            Enemy(world, new float3(1f, 0f, 0f), move: new UnitMoveComponent { speedMod = 1f, invulnerable = true });
            var prop = Body(em, new float3(0f, 0f, 4f));
            em.AddComponentData(prop, new BreakablePropComponent { isChest = true });
            var broken = Body(em, new float3(0f, 0f, 2f));
            em.AddComponentData(broken, new BreakablePropComponent { isBroken = true });

            Game.Frame(world, 0.1f);

            Assert.Equal(new float3(3f, 0f, 0f), ProximitySystem.NearestTarget(out var found));
            Assert.True(found);
            var nearest = ProximitySystem.NearestTargets(0f, 10f);
            Assert.Equal(new[] { 3f, 4f, 6f }, nearest.AsArray().Select(p => math.length(p)).ToArray());
            // With a 0..10 range, all three targets come back even though 10 were asked for. With
            // a minimum of 5, only the target at 6 lies in range.
            var random = ProximitySystem.GetRandomTargets(1u, float3.zero, 0f, 10f, 10, false);
            Assert.Equal(3, random.Length);
            Assert.Single(ProximitySystem.GetRandomTargets(1u, float3.zero, 5f, 10f, 10, false).AsArray());
            Assert.False(ProximitySystem.IsLocationBlank(new float3(3f, 0f, 0f)));
            Assert.True(ProximitySystem.IsLocationBlank(new float3(1f, 0f, 0f)));
            Assert.Equal(2, ProximitySystem.NearestTargetsFromCache(2, new URandom(3u)).Count);
            // From (6,0,0) within 3.5, only the targets at 6 and 3 qualify; the chest at (0,0,4)
            // is about 7.2 away. They are expected in this order.
            Assert.Equal(new[] { new float3(6f, 0f, 0f), new float3(3f, 0f, 0f) }, ProximitySystem.NearestTargetsFromCache(new float3(6f, 0f, 0f), 3.5f, 5, new URandom(3u)));
            Assert.Contains(ProximitySystem.NextRandomTarget(new URandom(3u), out var picked), nearest.AsArray().ToArray());
            Assert.True(picked);
            var chain = Assert.Single(ProximitySystem.GetRandomTargetsForLightningAmulet(1u, float3.zero, 10f, 10f, 1, 2f, 2f));
            Assert.Contains(chain.c1, nearest.AsArray().ToArray().Where(p => !p.Equals(chain.c0)));
            // Eight points are expected, each no further than 4 from the origin, even though 4.5
            // is passed.
            var fromHero = ProximitySystem.RandomTargetListFromHero(4.5f, 8, float3.zero, 5u);
            Assert.Equal(8, fromHero.Count);
            Assert.All(fromHero, p => Assert.True(math.length(p) <= 4f));

            // The spot at (3,0,0) with radius 1 covers (3.5,0,0) for priority 1. The predicate p.x
            // > 0 removes the chest, and the single expected result at 6 shows the target at 3,
            // inside the spot, is left out. A life of 0.25 s runs out within the next three 0.1 s
            // frames.
            ProximitySystem.AddPrioritySpot(new PrioritySpot { center = new float3(3f, 0f, 0f), radius = 1f, priority = 1, life = 0.25f });
            Assert.True(ProximitySystem.IsInsidePrioritySpot(new float3(3.5f, 0f, 0f), 1));
            var priority = ProximitySystem.NearestPriorityTargets(1, 0f, 10f, p => p.x > 0f);
            Assert.Equal(new float3(6f, 0f, 0f), Assert.Single(priority.AsArray()));
            Frames(world, 3);
            Assert.False(ProximitySystem.IsInsidePrioritySpot(new float3(3f, 0f, 0f), 0));
        }

        /// <summary>
        /// With no enemies, two breakable props alone fill the target list, and the one at distance
        /// 4 is nearer than the one at 5.
        /// </summary>
        [Fact]
        public void BreakablePropsAloneAreTheHerosTargets()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            em.AddComponentData(Body(em, new float3(0f, 0f, 4f)), new BreakablePropComponent());
            em.AddComponentData(Body(em, new float3(5f, 0f, 0f)), new BreakablePropComponent());

            Frames(world, 3);

            Assert.Equal(new float3(0f, 0f, 4f), ProximitySystem.NearestTarget(out _));
            Assert.Equal(2, ProximitySystem.NearestTargets(0f, 10f).Length);
        }

        /// <summary>
        /// At speed 10, the linear shot moves 1 unit per frame and reaches x=4 after four frames.
        /// The thrown shot has passed its clean distance of 3.5 by then. It is expected to be set
        /// destroyManual, have its speed cut from 10 to 5 and its attack marked discard. Six frames
        /// later its child trail has alpha 0 and the entity is gone. The straight shot, with no
        /// custom clean distance, is gone by frame 26.
        /// </summary>
        [Fact]
        public void PlayerProjectilesFlyAndAreCleanedPastTheirDistanceWithParticlesFaded()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            var straight = Projectile(world, float3.zero, new ProjectileComponent
            {
                projectileOrbitType = ProjectileOrbitType.Linear, direction = new float3(1f, 0f, 0f), speed = 10f
            });
            var thrown = Projectile(world, float3.zero, new ProjectileComponent
            {
                direction = new float3(0f, 0f, 1f), speed = 10f, changeCleanDistance = true, cleanDistance = 3.5f,
                cleanMode = ProjectileCleanMode.ParticleSystemKeepTrail, particleKeepTrail = ProjectileParticleKeepTrail.Throwing
            });
            var particles = ChildParticles(world, thrown);

            Frames(world, 4);
            Assert.Equal(4f, Pos(world, straight).x, 3);
            var proj = em.GetComponentData<ProjectileComponent>(thrown);
            Assert.True(proj.destroyManual);
            Assert.Equal(5f, proj.speed);
            Assert.True(em.GetComponentData<AttackComponent>(thrown).discard);

            Frames(world, 6);
            Assert.Equal(0f, particles.colorOverLifetime.color.color.a);
            Assert.False(em.Exists(thrown));
            Frames(world, 16);
            Assert.False(em.Exists(straight));
        }

        /// <summary>
        /// The curve moves at speed 1, so after six 0.1 s frames it is expected at Bezier parameter
        /// 0.5 between start, p2, p3 and target, and it is removed by frame twelve. The circlic
        /// shot uses tween time 1 and a linear ease. After 0.6 s it is at 0.6 × 4 = 2.4 toward x=4,
        /// it is at 4 after twelve frames, and back at 0 after thirty.
        /// </summary>
        [Fact]
        public void CurvedAndCirclicProjectilesFollowTheirPaths()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            var curve = Projectile(world, float3.zero, new ProjectileComponent
            {
                projectileOrbitType = ProjectileOrbitType.Curve, speed = 1f, lockAtGroundLevel = true, startPosition = new float3(0f, 1f, 0f),
                p2 = new float3(0f, 2f, 1f), p3 = new float3(0f, 2f, 2f), targetPosition = new float3(0f, 0f, 3f)
            });
            var circlic = Projectile(world, float3.zero, new ProjectileComponent
            {
                projectileOrbitType = ProjectileOrbitType.Circlic, tweenTime = 1f, appearEase = InterporlationEases.Linear,
                targetPosition = new float3(4f, 0f, 0f), p2 = new float3(0.5f, 1f, 0f)
            });

            Frames(world, 6);
            Assert.Equal(ProjectileSystem.CalculateCubicBezierPoint(0.5f, new float3(0f, 1f, 0f), new float3(0f, 2f, 1f),
                new float3(0f, 2f, 2f), new float3(0f, 0f, 3f)), Pos(world, curve));
            Assert.Equal(2.4f, Pos(world, circlic).x, 3);
            Frames(world, 6);
            Assert.False(em.Exists(curve));
            Assert.Equal(4f, Pos(world, circlic).x, 3);
            Frames(world, 18);
            Assert.Equal(0f, Pos(world, circlic).x, 3);
        }

        /// <summary>
        /// After one frame, bouncing is forced on two shots. The bouncer, with an enemy at (5,0,6),
        /// is expected to land on its bounce point (5,0,0) and turn to +z toward the enemy. It
        /// should spend one bounce (2 to 1) and have its damage halved from 10 to 5. The lonely
        /// shot, far from any target, turns back to within 30 degrees of -x.
        /// </summary>
        [Fact]
        public void ProjectilesBounceToAnotherTargetOrBackAndHomeOnTheirTarget()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            var target = Enemy(world, new float3(5f, 0f, 6f));
            var bouncer = Projectile(world, float3.zero, new ProjectileComponent
            {
                direction = new float3(1f, 0f, 0f), bounces = 2, bounceDamageReduction = 0.5f
            });
            var lonely = Projectile(world, new float3(-15f, 0f, -10f), new ProjectileComponent { direction = new float3(1f, 0f, 0f) });
            var homing = Projectile(world, float3.zero, new ProjectileComponent
            {
                direction = new float3(1f, 0f, 0f), speed = 2f, homing = true, targetEntity = target, speedHomingRotate = 5f
            });
            Game.Frame(world, 0.1f);

            // Each shot's bounce point is set 5 units along +x from where it stands after the
            // first frame.
            foreach (var e in new[] { bouncer, lonely })
            {
                var p = em.GetComponentData<ProjectileComponent>(e);
                p.bouncing = true;
                p.p2 = Pos(world, e) + new float3(5f, 0f, 0f);
                em.SetComponentData(e, p);
            }
            Game.Frame(world, 0.1f);

            var bounced = em.GetComponentData<ProjectileComponent>(bouncer);
            Assert.Equal(1, bounced.bounces);
            Assert.True(math.distance(bounced.direction, new float3(0f, 0f, 1f)) < 1e-4f);
            Assert.Equal(new float3(5f, 0f, 0f), Pos(world, bouncer));
            Assert.Equal(5f, em.GetComponentData<AttackComponent>(bouncer).damage);
            Assert.True(math.dot(em.GetComponentData<ProjectileComponent>(lonely).direction, new float3(-1f, 0f, 0f)) >= math.cos(math.radians(30f)) - 1e-4f);

            // Over ten more frames, the homing shot must turn from +x toward its target at
            // (5,0,6), so that direction z exceeds 0.7.
            Frames(world, 10);
            var home = em.GetComponentData<ProjectileComponent>(homing).direction;
            Assert.True(home.z > 0.7f);
        }

        /// <summary>
        /// The tests expect these results after four frames. DestroyEntity and InvokeEvent both
        /// remove the entity, and InvokeEvent also raises one OnCleanDistanceEvent carrying item
        /// instance 7 from the builder. ParticleSystem swaps ProjectileComponent for
        /// LifeTimeComponent and disables emission. The keep-trail mode fades the child's trail to
        /// alpha 0 and leaves the child at z=5.
        /// </summary>
        [Fact]
        public void CleanModesDestroyInvokeOrDisableTheirParticles()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            ProjectileComponent Far(ProjectileCleanMode mode, ProjectileParticleKeepTrail trail = ProjectileParticleKeepTrail.None) =>
                new ProjectileComponent { changeCleanDistance = true, forceCleanDislocating = true, cleanMode = mode, particleKeepTrail = trail };
            var destroyed = Projectile(world, float3.zero, Far(ProjectileCleanMode.DestroyEntity));
            var invoked = Projectile(world, new float3(1f, 0f, 0f), Far(ProjectileCleanMode.InvokeEvent));
            var faded = Projectile(world, float3.zero, Far(ProjectileCleanMode.ParticleSystem));
            em.AddComponentObject(faded, new GameObject("Ps").AddComponent<ParticleSystem>());
            var trail = Projectile(world, float3.zero, Far(ProjectileCleanMode.ParticleSystemKeepTrail, ProjectileParticleKeepTrail.CrossbowTornado));
            var trailParticles = ChildParticles(world, trail);
            var events = new System.Collections.Generic.List<ProjectileSystem.CleanDistanceEventData>();
            world.GetExistingSystem<ProjectileSystem>().OnCleanDistanceEvent += events.Add;

            Frames(world, 4);
            Assert.False(em.Exists(destroyed));
            Assert.False(em.Exists(invoked));
            Assert.Equal(7, Assert.Single(events).itemInstanceID);
            Assert.False(em.HasComponent<ProjectileComponent>(faded));
            Assert.True(em.HasComponent<LifeTimeComponent>(faded));
            Assert.False(em.GetComponentObject<ParticleSystem>(faded).emission.enabled);
            Assert.Equal(0f, trailParticles.trails.colorOverTrail.color.a);
            var trailChild = em.GetBuffer<Child>(trail)[0].Value;
            Assert.Equal(5f, Pos(world, trailChild).z, 3);
        }

        /// <summary>
        /// The shot at x=3, moving along -x at speed 10, reaches the hero within three frames. Its
        /// damage of 20, reduced by 0.25, removes 15 and leaves health at 85. It adds one
        /// RootWithRange debuff paired with 0.25, and destroyOnHit removes the shot. The cone shot
        /// behind the hero adds no damage.
        /// </summary>
        [Fact]
        public void EnemyProjectilesThatReachTheHeroDamageAndDebuffIt()
        {
            var world = Game.Start();
            Service<HeroSystemStat>().DamageReduction = 0.25f;
            var shot = EnemyProjectile(world, new float3(3f, 0f, 0f), new EnemyProjectileComponent
            {
                oneShot = true, direction = new float3(-1f, 0f, 0f), speed = 10f, radius = 1f, damage = 20f,
                destroyOnHit = true, debuffID = DebuffID.RootWithRange
            });
            EnemyProjectile(world, new float3(-0.5f, 0f, 0f), new EnemyProjectileComponent
            {
                oneShot = true, direction = new float3(-1f, 0f, 0f), radius = 1f, damage = 20f, damageShape = DamageShape.Cone // the hero is behind it
            });

            Frames(world, 3);
            Assert.Equal(85f, Service<HeroSystemStat>().Health, 3);
            Assert.Equal((DebuffID.RootWithRange, 0.25f), Assert.Single(Service<CharacterActor>().DebuffManager.debuffs));
            Assert.False(world.EntityManager.Exists(shot));
        }

        /// <summary>
        /// The zone first runs one frame with its default shape, which does not deny movement. It
        /// is then switched to Rectangle, after which Block_Movement must deny movement with x
        /// value 1. The homing shot at x=10 must turn toward the hero, and the predicting one must
        /// aim along the hero's TargetForward of +x. The lob must be gone, replaced by a projectile
        /// at (12,0.12,0) with its radius 1.5 and damage equal to birthPropDamage 7.
        /// </summary>
        [Fact]
        public void EnemyProjectilesHomeHitByShapeAndLandTheirProp()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            var homing = EnemyProjectile(world, new float3(10f, 0f, 0f), new EnemyProjectileComponent
            {
                direction = new float3(0f, 0f, 1f), speed = 2f, homing = true, homingStrength = new float2(100f, 3f), notCleanByDist = true
            });
            Service<HeroPositionProvider>().TargetForward = new float3(1f, 0f, 0f);
            var predicting = EnemyProjectile(world, new float3(0f, 0f, 10f), new EnemyProjectileComponent
            {
                direction = new float3(0f, 0f, -1f), speed = 2f, homing = true, homingStrength = new float2(100f, 3f), notCleanByDist = true, isPredictHeroMove = true
            });
            var zone = EnemyProjectile(world, new float3(0.8f, 0f, 0.8f), new EnemyProjectileComponent { radius = 1f, debuffID = DebuffID.Block_Movement });
            var lob = EnemyProjectile(world, new float3(10f, 1f, 0f), new EnemyProjectileComponent
            {
                bezier = true, speed = 4f, direction = new float3(1f, 0f, 0f), radius = 1.5f, startPosition = new float3(10f, 1f, 0f),
                targetPosition = new float3(12f, 0f, 0f), birthPropIDWhenHitGround = EntityPropID.MetaCurrency1, birthPropDamage = 7f
            });

            Game.Frame(world, 0.1f);
            Assert.False(Service<CharacterActor>().MovementSpaceDenied);
            var z = em.GetComponentData<EnemyProjectileComponent>(zone);
            z.damageShape = DamageShape.Rectangle;
            em.SetComponentData(zone, z);

            Frames(world, 9);
            Assert.True(Service<CharacterActor>().MovementSpaceDenied);
            Assert.Equal(1f, Service<CharacterActor>().MovementSpaceValues.x);
            Assert.True(em.GetComponentData<EnemyProjectileComponent>(homing).direction.x < -0.5f);
            Assert.True(em.GetComponentData<EnemyProjectileComponent>(predicting).direction.x > 0.1f); // out of sight: aims ahead of the hero
            Assert.False(em.Exists(lob));
            var prop = All<EnemyProjectileComponent>(em).Single(e => em.GetComponentData<EnemyProjectileComponent>(e).damage == 7f);
            Assert.Equal(new float3(12f, 0.12f, 0f), Pos(world, prop));
            Assert.Equal(1.5f, em.GetComponentData<EnemyProjectileComponent>(prop).radius);
        }

        /// <summary>
        /// A plain one-shot at x=30 is removed on the first frame. The one with notCleanByDist
        /// survives until IsEndOfLevelState is set, then goes on the next frame.
        /// </summary>
        [Fact]
        public void EnemyProjectilesAreCleanedByDistanceAndAtTheLevelsEnd()
        {
            var world = Game.Start();
            var em = world.EntityManager;
            var triangle = EnemyProjectile(world, new float3(30f, 0f, 0f), new EnemyProjectileComponent { oneShot = true, damageShape = DamageShape.Triangle });
            var far = EnemyProjectile(world, new float3(30f, 0f, 0f), new EnemyProjectileComponent { oneShot = true });
            var kept = EnemyProjectile(world, new float3(30f, 0f, 0f), new EnemyProjectileComponent { oneShot = true, notCleanByDist = true });

            Game.Frame(world, 0.1f);
            Assert.False(em.Exists(far));
            Assert.True(em.Exists(kept) && em.Exists(triangle)); // a triangle is cleaned past 50
            Service<GameStateProvider>().IsEndOfLevelState = true;
            Game.Frame(world, 0.1f);
            Assert.False(em.Exists(kept));
        }
    }
}
