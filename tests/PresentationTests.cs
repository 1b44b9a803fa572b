/*
 * Tests for the presentation systems. Each test builds entities in a world from Game.Start,
 * advances it with Game.Frame or Frames, and reads components back through Get. Make attaches
 * arbitrary component structs to a bare entity. Enemy converts an authored GameObject into a
 * prefab and instantiates it, so the animator starts from its authored data. Trigger writes a
 * pending animation state that the animator consumes on the next frame. The expected values assume
 * one display frame per update at 30 fps with speed 1.
 */
using NORDEVEX.Rendering;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using Xunit;
using static NORDEVEX.Tests.Game;

namespace NORDEVEX.Tests
{
    // Frame playback, enemy animation states and the small presentation systems.
    public class PresentationTests
    {
        static EntityManager Em(World w) => w.EntityManager;

        /// <summary>
        /// Creates a bare entity and adds each struct with its own runtime type, so one call can
        /// attach any mix of components.
        /// </summary>
        static Entity Make(World w, params IComponentData[] data)
        {
            var em = Em(w);
            var e = em.CreateEntity();
            // AddComponentData is generic and the array is typed as IComponentData, so the generic
            // method is closed over d.GetType() by reflection; calling it through the interface
            // type would not compile.
            foreach (var d in data)
                typeof(EntityManager).GetMethod("AddComponentData").MakeGenericMethod(d.GetType()).Invoke(em, new object[] { e, d });
            return e;
        }

        // The Boss_10001 enemy as its prefab is authored: animator, empty animation data, frame control at 30 fps.
        static Entity Enemy(World w, EnemyID id = EnemyID.Boss_10001)
        {
            var go = new GameObject("Enemy");
            go.AddComponent<UnitMoveComponentAuthoring>().enemyID = id;
            go.AddComponent<AnimatorComponentAuthoring>();
            go.AddComponent<AnimationDataComponentAuthoring>();
            var fc = go.AddComponent<FrameControlComponentAuthoring>();
            fc.fps = 30f;
            fc.speed = 1f;
            go.AddComponent<DisplayFrameAuthoring>();
            // Convert yields the prefab entity; Instantiate returns a live copy that the systems
            // update.
            return Em(w).Instantiate(Game.Convert(w, go));
        }

        static SoundPlayer Sounds => Service<SoundPlayer>();

        /// <summary>
        /// PlayCounts holds entries only for sounds already played, so an id that never played
        /// reads as 0.
        /// </summary>
        static int Played(GameSoundID id) => Sounds.PlayCounts.TryGetValue(id, out var n) ? n : 0;

        /// <summary>
        /// The component is a struct copy, so the changed flags take effect only through
        /// SetComponentData.
        /// </summary>
        static void Trigger(World w, Entity e, AnimStateID state)
        {
            var ac = Get<AnimatorComponent>(w, e);
            ac.isTriggering = true;
            ac.triggerState = state;
            Em(w).SetComponentData(e, ac);
        }

        [Fact]
        public void EnemyEntersItsInitialStateLoopsAndPlaysATriggeredStateThenItsNext()
        {
            var w = Game.Start();
            var e = Enemy(w);
            // The first frame initialises the animator into its starting state and advances one
            // display frame.
            Game.Frame(w);
            Assert.Equal(AnimStateID.Running, Get<AnimatorComponent>(w, e).currentState);
            Assert.Equal(2f, Get<DisplayFrame>(w, e).Value, 3);
            // 2 + 24 = 26 frames of progress. Wrapping from 20 back to 1 gives a period of 19,
            // which lands on the expected 7.
            Frames(w, 24);
            Assert.Equal(7f, Get<DisplayFrame>(w, e).Value, 2); // loops in [1, 20]
            Assert.Empty(Sounds.PlayCounts);

            // The trigger is picked up on the next frame, which enters Hit at frame 22 and plays
            // its sound once.
            Trigger(w, e, AnimStateID.Hit);
            Game.Frame(w);
            Assert.Equal(AnimStateID.Hit, Get<AnimatorComponent>(w, e).currentState);
            Assert.Equal(22f, Get<DisplayFrame>(w, e).Value, 3);
            Assert.Equal(1, Played(GameSoundID.ATTRACT_EXP));
            var uc = Get<UnitMoveComponent>(w, e);
            // While Hit plays, the unit is held still and cannot turn. Both flags are expected to
            // be cleared once it returns to Running.
            Assert.True(uc.isStationary && uc.lockRotation);
            Frames(w, 8);
            Assert.Equal(AnimStateID.Hit, Get<AnimatorComponent>(w, e).currentState);
            Assert.Equal(30f, Get<DisplayFrame>(w, e).Value, 2);
            // Two frames past frame 30, Hit has ended and the animator has gone on to its next
            // state, Running, near the track's start.
            Frames(w, 2);
            Assert.Equal(AnimStateID.Running, Get<AnimatorComponent>(w, e).currentState);
            Assert.InRange(Get<DisplayFrame>(w, e).Value, 1f, 3f);
            uc = Get<UnitMoveComponent>(w, e);
            Assert.False(uc.isStationary || uc.lockRotation);
        }

