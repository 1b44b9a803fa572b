/*
 * Animates each enemy's height and yaw from two curves, then queues the enemy for destruction once
 * the height curve ends. On an enemy's first update, a random generator seeded from the entity and
 * its position picks an optional short start delay and per-entity speed and amplitude multipliers.
 * After that, once any delay has run out, each update advances two separate frame clocks, samples
 * the curves, and writes the translation's y and a rotation relative to the captured start
 * rotation. The curves are built once in OnCreate from a resource manifest, read by the parallel
 * job, and freed in OnDestroy.
 */
using NORDEVEX.Common;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace NORDEVEX {
public class EnemyCleanControlSystem : SystemBase {
    /// <summary>
    /// Keyed by the animation type cast to int; the map owns each blob, so OnDestroy disposes every
    /// value before disposing the map itself.
    /// </summary>
    NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> _streamHashMap;
    EndSimulationEntityCommandBufferSystem _endSimCmdBufferSystem;

    protected override void OnCreate() {
        _endSimCmdBufferSystem = World.GetOrCreateSystem<EndSimulationEntityCommandBufferSystem>();
        var desc = Resources.Load<AnimationStreamManifest>("Manifests/ECCS_Streams");
        _streamHashMap = new NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>>(0, Allocator.Persistent);
        foreach (var streamDescData in desc.streamDescriptions) {
            _streamHashMap[(int)streamDescData.animationType] = AnimationStreamBuilder.Build(streamDescData);
        }
    }

    protected override void OnDestroy() {
        foreach (var item in _streamHashMap) {
            item.Value.Dispose();
        }
        _streamHashMap.Dispose();
    }

    protected override void OnUpdate() {
        float deltaTime = Time.DeltaTime;
        // The lambda captures this local copy instead of the system's field.
        var streamMap = _streamHashMap;
        // A parallel writer is needed because the job runs with ScheduleParallel;
        // entityInQueryIndex serves as its sort key.
        var ecb = _endSimCmdBufferSystem.CreateCommandBuffer().AsParallelWriter();


        Entities
            .WithAll<EnemyCleanControlComponent>()
            .WithReadOnly(streamMap)
            .ForEach((Entity en, int entityInQueryIndex,
                      ref EnemyCleanControlComponent ecc,
                      ref Translation trans,
                      ref Rotation rot, ref NonUniformScale nonUniformScale) => {

                          // The setup update only captures state, so animation starts on the
                          // following update.
                          if (ecc.initialized == false) {
                              ecc.initialized = true;

                              var random = VectorKit.GetRandom(en, trans.Value);

                              if (ecc.delayedActive) {
                                  ecc.delayedActive = false;
                                  // A delayed enemy waits between 0 and 0.2 seconds before its
                                  // clocks start.
                                  ecc.delayTimer = random.NextFloat(0f, 0.2f);
                              }

                              ecc.startRotation = rot.Value;
                              // Component x scales clock speed and y scales sampled amplitude, so
                              // each enemy moves slightly out of step with the others.
                              ecc.transModifiers = new float3(random.NextFloat(.8f, 1.2f), random.NextFloat(.8f, 1.2f), random.NextFloat(.8f, 1.2f));
                              ecc.rotModifiers = new float3(random.NextFloat(.8f, 1.2f), random.NextFloat(.8f, 1.2f), random.NextFloat(.8f, 1.2f));
                          }
                          else {
                              if (ecc.delayTimer > 0f) {
                                  ecc.delayTimer -= deltaTime;
                              }
                              else {
                                  // Both animation types must be present in the manifest for these
                                  // lookups.
                                  ref var transStream = ref streamMap[(int)AnimationStreamDataType.ECCS_EnemyTransAnimationType].Value;
                                  ref var rotStream = ref streamMap[(int)AnimationStreamDataType.ECCS_EnemyRotAnimationType].Value;

                                  // Example: speed 30, modifier 1.1, deltaTime 0.016 advances the
                                  // clock by 0.528 frames.
                                  ecc.frame += deltaTime * transStream.speed * ecc.transModifiers.x;
                                  ecc.frameRot += deltaTime * rotStream.speed * ecc.rotModifiers.x;

                                  trans.Value.y = transStream.Sample(ecc.frame) * ecc.transModifiers.y;
                                  float rotAngle = rotStream.Sample(ecc.frameRot) * ecc.rotModifiers.y;

                                  // Composing with startRotation means the yaw wobble replaces,
                                  // rather than accumulates onto, the previous rotation.
                                  rot.Value = math.mul(ecc.startRotation, quaternion.RotateY(math.radians(rotAngle)));

                                  // frameCount - 1 is the last frame index: a 60-frame curve ends
                                  // the enemy once frame reaches 59. Only the height clock decides
                                  // lifetime.
                                  if (ecc.frame >= transStream.frameCount - 1) {
                                      ecb.DestroyEntity(entityInQueryIndex, en);
                                  }
                              }
                          }
                      })
            .ScheduleParallel();
        // Registers the job with the command buffer system so playback waits for the job to
        // finish.
        _endSimCmdBufferSystem.AddJobHandleForProducer(Dependency);
    }
}
}
