/*
 * Bakes frame-playback control settings into a FrameControlComponent on the converted entity.
 * Convert copies every Inspector field unchanged, so the entity starts from exactly the authored
 * state. That includes the per-track data held in three-element vectors, the seek flags and the
 * target frame. RegisterBinding ties each field to the component field of the same name, and
 * vector fields are bound element by element through string paths.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    using Unity.Mathematics;
    using NORDEVEX;
    using Unity.Physics;
    using UnityEngine.Scripting;

    [DisallowMultipleComponent]
    public class FrameControlComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        [RegisterBinding(typeof(FrameControlComponent), nameof(FrameControlComponent.fps))]
        public float fps;
        [RegisterBinding(typeof(FrameControlComponent), nameof(FrameControlComponent.speed))]
        public float speed;
        /// <summary>
        /// trackCount is copied as given. Nothing here limits it to the three slots that tracks,
        /// trackSpeeds and trackPolicies provide.
        /// </summary>
        [RegisterBinding(typeof(FrameControlComponent), nameof(FrameControlComponent.trackCount))]
        public int trackCount;
        [RegisterBinding(typeof(FrameControlComponent), nameof(FrameControlComponent.currentTrackId))]
        public int currentTrackId;
        [RegisterBinding(typeof(FrameControlComponent), nameof(FrameControlComponent.targetTrack))]
        public int targetTrack;
        [RegisterBinding(typeof(FrameControlComponent), nameof(FrameControlComponent.wrapToBeginning))]
        public bool wrapToBeginning;
        [RegisterBinding(typeof(FrameControlComponent), nameof(FrameControlComponent.seekFrame))]
        public bool seekFrame;
        /// <summary>
        /// targetFrame is a short, so the authored value must fit in the range -32768 to 32767.
        /// </summary>
        [RegisterBinding(typeof(FrameControlComponent), nameof(FrameControlComponent.targetFrame))]
        public short targetFrame;
        /// <summary>
        /// Each element is bound separately by its path string. Unlike the nameof bindings, these
        /// strings are not checked by the compiler against the component.
        /// </summary>
        [RegisterBinding(typeof(FrameControlComponent), "tracks.x", true)]
        [RegisterBinding(typeof(FrameControlComponent), "tracks.y", true)]
        [RegisterBinding(typeof(FrameControlComponent), "tracks.z", true)]
        public int3 tracks;
        [RegisterBinding(typeof(FrameControlComponent), "trackSpeeds.x", true)]
        [RegisterBinding(typeof(FrameControlComponent), "trackSpeeds.y", true)]
        [RegisterBinding(typeof(FrameControlComponent), "trackSpeeds.z", true)]
        public float3 trackSpeeds;
        /// <summary>
        /// trackPolicies is an int3 bound the same way as tracks. It is copied as raw integers,
        /// with no enum or range check here.
        /// </summary>
        [RegisterBinding(typeof(FrameControlComponent), "trackPolicies.x", true)]
        [RegisterBinding(typeof(FrameControlComponent), "trackPolicies.y", true)]
        [RegisterBinding(typeof(FrameControlComponent), "trackPolicies.z", true)]
        public int3 trackPolicies;
        [RegisterBinding(typeof(FrameControlComponent), nameof(FrameControlComponent.seekDone))]
        public bool seekDone;



        /// <summary>
        /// No value is range-checked, so a currentTrackId or targetTrack outside the authored
        /// tracks reaches the entity as set.
        /// </summary>
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var component = new FrameControlComponent
            {
                fps = this.fps,
                speed = this.speed,
                trackCount = this.trackCount,
                currentTrackId = this.currentTrackId,
                targetTrack = this.targetTrack,
                wrapToBeginning = this.wrapToBeginning,
                seekFrame = this.seekFrame,
                targetFrame = this.targetFrame,
                tracks = this.tracks,
                trackSpeeds = this.trackSpeeds,
                trackPolicies = this.trackPolicies,
                seekDone = this.seekDone
            };
            dstManager.AddComponentData(entity, component);
        }
    }
}