        [Fact]
        public void AnimatorHonoursOverrideDiscardAndEnemiesWithoutData()
        {
            var w = Game.Start();
            var overridden = Enemy(w);
            var ac = Get<AnimatorComponent>(w, overridden);
            ac.overrideInitialState = true;
            ac.initialState = AnimStateID.Dead;
            Em(w).SetComponentData(overridden, ac);
            var discarded = Enemy(w);
            ac = Get<AnimatorComponent>(w, discarded);
            ac.discard = true;
            Em(w).SetComponentData(discarded, ac);
            // An id outside the enum's named values has no animation data, so this enemy stays
            // uninitialised in state None.
            var unknown = Enemy(w, (EnemyID)999);
            var missingState = Enemy(w);
            var dying = Enemy(w);
            // This replaces the whole component, leaving only the id and the die flag set.
            Em(w).SetComponentData(dying, new UnitMoveComponent { enemyID = EnemyID.Boss_10001, die = true });
            Game.Frame(w);
            Assert.Equal(2, Played(GameSoundID.ATTRACT_GOLD)); // the Dead state's sound: entered, and dying
            // The trigger is set after the first frame, so missingState has already entered
            // Running. Victory has no data for this enemy, so the trigger should be dropped and
            // cleared.
            Trigger(w, missingState, AnimStateID.Victory);
            Game.Frame(w);

            Assert.Equal(AnimStateID.Dead, Get<AnimatorComponent>(w, overridden).currentState);
            // The override skips Running and starts in Dead, whose frames are expected to lie
            // between 31 and 40.
            Assert.InRange(Get<DisplayFrame>(w, overridden).Value, 31f, 40f);
            Assert.False(Get<AnimatorComponent>(w, discarded).init || Get<AnimatorComponent>(w, unknown).init);
            Assert.Equal(AnimStateID.None, Get<AnimatorComponent>(w, unknown).currentState);
            var missing = Get<AnimatorComponent>(w, missingState);
            Assert.Equal(AnimStateID.Running, missing.currentState);
            Assert.False(missing.isTriggering);
            Assert.Equal(AnimStateID.None, missing.triggerState);
        }

