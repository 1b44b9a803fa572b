/*
 * Checks lifetime expiry, bomb commands, scale tweens, floating world numbers, corpses,
 * stage-clean animation and collider rescaling by building entities by hand in a freshly started
 * world. Each test steps fixed frames (1/30 s, or 0.04 s for scale tweens) and asserts on
 * component values, entity existence and service counters, so most expected numbers are frame
 * counts times the step. End of level is simulated by setting a flag before the next frame, and
 * the collider tests call their rescalers directly without running frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using Xunit;
using static NORDEVEX.Tests.Game;
using BoxCollider = Unity.Physics.BoxCollider;
using SphereCollider = Unity.Physics.SphereCollider;

namespace NORDEVEX.Tests
{
    // Lifetimes, scale tweens, world numbers, corpses, stage clean, collider rescaling.
    public class LifetimeAndPresentationTests
    {
        /// <summary>
        /// Hides Game.Start so each test gets the world and its EntityManager in one call.
        /// </summary>
        static (World, EntityManager) Start()
        {
            var world = Game.Start();
            return (world, world.EntityManager);
        }

        /// <summary>
        /// Flips the shared end-of-level flag; the tests expect level-end cleanup to happen on the
        /// following frame.
        /// </summary>
        static void EndLevel() => Service<GameStateProvider>().IsEndOfLevelState = true;

        /// <summary>
        /// Translation plus identity Rotation is the minimal transform every hand-built test entity
        /// starts from.
        /// </summary>
        static Entity Placed(EntityManager em, float3 pos)
        {
            var e = em.CreateEntity();
            em.AddComponentData(e, new Translation { Value = pos });
            em.AddComponentData(e, new Rotation { Value = quaternion.identity });
            return e;
        }

        static Entity WithLifetime(EntityManager em, LifeTimeComponent lt, float3 pos = default)
        {
            var e = Placed(em, pos);
            em.AddComponentData(e, lt);
            return e;
        }

        /// <summary>
        /// Spawned props are found by their AlbedoColorComponent, so the prop assertions rely on no
        /// hand-built entity carrying that component.
        /// </summary>
        static Entity[] Props(EntityManager em) => All<AlbedoColorComponent>(em);

        [Fact]
        public void LifetimeRunsOutAndSpawnsItsBirthPropInItsPlace()
        {
            var (world, em) = Start();
            var e = WithLifetime(em, new LifeTimeComponent { lifetime = 0.1f, totalLifetime = 0.1f, birthAtDead = true,
                birthPropID = EntityPropID.MetaCurrency1, scale = 2f, changeColor = true, color = new float4(1, 0, 0, 1) }, new float3(3, 0, 4));
            // Two 1/30 s frames reach about 0.067 s, short of the 0.1 s lifetime; four reach about
            // 0.133 s, past it, so the entity is gone and exactly one prop exists.
            Frames(world, 2);
            Assert.True(em.Exists(e));
            Assert.Empty(Props(em));
            Frames(world, 2);
            Assert.False(em.Exists(e));
            var prop = Assert.Single(Props(em));
            // The prop takes the dead entity's position, its scale 2 as a uniform NonUniformScale
            // and its colour; LocalToWorld is checked too, so the prop's transform is already
            // resolved in that same frame.
            Assert.Equal(new float3(3, 0, 4), em.GetComponentData<Translation>(prop).Value);
            Assert.Equal(new float3(2f), em.GetComponentData<NonUniformScale>(prop).Value);
            Assert.Equal(new float4(1, 0, 0, 1), em.GetComponentData<AlbedoColorComponent>(prop).Value);
            Assert.Equal(new float3(3, 0, 4), em.GetComponentData<LocalToWorld>(prop).Position);
        }

        [Fact]
        public void LifetimeKeepsAliveForceCleansAtLevelEndAndHandsBreakPropsOver()
        {
            var (world, em) = Start();
            var plain = WithLifetime(em, new LifeTimeComponent { lifetime = 0.05f });
            var kept = WithLifetime(em, new LifeTimeComponent { lifetime = 0.05f, keepAlive = true });
            var unknownProp = WithLifetime(em, new LifeTimeComponent { lifetime = 0.05f, birthAtDead = true, birthPropID = EntityPropID.MetaCurrency2 });
            var breakProp = WithLifetime(em, new LifeTimeComponent { lifetime = 0.05f, useDifferentClean = true });
            em.AddComponentData(breakProp, new BreakablePropComponent { isBreakProp = true });
            var otherClean = WithLifetime(em, new LifeTimeComponent { lifetime = 0.05f, useDifferentClean = true });
            var forced = WithLifetime(em, new LifeTimeComponent { lifetime = 100f, forceClean = true });
            var lasting = WithLifetime(em, new LifeTimeComponent { lifetime = 100f });
            // Three frames (0.1 s) expire every 0.05 s lifetime but none of the 100 s ones.
            Frames(world, 3);
            Assert.False(em.Exists(plain));
            // MetaCurrency2 is expected to yield no prop even though birthAtDead is set.
            Assert.False(em.Exists(unknownProp));
            Assert.Empty(Props(em));
            Assert.True(em.Exists(kept));
            // With useDifferentClean, the breakable prop is destroyed, while the entity without
            // BreakablePropComponent is instead given keepAlive and stays.
            Assert.False(em.Exists(breakProp));
            Assert.True(em.GetComponentData<LifeTimeComponent>(otherClean).keepAlive);
            Assert.True(em.Exists(forced));
            // forceClean outlives its lifetime only until level end; a plain long lifetime still
            // survives that frame.
            EndLevel();
            Frames(world, 1);
            Assert.False(em.Exists(forced));
            Assert.True(em.Exists(lasting));
            Assert.True(em.Exists(otherClean));
        }

        [Fact]
        public void ParticleEntitiesStopEmittingAndGoAfterAGraceSecond()
        {
            var (world, em) = Start();
            var e = WithLifetime(em, new LifeTimeComponent { lifetime = 0.05f, cleanType = CleanType.CleanParticleSystem });
            em.AddComponentData(e, new AttackComponent { alwayPassthrough = true });
            // Simulation speed 3 lets the test see expiry reset it to 1.
            var ps = new GameObject("ps").AddComponent<ParticleSystem>();
            var main = ps.main;
            main.simulationSpeed = 3f;
            em.AddComponentObject(e, ps);
            var child = em.CreateEntity();
            var childPs = new GameObject("child").AddComponent<ParticleSystem>();
            em.AddComponentObject(child, childPs);
            // The Child buffer links a second particle system, whose emission is also expected to
            // stop.
            em.AddBuffer<Child>(e).Add(new Child { Value = child });
            // At about 0.1 s the 0.05 s lifetime has passed but the entity stays, with its attack
            // discarded and emission off.
            Frames(world, 3);
            Assert.True(em.Exists(e));
            var attack = em.GetComponentData<AttackComponent>(e);
            Assert.True(attack.discard && attack.discardBreakable);
            Assert.Equal(1f, ps.main.simulationSpeed);
            Assert.False(ps.emission.enabled);
            Assert.False(childPs.emission.enabled);
            // Present at 28 frames (about 0.93 s) and gone by 34 (about 1.13 s): a grace period of
            // roughly one second after expiry.
            Frames(world, 25);
            Assert.True(em.Exists(e));
            Frames(world, 6);
            Assert.False(em.Exists(e));
        }

        [Fact]
        public void BombsPulseNearTheEndThenExplodeIntoTheirPropOrJustGoAtLevelEnd()
        {
            var (world, em) = Start();
            // A 0.3 s bomb that is also to pulse near its end and explode into a MetaCurrency1
            // prop.
            var bomb = new LifeTimeComponent { lifetime = 0.3f, totalLifetime = 0.3f, startTime = 0.1f, birthAtDead = true,
                birthPropID = EntityPropID.MetaCurrency1, commandType = AfterLifetimeCommandType.ItemBombExplo,
                commandNearLifeTimeExpire = AfterLifetimeCommandType.ItemBombPulsating };
            var e = WithLifetime(em, bomb, new float3(5, 0, 6));
            var props = Service<BreakablePropManager>();
            // The pulse count stays 0 after 2 frames (about 0.067 s) and becomes 1 by 4 frames
            // (about 0.133 s).
            Frames(world, 2);
            Assert.Equal(0, props.BombPulsatingCount);
            Frames(world, 2);
            Assert.Equal(1, props.BombPulsatingCount);
            Assert.True(em.Exists(e));
            // Ten frames (about 0.333 s) pass the 0.3 s lifetime; the pulse, explosion and
            // explosion-VFX counters each end at 1.
            Frames(world, 6);
            Assert.False(em.Exists(e));
            var prop = Assert.Single(Props(em));
            Assert.Equal(new float3(5, 0, 6), em.GetComponentData<Translation>(prop).Value);
            Assert.Equal((1, 1, 1), (props.BombPulsatingCount, props.BombExplosionCount, props.BombExplosionVfxCount));

            // Removing the first prop lets the later emptiness check speak only for the second
            // bomb.
            em.DestroyEntity(prop);
            var late = WithLifetime(em, bomb with { commandNearLifeTimeExpire = AfterLifetimeCommandType.None });
            // At level end the bomb is expected to vanish with no prop and no further explosion
            // counted.
            EndLevel();
            Frames(world, 10);
            Assert.False(em.Exists(late));
            Assert.Empty(Props(em));
            Assert.Equal(1, props.BombExplosionCount);
        }

        /// <summary>
        /// Velocity and a unit inverse mass give the tween's push somewhere visible; Pushed reads
        /// it as linear y velocity.
        /// </summary>
        static Entity Scaled(EntityManager em, ScaleUpDownComponent s)
        {
            var e = Placed(em, default);
            em.AddComponentData(e, new NonUniformScale { Value = s.startScaleValue });
            em.AddComponentData(e, s);
            em.AddComponentData(e, new PhysicsVelocity());
            em.AddComponentData(e, new PhysicsMass { InverseMass = 1f });
            return e;
        }

        /// <summary>
        /// Shared tween: scale 1 to 2 over 0.1 s; each test copies it with a scale pattern via a
        /// with expression.
        /// </summary>
        static readonly ScaleUpDownComponent Tween = new ScaleUpDownComponent { canScale = true, scaleUp = true, duration = 0.1f,
            startScaleValue = 1f, targetScaleValue = 2f, additionParameter = 0.5f, scaleValueTemp = 1f };

        static float Pushed(EntityManager em, Entity e) => em.GetComponentData<PhysicsVelocity>(e).Linear.y;

        /// <summary>
        /// Steps 0.04 s frames and records the x scale after each, so every value is sampled after
        /// that frame's update.
        /// </summary>
        static List<float> Run(World world, Entity e, int n)
        {
            var xs = new List<float>();
            for (int i = 0; i < n; i++)
            {
                Game.Frame(world, 0.04f);
                xs.Add(world.EntityManager.GetComponentData<NonUniformScale>(e).Value.x);
            }
            return xs;
        }

        [Fact]
        public void ScaleTweenGrowsShrinksSettlesAndHandsTheEntityToAddForceWhenGrown()
        {
            var (world, em) = Start();
            var e = Scaled(em, Tween with { scalePattern = ScalePattern.Distortion });
            var xs = Run(world, e, 2);
            // No push while growing: the two frames give 1.4 and 1.8, each step 0.04/0.1 of the
            // 1-to-2 span.
            Assert.Equal(0f, Pushed(em, e));
            xs.AddRange(Run(world, e, 1));
            Assert.Equal(new[] { 1.4f, 1.8f, 1.8f }, xs, new Near());
            // The push of 5 appears on the third frame, when 1.8 is held.
            Assert.Equal(5f, Pushed(em, e));
            xs = Run(world, e, 9);
            // Shrinking follows: down by 0.52 per frame to 0.76, a hold, up by 0.096 to 0.952,
            // then rest with canScale cleared and the push left at 5.
            Assert.Equal(new[] { 1.28f, 0.76f, 0.76f, 0.856f, 0.952f, 0.952f, 0.952f, 0.952f, 0.952f }, xs, new Near());
            Assert.False(em.GetComponentData<ScaleUpDownComponent>(e).canScale);
            Assert.Equal(5f, Pushed(em, e));
        }

        [Fact]
        public void LoopingTweenStartsOverAndPulseAlternatesWithShorterCycles()
        {
            var (world, em) = Start();
            var looped = Scaled(em, Tween with { scalePattern = ScalePattern.Distortion, loop = true });
            var pulse = Scaled(em, Tween with { scalePattern = ScalePattern.Pulse });
            // Pulse repeats the Distortion values for six frames, then climbs from 0.76 by about
            // 0.5511 per frame and ends with duration shortened from 0.1 to 0.09.
            var xs = Run(world, pulse, 10);
            Assert.Equal(new[] { 1.4f, 1.8f, 1.8f, 1.28f, 0.76f, 0.76f, 1.3111f, 1.8622f }, xs.Take(8), new Near());
            Assert.Equal(0.09f, em.GetComponentData<ScaleUpDownComponent>(pulse).duration, 4);
            // After ten frames the looped entity is still scaling up with target and addition
            // parameter intact, so the loop restarted rather than settled.
            var s = em.GetComponentData<ScaleUpDownComponent>(looped);
            Assert.True(s.canScale && s.scaleUp);
            Assert.Equal(new float3(2f), s.targetScaleValue);
            Assert.Equal(new float3(0.5f), s.additionParameter);
            Run(world, pulse, 2);
            // Two more frames bring the looped push to 10, twice the single grow's 5; pulse never
            // pushes.
            Assert.Equal(10f, Pushed(em, looped));
            Assert.Equal(0f, Pushed(em, pulse));
        }

        /// <summary>
        /// Tolerance 1e-4 for sequence asserts; the constant hash makes every pair fall through to
        /// Equals.
        /// </summary>
        class Near : IEqualityComparer<float>
        {
            public bool Equals(float a, float b) => math.abs(a - b) < 1e-4f;
            public int GetHashCode(float f) => 0;
        }

        /// <summary>
        /// World number with a test-driven EntityAge: start (1,0,1), 0.2 s appear, 0.3 s disappear,
        /// scale 2, all four streams set unless appear is overridden.
        /// </summary>
        static Entity Number(EntityManager em, WorldNumberID type, StreamAnimationType appear = StreamAnimationType.ApperStream_Num)
        {
            var e = em.CreateEntity();
            em.AddComponentData(e, new EntityAge());
            em.AddComponentData(e, new Translation());
            em.AddComponentData(e, new NonUniformScale());
            em.AddComponentData(e, new ColorValueComponent { Value = 1f });
            em.AddComponentData(e, new WorldNumberComponent { type = type, startPoint = new float3(1, 0, 1), movementDuration = 0.5f, scale = 2f,
                direction = new float2(1, 0), movementY = 1f, movementXZ = 0.5f, appearDuration = 0.2f, disappearDuration = 0.3f,
                appearStream = appear, disappearStream = StreamAnimationType.DisapperStream_Num,
                movementStreamY = StreamAnimationType.MovementStreamY, movementStreamXZ = StreamAnimationType.MovementStreamXZ });
            return e;
        }

        /// <summary>
        /// Age is written directly before a single 1/30 s frame, so each check samples the streams
        /// at a chosen time.
        /// </summary>
        static void Age(World world, float age, params Entity[] es)
        {
            foreach (var e in es) world.EntityManager.SetComponentData(e, new EntityAge { Value = age });
            Game.Frame(world);
        }

        [Fact]
        public void WorldNumberRisesAndFadesAlongItsStreams()
        {
            var (world, em) = Start();
            var e = Number(em, WorldNumberID.Damage);
            Age(world, 0.1f, e);
            // At age 0.1, alpha 0.5 matches 0.1 of the 0.2 s appear time, and x scale 1 is half of
            // scale 2.
            Assert.Equal(0.5f, em.GetComponentData<ColorValueComponent>(e).Value.w, 4);
            Assert.Equal(1f, em.GetComponentData<NonUniformScale>(e).Value.x, 4);
            var p = em.GetComponentData<Translation>(e).Value;
            Assert.Equal(new[] { 1.1f, 0.3f, 1f }, new[] { p.x, p.y, p.z }, new Near());
            // At 0.85 alpha is back at 0.5 and the position equals the age 0.1 sample.
            Age(world, 0.85f, e);
            Assert.Equal(0.5f, em.GetComponentData<ColorValueComponent>(e).Value.w, 4);
            Assert.Equal(p, em.GetComponentData<Translation>(e).Value);
            Age(world, 1f, e);
            Assert.Equal(0f, em.GetComponentData<ColorValueComponent>(e).Value.w);
            Assert.Equal(0f, em.GetComponentData<NonUniformScale>(e).Value.x);
        }

        [Fact]
        public void HealNumberFollowsTheHeroAndAnAbsentStreamSamplesZero()
        {
            var (world, em) = Start();
            var heal = Number(em, WorldNumberID.Health);
            var blank = Number(em, WorldNumberID.Damage, StreamAnimationType.None);
            // Health numbers are placed from the hero position rather than startPoint: x is 10.1
            // (the Damage case gave 1.1 from start x 1) and z is the hero's 20.
            Service<HeroPositionProvider>().TargetPosition3 = new float3(10, 2, 20);
            Age(world, 0.1f, heal, blank);
            var p = em.GetComponentData<Translation>(heal).Value;
            Assert.Equal(new[] { 10.1f, 0.6f, 20f }, new[] { p.x, p.y, p.z }, new Near());
            // With the appear stream set to None, alpha samples 0 instead of rising.
            Assert.Equal(0f, em.GetComponentData<ColorValueComponent>(blank).Value.w);
        }

        static Entity Corpse(EntityManager em, EnemyDeathComponent ed)
        {
            var e = Placed(em, default);
            em.AddComponentData(e, new DisplayFrame());
            em.AddComponentData(e, ed);
            return e;
        }

        [Fact]
        public void CorpsePlaysItsFramesSinksAlongItsStreamAndGoes()
        {
            var (world, em) = Start();
            // Three frames at playback speed 30 under 1/30 s steps advance one frame per step, so
            // 2 after two steps and capped at 3 after four.
            var e = Corpse(em, new EnemyDeathComponent { enemyID = EnemyID.Boss_10001, frameCount = 3f, playbackSpeed = 30f,
                isDeadPrefab = true, keepAlive = true, sinkTimer = 0.1f });
            Frames(world, 2);
            Assert.Equal(2f, em.GetComponentData<DisplayFrame>(e).Value, 3);
            Frames(world, 2);
            Assert.Equal(3f, em.GetComponentData<DisplayFrame>(e).Value);
            // Sinking has not begun when the frames finish; after ten steps y lies between -0.9
            // and -0.2, and by eighteen the corpse is gone.
            Assert.Equal(0f, em.GetComponentData<Translation>(e).Value.y);
            Frames(world, 6);
            var y = em.GetComponentData<Translation>(e).Value.y;
            Assert.InRange(y, -0.9f, -0.2f);
            Frames(world, 8);
            Assert.False(em.Exists(e));
        }

        [Fact]
        public void CorpseWithoutKeepAliveOrStreamGoesAfterItsFramesAndAllGoAtLevelEnd()
        {
            var (world, em) = Start();
            // Without keepAlive the corpse is still there at 3 steps and gone by 5.
            var quick = Corpse(em, new EnemyDeathComponent { enemyID = EnemyID.Boss_10001, frameCount = 3f, playbackSpeed = 30f, isDeadPrefab = true });
            // keepAlive with the default enemyID is expected to be gone by 6 steps as well.
            var noStream = Corpse(em, new EnemyDeathComponent { frameCount = 3f, playbackSpeed = 30f, isDeadPrefab = true, keepAlive = true });
            // 100 frames at speed 1 outlast the test, so only level end removes it.
            var slow = Corpse(em, new EnemyDeathComponent { enemyID = EnemyID.Boss_10001, frameCount = 100f, playbackSpeed = 1f });
            Frames(world, 3);
            Assert.True(em.Exists(quick));
            Frames(world, 2);
            Assert.False(em.Exists(quick));
            Frames(world, 1);
            Assert.False(em.Exists(noStream));
            Assert.True(em.Exists(slow));
            EndLevel();
            Frames(world, 1);
            Assert.False(em.Exists(slow));
        }

        [Fact]
        public void StageCleanVariantRisesAndTurnsAlongItsStreamsThenGoes()
        {
            var (world, em) = Start();
            var e = Placed(em, new float3(2, 0, 3));
            em.AddComponentData(e, new NonUniformScale { Value = 1f });
            em.AddComponentData(e, new EnemyCleanControlComponent { delayedActive = true });
            Frames(world, 1);
            var ecc = em.GetComponentData<EnemyCleanControlComponent>(e);
            // delayedActive is consumed on the first frame, leaving initialized set, a delay timer
            // in [0, 0.2] and the position untouched.
            Assert.True(ecc.initialized && !ecc.delayedActive);
            Assert.InRange(ecc.delayTimer, 0f, 0.2f);
            Assert.Equal(new float3(2, 0, 3), em.GetComponentData<Translation>(e).Value);
            float top = 0f, turned = 0f;
            // Runs up to 30 more frames, keeping the highest y and largest rotation y component,
            // and stops on destruction so no component is read from a gone entity.
            for (int i = 0; i < 30 && em.Exists(e); i++)
            {
                Frames(world, 1);
                if (!em.Exists(e)) break;
                top = math.max(top, em.GetComponentData<Translation>(e).Value.y);
                turned = math.max(turned, math.abs(em.GetComponentData<Rotation>(e).Value.value.y));
            }
            Assert.False(em.Exists(e));
            // Peak height 0.8 to 2.4 and a rotation y component above 0.5 show the rise and the
            // turn.
            Assert.InRange(top, 0.8f, 2.4f);
            Assert.True(turned > 0.5f);
        }

        static Entity Body(EntityManager em, BlobAssetReference<Unity.Physics.Collider> collider)
        {
            var e = em.CreateEntity();
            em.AddComponentData(e, new PhysicsCollider { Value = collider });
            return e;
        }

        static BlobAssetReference<Unity.Physics.Collider> Box(float3 size, float3 center = default) =>
            BoxCollider.Create(new BoxGeometry { Size = size, Center = center, Orientation = quaternion.identity }, CollisionFilter.Default, default);

        [Fact]
        public unsafe void CachetorRescalesBoxSphereAndCylinderAndReusesTheCachedCollider()
        {
            var (_, em) = Start();
            var cachetor = new ColliderCachetor();
            var box = Box(new float3(1, 2, 3));
            var a = Body(em, box);
            var b = Body(em, box);
            var small = Body(em, Box(1f));
            cachetor.UpdateBoxCollider(em, a, 2f);
            cachetor.UpdateBoxCollider(em, b, 2f);
            cachetor.UpdateBoxCollider(em, small, 2f);
            // a and b share one blob; after both are scaled by 2 a's box is 2,4,6 and b holds the
            // same reference, so the cached result is reused, while the unit box becomes 2.
            Assert.Equal(new float3(2, 4, 6), ((BoxCollider*)em.GetComponentData<PhysicsCollider>(a).ColliderPtr)->Size);
            Assert.True(em.GetComponentData<PhysicsCollider>(a).Value == em.GetComponentData<PhysicsCollider>(b).Value);
            Assert.Equal(new float3(2), ((BoxCollider*)em.GetComponentData<PhysicsCollider>(small).ColliderPtr)->Size);

            var s = Body(em, SphereCollider.Create(new SphereGeometry { Radius = 1f }, CollisionFilter.Default, default));
            cachetor.UpdateSphereCollider(em, s, 3f, new float3(0, 1, 0));
            var sphere = ((SphereCollider*)em.GetComponentData<PhysicsCollider>(s).ColliderPtr)->Geometry;
            Assert.Equal((3f, new float3(0, 1, 0)), (sphere.Radius, sphere.Center));

            var c = Body(em, CylinderCollider.Create(new CylinderGeometry { Radius = 1f, Height = 2f, Orientation = quaternion.identity }, CollisionFilter.Default, default));
            var tall = Body(em, CylinderCollider.Create(new CylinderGeometry { Radius = 1f, Height = 4f, Orientation = quaternion.identity }, CollisionFilter.Default, default));
            var boxAfter = Body(em, Box(1f));
            // Radius follows the scale while height stays as built: radius 1, height 2 at 0.5
            // gives 0.5 and 2, and the taller one rescaled to 2 ends as radius 2, height 4.
            cachetor.UpdateCylinderCollider(em, c, 0.5f);
            cachetor.UpdateCylinderCollider(em, tall, 0.5f);
            cachetor.UpdateBoxCollider(em, boxAfter, 0.5f);
            cachetor.UpdateCylinderCollider(em, tall, 2f); // 2: the scale the boxes were cached at
            (ColliderType, float, float) Cylinder(Entity e)
            {
                var pc = em.GetComponentData<PhysicsCollider>(e);
                return (pc.Value.Value.Type, ((CylinderCollider*)pc.ColliderPtr)->Geometry.Radius, ((CylinderCollider*)pc.ColliderPtr)->Geometry.Height);
            }
            Assert.Equal((ColliderType.Cylinder, 0.5f, 2f), Cylinder(c));
            Assert.Equal((ColliderType.Cylinder, 2f, 4f), Cylinder(tall));
            // A box rescaled between cylinder calls stays a box, sized 0.5.
            Assert.Equal(ColliderType.Box, em.GetComponentData<PhysicsCollider>(boxAfter).Value.Value.Type);
            Assert.Equal(new float3(0.5f), ((BoxCollider*)em.GetComponentData<PhysicsCollider>(boxAfter).ColliderPtr)->Size);

            var other = Body(em, Box(1f));
            var before = em.GetComponentData<PhysicsCollider>(other).Value;
            // Asking for a cylinder rescale on a box leaves the collider reference unchanged.
            cachetor.UpdateCylinderCollider(em, other, 4f);
            Assert.True(before == em.GetComponentData<PhysicsCollider>(other).Value);
            cachetor.Dispose();
        }

        /// <summary>
        /// Two boxes under identity transforms: a unit cube centred at (0,0.5,0) and a 2×1×1 box
        /// centred at (1,0,0).
        /// </summary>
        static BlobAssetReference<Unity.Physics.Collider> Compound()
        {
            var children = new NativeArray<CompoundCollider.ColliderBlobInstance>(2, Allocator.Temp);
            children[0] = new CompoundCollider.ColliderBlobInstance { CompoundFromChild = new RigidTransform(quaternion.identity, 0f), Collider = Box(1f, new float3(0, 0.5f, 0)) };
            children[1] = new CompoundCollider.ColliderBlobInstance { CompoundFromChild = new RigidTransform(quaternion.identity, 0f), Collider = Box(new float3(2, 1, 1), new float3(1, 0, 0)) };
            return CompoundCollider.Create(children);
        }

        /// <summary>
        /// Reads child i of the compound as a box; valid only for colliders built by Compound.
        /// </summary>
        static unsafe BoxGeometry Child(EntityManager em, Entity e, int i) =>
            ((BoxCollider*)((CompoundCollider*)em.GetComponentData<PhysicsCollider>(e).ColliderPtr)->Children[i].Collider)->Geometry;

        [Fact]
        public unsafe void BoxColliderDynamicRescalesCompoundAndBoxCollidersFromTheirDefaultsAndReusesTheCache()
        {
            var (_, em) = Start();
            var dynamic = new BoxColliderDynamic();
            var a = Body(em, Compound());
            var b = Body(em, Compound());
            // UpdateColliderEntities throws until GetDefaultBoxGeometry has recorded the defaults,
            // one geometry per child.
            Assert.Throws<Exception>(() => dynamic.UpdateColliderEntities(em, a, 2f, 0, 1));
            Assert.Equal(2, dynamic.GetDefaultBoxGeometry(em, a).Length);
            dynamic.UpdateColliderEntities(em, a, 2f, 0, 1);
            dynamic.UpdateColliderEntities(em, b, 2f, 0, 1);
            // Scale 2 doubles each child's size and centre: 1 to 2 with centre y 0.5 to 1, and
            // 2,1,1 to 4,2,2 with centre x 1 to 2; a and b share the result.
            Assert.Equal((new float3(2), new float3(0, 1, 0)), (Child(em, a, 0).Size, Child(em, a, 0).Center));
            Assert.Equal((new float3(4, 2, 2), new float3(2, 0, 0)), (Child(em, a, 1).Size, Child(em, a, 1).Center));
            Assert.True(em.GetComponentData<PhysicsCollider>(a).Value == em.GetComponentData<PhysicsCollider>(b).Value);

            dynamic.ChangeOneDimensionEntityCollider(em, b, BoxColliderDynamic.Dimension.X, 3f, 2);
            // Stretching X by 3 turns child 1's size x 4 into 12 and centre x 2 into 6.
            Assert.Equal((new float3(12, 2, 2), new float3(6, 0, 0)), (Child(em, b, 1).Size, Child(em, b, 1).Center));

            var box = new BoxColliderDynamic();
            var c = Body(em, Box(new float3(1, 2, 3)));
            box.GetDefaultBoxGeometry(em, c, 2f);
            // Defaults read at scale 2 then an update to 4 yield 1,2,3 times 2, consistent with
            // scaling by 4 over 2.
            box.UpdateColliderEntity(em, c, 4f);
            Assert.Equal(new float3(2, 4, 6), (float3)box.TestBoxScale(em, c));
            box.ChangeOneDimensionEntityCollider(em, c, BoxColliderDynamic.Dimension.Z, 0.5f, null);
            // Z by 0.5 halves only the z size, 6 to 3.
            Assert.Equal(new float3(2, 4, 3), (float3)box.TestBoxScale(em, c));
            var sphere = Body(em, SphereCollider.Create(new SphereGeometry { Radius = 1f }, CollisionFilter.Default, default));
            // Reading box defaults from a sphere collider throws.
            Assert.Throws<Exception>(() => box.GetDefaultBoxGeometry(em, sphere));
            dynamic.Dispose();
            box.Dispose();
        }
    }
}
