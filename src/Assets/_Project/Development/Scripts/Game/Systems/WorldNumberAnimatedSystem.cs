/*
 * Animates floating world numbers on every update. Each entity's age drives a fade-in, a fade-out
 * and an offset from its start point, and each of these is shaped by a curve looked up by
 * animation type. The curves are built once from a resources manifest into a persistent map in
 * OnCreate and are disposed in OnDestroy. Updates do nothing until Resolve has fetched the hero
 * position provider, and UnResolve turns them off again.
 */
using NORDEVEX.Shared;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public partial class WorldNumberAnimatedSystem : SystemBase, IDynamicResolveSystem
    {
        IHeroPositionProvider _positionProvider;
        private NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> _streamHashMap;
        bool _resolved;

        public void UnResolve()
        {
            _resolved = false;
        }
        
        public void Resolve()
        {
            _positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _resolved = true;
        }

        protected override void OnCreate()
        {
            var manifest = Resources.Load<AnimationStreamManifest>("Manifests/DamageNumberStreamManifest");
            // Capacity matches the manifest entry count. A later entry with a repeated animation
            // type replaces the earlier one in the map.
            _streamHashMap = new NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>>(manifest.streamDescriptions.Count, Allocator.Persistent);
            foreach (var p in manifest.streamDescriptions)
            {
                _streamHashMap[(int) p.animationType] = AnimationStreamBuilder.Build(p);
            }
        }

        protected override void OnDestroy()
        {
            // Each blob asset is disposed before the map itself, because disposing the map does
            // not release the blobs it references.
            foreach (var keyValue in _streamHashMap)
            {
                keyValue.Value.Dispose();
            }

            _streamHashMap.Dispose();
        }

        protected override void OnUpdate()
        {
            if (!_resolved) return;
            float3 targetPos = _positionProvider.TargetPosition3;
            // The map is copied into a local so the job lambda captures the container itself
            // rather than the system.
            var streamHashMap = _streamHashMap;
            Entities.ForEach((
                    ref EntityAge ae,
                    ref WorldNumberComponent wc,
                    ref Translation translation,
                    ref NonUniformScale scale,
                    ref ColorValueComponent colorComponent
                ) =>
            {
                var time = ae.Value;

                // Age is used here as if normalized to 0..1. For example, an age of 0.9 leaves
                // 0.1, so the disappear curve runs once that remainder falls within
                // disappearDuration.
                var inverseAppearAlpha = 1 - time;

                // Both the appear and disappear windows write alpha and scale. Where the two
                // windows overlap, the disappear sample wins because it is applied second.
                if (time <= wc.appearDuration)
                {
                    var normalizedAppearTime = time / wc.appearDuration;
                    var appearSample = SampleStream(streamHashMap, wc.appearStream, normalizedAppearTime);
                    colorComponent.Value.w = appearSample;
                    scale.Value = wc.scale * appearSample;
                }

                if (inverseAppearAlpha <= wc.disappearDuration)
                {
                    var normalizedDisappearTime = inverseAppearAlpha / wc.disappearDuration;
                    var disappearSample = SampleStream(streamHashMap, wc.disappearStream, normalizedDisappearTime);
                    colorComponent.Value.w = disappearSample;
                    scale.Value = wc.scale * disappearSample;
                }

                // After movementDuration the method returns before writing a position, so the
                // number stays where it was last placed while alpha and scale keep updating.
                var normalizedMovementTime = time / wc.movementDuration;
                // there is no satisfying way to have variable duration for the animation
                // so we hack it by clamping the sample
                if (normalizedMovementTime > 1)
                {
                    return;
                }

                var sampleMoveY = SampleStream(streamHashMap, wc.movementStreamY, normalizedMovementTime);
                var sampleMoveXZ = SampleStream(streamHashMap, wc.movementStreamXZ, normalizedMovementTime);

                // The curve sample is mapped to 0..1 for positive movement and to -1..0 otherwise,
                // then multiplied by the signed distance. For example, movementY -2 with a sample
                // of 0.5 gives sampleY -0.5 and a y offset of 1.
                var sampleY = wc.movementY > 0 ? math.lerp(0, 1, sampleMoveY) : math.lerp(-1, 0, sampleMoveY);
                float3 position = default;

                position.y = wc.movementY * sampleY;
                var sampleXZ = wc.movementXZ > 0 ? math.lerp(0, 1, sampleMoveXZ) : math.lerp(-1, 0, sampleMoveXZ);
                sampleXZ *= wc.movementXZ;
                position.x = wc.direction.x * sampleXZ;
                position.z = wc.direction.y * sampleXZ;
                // Health numbers follow the hero position, which is read once before scheduling,
                // at a fixed height of 0.3. All other numbers stay anchored to their start point.
                if (wc.type == WorldNumberID.Health)
                {
                    targetPos.y = 0.3f;
                    translation.Value = targetPos + position;
                }
                else
                {
                    translation.Value = wc.startPoint + position;
                }
            }).WithName("AnimateWorldNumbers").ScheduleParallel();
        }

        /// <summary>
        /// A type missing from the map samples as 0, which drives alpha and scale to zero for
        /// appear and disappear streams. The time is multiplied by the stream's own speed before
        /// sampling.
        /// </summary>
        internal static float SampleStream(NativeParallelHashMap<int, BlobAssetReference<NativeAnimationStreamDesc>> streamHashMap,
            StreamAnimationType type, float time)
        {
            if (!streamHashMap.ContainsKey((int) type))
            {
                return 0;
            }

            ref var stream = ref streamHashMap[(int) type].Value;
            return stream.Sample(time * stream.speed);
        }
    }
}