        [Fact]
        public void FrameControlFollowsTrackPoliciesAndSeeks()
        {
            var w = Game.Start();
            // Two tracks end at frames 10 and 20 and play at speeds 1 and 2. Only track 0 carries
            // the given policy. Setting currentTrackId and targetTrack alike leaves no track
            // change pending.
            FrameControlComponent Fc(int policy, int track = 0, bool wrap = false) => new FrameControlComponent
            {
                fps = 30f, speed = 1f, trackCount = 2, currentTrackId = track, targetTrack = track, wrapToBeginning = wrap,
                tracks = new int3(10, 20, 0), trackPolicies = new int3(policy, 0, 0), trackSpeeds = new float3(1f, 2f, 0f),
            };
            var loopFrom1 = Make(w, Fc(0), new DisplayFrame { Value = 8.5f });
            var loopFrom5 = Make(w, Fc(-5), new DisplayFrame { Value = 8.5f });
            var next = Make(w, Fc(1), new DisplayFrame { Value = 8.5f });
            var second = Make(w, Fc(1, 1), new DisplayFrame { Value = 18.5f });
            var wrap = Make(w, Fc(1, 1, true), new DisplayFrame { Value = 18.5f });
            // Speed is left at 0, so this frame must not move.
            var stopped = Make(w, new FrameControlComponent { fps = 30f, trackCount = 2, tracks = new int3(10, 20, 0) }, new DisplayFrame { Value = 3f });
            // With one track, no track end applies: 50 + 2 frames × speed 2 = 54.
            var single = Make(w, new FrameControlComponent { fps = 30f, speed = 2f, trackCount = 1 }, new DisplayFrame { Value = 50f });
            var seekFc = Fc(0);
            seekFc.seekFrame = true;
            seekFc.targetFrame = 9;
            var seek = Make(w, seekFc, new DisplayFrame { Value = 7.5f });
            // Two updates advance each playing entity by two frames at speed 1, so 8.5 passes
            // track 0's end of 10.
            Frames(w, 2);

            Assert.Equal(1f, Get<DisplayFrame>(w, loopFrom1).Value, 3);
            // Policy 0 restarts the track at 1, while −5 restarts it at 5. The two cases differ
            // only in this value.
            Assert.Equal(5.5f, Get<DisplayFrame>(w, loopFrom5).Value, 3);
            Assert.Equal(1, Get<FrameControlComponent>(w, next).currentTrackId);
            Assert.Equal(10.5f, Get<DisplayFrame>(w, next).Value, 3);
            Assert.Equal(13f, Get<DisplayFrame>(w, second).Value, 3); // at speed 2, loops within [11, 20)
            // Policy 1 on track 0 moves on to track 1. From track 1, wrapToBeginning sends
            // playback back to track 0 at frame 1, and the next update makes it 2.
            Assert.Equal(2f, Get<DisplayFrame>(w, wrap).Value, 3); // back to 1, then on
            Assert.Equal(0, Get<FrameControlComponent>(w, wrap).currentTrackId);
            Assert.Equal(3f, Get<DisplayFrame>(w, stopped).Value);
            Assert.Equal(54f, Get<DisplayFrame>(w, single).Value, 3);
            // The seek jumps straight to targetFrame 9 and sets seekDone, instead of advancing
            // from 7.5.
            Assert.Equal(9f, Get<DisplayFrame>(w, seek).Value);
            Assert.True(Get<FrameControlComponent>(w, seek).seekDone);
        }

        [Fact]
        public void EnemyIsUntargetableInsideItsAnimationWindow()
        {
            var w = Game.Start();
            var e = Enemy(w);
            // Untargetable only while Hit plays and the display frame is between 24 and 26.
            Em(w).AddComponentData(e, new EnemyInvincibleFrameComponent { triggerState = AnimStateID.Hit, startFrame = 24f, endFrame = 26f });
            Game.Frame(w);
            // The Hit trigger is applied on the frame after this, entering at 22.
            Trigger(w, e, AnimStateID.Hit);
            bool Untargetable() => Get<UnitMoveComponent>(w, e).untargetable;
            Frames(w, 2); // frame 23 (the check may see the frame before)
            Assert.False(Untargetable());
            Frames(w, 2);
            Assert.True(Untargetable() && Get<EnemyInvincibleFrameComponent>(w, e).isIframe);
            // Three more frames pass frame 26, so untargetable is expected to be cleared again.
            Frames(w, 3);
            Assert.False(Untargetable());
        }

        [Fact]
        public void InvincibleFrameResetsWhenTheStateIsLeftAndIgnoresEmptyWindows()
        {
            var w = Game.Start();
            // This entity is flagged as inside its window, but it is in Running, not the trigger
            // state. One frame must clear both isIframe and untargetable.
            var left = Make(w, new EnemyInvincibleFrameComponent { triggerState = AnimStateID.Hit, startFrame = 1f, endFrame = 5f, isIframe = true },
                new DisplayFrame { Value = 3f }, new AnimatorComponent { currentState = AnimStateID.Running }, new UnitMoveComponent { untargetable = true });
            var none = Make(w, new EnemyInvincibleFrameComponent { startFrame = 1f, endFrame = 5f },
                new DisplayFrame { Value = 3f }, new AnimatorComponent(), new UnitMoveComponent());
            // Start and end are both 5 and the display frame is 5, so the window is expected to
            // hold no frame at all.
            var empty = Make(w, new EnemyInvincibleFrameComponent { triggerState = AnimStateID.Hit, startFrame = 5f, endFrame = 5f },
                new DisplayFrame { Value = 5f }, new AnimatorComponent { currentState = AnimStateID.Hit }, new UnitMoveComponent());
            Game.Frame(w);

            Assert.False(Get<UnitMoveComponent>(w, left).untargetable);
            Assert.False(Get<EnemyInvincibleFrameComponent>(w, left).isIframe);
            Assert.False(Get<UnitMoveComponent>(w, none).untargetable);
            Assert.False(Get<UnitMoveComponent>(w, empty).untargetable);
        }

