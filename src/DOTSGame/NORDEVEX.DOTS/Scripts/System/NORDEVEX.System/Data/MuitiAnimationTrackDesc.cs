/*
 * Blob-asset layout listing animation track infos with a separate count; tracks is only valid
 * inside blob memory.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct MultiAnimationTrackDesc
    {
        public int count;
        public BlobArray<AnimationTrackInfo> tracks;
    }
}