        [Fact]
        public void EnemyGlowRampsAcrossItsFrameWindow()
        {
            var w = Game.Start();
            // The emission should ramp from 0.5 toward 2.5 while the display frame moves from 10
            // to 20.
            var e = Make(w, new EmissionEnemyControlComponent { defaultValue = 0.5f, targetValue = 2.5f, startFrame = 10f, endFrame = 20f },
                new EmissionIntensityComponent(), new DisplayFrame { Value = 9.9f },
                new FrameControlComponent { fps = 30f, speed = 1f, trackCount = 1 });
            float Glow() => Get<EmissionIntensityComponent>(w, e).Value;
            const float dt = 1f / 60f; // half a frame per update: the window spans 20 updates
            Game.Frame(w, dt);
            Assert.InRange(Glow(), 0.5f, 0.7f);
            // After 11 updates of half a frame each, the display frame is near 15.4, midway
            // through the window. So the glow is expected near the middle of 0.5..2.5.
            Frames(w, 10, dt);
            Assert.InRange(Glow(), 1.3f, 1.7f);
            Frames(w, 9, dt);
            Assert.InRange(Glow(), 2.3f, 2.5f);
            // Two more updates carry the display frame past 20. The glow falls back to
            // defaultValue and currentTime resets to 0.
            Frames(w, 2, dt);
            Assert.Equal(0.5f, Glow());
            Assert.Equal(0f, Get<EmissionEnemyControlComponent>(w, e).currentTime);
        }

        [Fact]
        public void PushChangesVelocityForItsDurationThenStops()
        {
            var w = Game.Start();
            // Per update, velocity gains force × inverse mass × dt = 30 × 0.5 / 30 = 0.5.
            var e = Make(w, new PhysicsVelocity(), new PhysicsMass { InverseMass = 0.5f },
                new AddForceComponent { force = 30f, forceVector = new float3(1f, 0f, 0f), duration = 0.09f });
            Game.Frame(w);
            Assert.Equal(0.5f, Get<PhysicsVelocity>(w, e).Linear.x, 3);
            // A duration of 0.09 s covers three updates of 1/30 s, so x stops at 3 × 0.5 = 1.5 and
            // duration ends at or below 0.
            Frames(w, 5);
            Assert.Equal(1.5f, Get<PhysicsVelocity>(w, e).Linear.x, 3);
            Assert.True(Get<AddForceComponent>(w, e).duration <= 0f);
        }

        [Fact]
        public void EntityAgeFollowsTheShareOfLifetimeUsed()
        {
            var w = Game.Start();
            var e = Make(w, new LifeTimeComponent { lifetime = 3f, totalLifetime = 4f, keepAlive = true }, new EntityAge());
            var noTotal = Make(w, new LifeTimeComponent { lifetime = 3f, keepAlive = true }, new EntityAge { Value = 0.3f });
            Game.Frame(w);
            var lt = Get<LifeTimeComponent>(w, e);
            // After one update, lifetime is about 3 − 1/30 = 2.967, so the age is about 1 − 2.967
            // / 4 = 0.258.
            Assert.Equal(1f - lt.lifetime / lt.totalLifetime, Get<EntityAge>(w, e).Value, 4);
            Assert.InRange(Get<EntityAge>(w, e).Value, 0.24f, 0.27f);
            // With totalLifetime 0 there is no share to compute, so the existing age is expected
            // to stay untouched.
            Assert.Equal(0.3f, Get<EntityAge>(w, noTotal).Value);
        }

        /// <summary>
        /// Turns the forward vector by q and measures its heading in degrees. A heading of 0 points
        /// along +z and positive values turn toward +x.
        /// </summary>
        static float YawDegrees(quaternion q)
        {
            var forward = math.rotate(q, math.forward());
            return math.degrees(System.MathF.Atan2(forward.x, forward.z));
        }

        [Fact]
        public void SpinnersTurnAsTheirPatternSays()
        {
            var w = Game.Start();
            Spinning(w, new SpinningComponent { spinPattern = SpinPattern.None, axis = new float3(0f, 1f, 0f), angle = math.PI / 2f, speed = 3f }, out var normal);
            Spinning(w, new SpinningComponent { spinPattern = SpinPattern.SpinFollowHero }, out var still);
            Spinning(w, new SpinningComponent { spinPattern = SpinPattern.SpinFollowHero, speed = 3f }, out var follow);
            // Set after follow is created but before any update, so follow aims at this hero
            // position.
            Service<HeroPositionProvider>().TargetPosition3 = new float3(0f, 0f, 10f);
            Spinning(w, new SpinningComponent { spinPattern = SpinPattern.SpinAroundAngle, angle = 45f, speed = 3f, spinLeft = true, startRots = quaternion.identity }, out var swing);
            var y = Make(w, new SpinningYComponent { speed = 2f }, new Rotation { Value = quaternion.identity });
            Frames(w, 3);

            var n = Get<Rotation>(w, normal).Value;
            // Spinning about the y axis alone must leave the quaternion's x and z parts at zero.
            Assert.True(YawDegrees(n) > 10f && math.abs(n.value.x) < 1e-4f && math.abs(n.value.z) < 1e-4f);
            // SpinFollowHero with speed 0 does not turn at all.
            Assert.Equal(quaternion.identity, Get<Rotation>(w, still).Value);
            // Speed 2 for three updates of 1/30 s gives y = 0.2 radians.
            Assert.Equal(0.2f, Get<SpinningYComponent>(w, y).y, 4);
            Assert.True(YawDegrees(Get<Rotation>(w, swing).Value) > 5f && Get<SpinningComponent>(w, swing).spinLeft);
            var r = Get<Rotation>(w, y).Value.value;
            var expected = quaternion.RotateY(0.2f).value;
            // The absolute dot product accepts q and −q, which describe the same rotation.
            Assert.True(math.abs(math.dot(r, expected)) > 0.99999f);
            Frames(w, 90); // past 3 s, it swings to the other side
            var sw = Get<SpinningComponent>(w, swing);
            Assert.True(sw.spinRight && !sw.spinLeft);
            // From (5, 0, 0), the hero at (0, 0, 10) lies along (−5, 0, 10), and atan2(−5, 10) =
            // −26.57°.
            Assert.Equal(-26.57f, YawDegrees(Get<Rotation>(w, follow).Value), 1); // faces the hero at (0, 0, 10)
        }

        /// <summary>
        /// Every spinner starts unrotated at (5, 0, 0), which fixes the heading toward the hero in
        /// the follow case.
        /// </summary>
        static void Spinning(World w, SpinningComponent spin, out Entity e) =>
            e = Make(w, spin, new Rotation { Value = quaternion.identity }, new Translation { Value = new float3(5f, 0f, 0f) });

        [Fact]
        public void IndicatorScalesUpWaitsScalesDownThenLetsItsLifetimeEnd()
        {
            var w = Game.Start();
            // A linear ease with transitionTime 0.1 s spans three updates, so each update adds a
            // third of the size and of the 90° turn.
            var e = Make(w, new IndicatorComponent
            {
                size = 2f, rotation = 90f, offsetRotation = Quaternion.identity, state = IndicatorStates.Appear,
                time = 0.1f, transitionTime = 0.1f, delayTime = 0.1f,
                appearEase = InterporlationEases.Linear, disappearEase = InterporlationEases.Linear,
            }, new Rotation(), new NonUniformScale(), new LifeTimeComponent { lifetime = 100f, totalLifetime = 100f, keepAlive = true });
            IndicatorComponent Ind() => Get<IndicatorComponent>(w, e);
            float Size() => Get<NonUniformScale>(w, e).Value.x;
            Game.Frame(w);
            // One update: 2 × 1/3 for the scale and 90 × 1/3 = 30° for the yaw.
            Assert.Equal(2f / 3f, Size(), 3);
            Assert.Equal(30f, YawDegrees(Get<Rotation>(w, e).Value), 1);
            Frames(w, 2);
            Assert.Equal(IndicatorStates.Waiting, Ind().state);
            Assert.Equal(2f, Size(), 3);
            Frames(w, 2);
            Assert.Equal(IndicatorStates.Waiting, Ind().state);
            // The 0.1 s delay ends here, so the indicator moves to Disappear.
            Game.Frame(w);
            Assert.Equal(IndicatorStates.Disappear, Ind().state);
            Game.Frame(w);
            Assert.Equal(4f / 3f, Size(), 3);
            Assert.True(Get<LifeTimeComponent>(w, e).keepAlive);
            Frames(w, 2);
            Assert.Equal(0f, Size(), 3);
            // Once the scale reaches 0, keepAlive is released so the ordinary lifetime can remove
            // the entity.
            Assert.False(Get<LifeTimeComponent>(w, e).keepAlive);
        }

        [Fact]
        public void TrailProgressGrowsWithDistanceUpToItsMaximum()
        {
            var w = Game.Start();
            var e = Make(w, new TrailComponent { progressOverDistance = 0.5f, progressMaximum = 2f }, new Progress { Value = 9f },
                new Translation { Value = new float3(1f, 0f, 0f) }, new LocalToWorld { Value = float4x4.identity });
            void MoveTo(float x)
            {
                Em(w).SetComponentData(e, new Translation { Value = new float3(x, 0f, 0f) });
                Game.Frame(w);
            }
            // The first update is expected to reset Progress to 0 rather than measure from the
            // starting 9.
            Game.Frame(w);
            Assert.Equal(0f, Get<Progress>(w, e).Value);
            MoveTo(3f);
            // Moving from 1 to 3 covers 2 units, and 2 × 0.5 = 1.
            Assert.Equal(1f, Get<Progress>(w, e).Value, 4);
            MoveTo(0f);
            // Moving from 3 to 0 covers 3 units, which would add 1.5 and give 2.5, but
            // progressMaximum caps it at 2.
            Assert.Equal(2f, Get<Progress>(w, e).Value, 4);
        }

        [Fact]
        public void DisplayValueTweensFromToOverItsDuration()
        {
            var w = Game.Start();
            // Without isDisplayFrame, the tween writes DisplayValue and leaves DisplayFrame alone.
            var value = Make(w, new DisplayFrameTweenComponent { from = 2f, to = 4f, duration = 0.2f }, new DisplayValue(), new DisplayFrame());
            var frame = Make(w, new DisplayFrameTweenComponent { from = 10f, to = 0f, duration = 0.1f, isDisplayFrame = true }, new DisplayValue(), new DisplayFrame());
            Frames(w, 3);
            // Three updates are 0.1 s, half of 0.2 s, so the value is midway from 2 to 4.
            Assert.Equal(3f, Get<DisplayValue>(w, value).Value, 3);
            Assert.Equal(0f, Get<DisplayFrame>(w, value).Value);
            Assert.Equal(0f, Get<DisplayFrame>(w, frame).Value, 3);
            Frames(w, 5);
            // Later updates hold the end value rather than overshooting.
            Assert.Equal(4f, Get<DisplayValue>(w, value).Value);
            Assert.Equal(0f, Get<DisplayValue>(w, frame).Value);
        }

        [Fact]
        public void EntityFollowsItsGameObjectsTransform()
        {
            var w = Game.Start();
            var go = new GameObject("Prop");
            var conv = go.AddComponent<CopyTransformFromGameObjectConverter>();
            // The chained assignment sets both flags to true.
            conv.copyTransform = conv.copyRotation = true;
            var prefab = Game.Convert(w, go);
            Assert.True(Get<CopyTRSFromGOComponent>(w, prefab).copyRotation);
            // Conversion keeps the GameObject's Transform on the prefab as a managed component, so
            // the entity can copy its pose later.
            Assert.Same(go.transform, Em(w).GetComponentObject<Transform>(prefab));
            var e = Em(w).Instantiate(prefab);
            // The transform moves after instantiation, so the values checked below must come from
            // the update, not from conversion.
            go.transform.position = new Vector3(1f, 2f, 3f);
            go.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            Game.Frame(w);
            Assert.Equal(new float3(1f, 2f, 3f), Get<Translation>(w, e).Value);
            Assert.Equal(90f, YawDegrees(Get<Rotation>(w, e).Value), 2);
            Assert.Equal(new float3(1f, 2f, 3f), Get<LocalToWorld>(w, e).Position);
        }
    }
}
