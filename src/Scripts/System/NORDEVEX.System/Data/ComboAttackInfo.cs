/*
 * Blob-asset layout of a combo's attack infos with a separate count; the array is only valid
 * inside blob memory.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct ComboAttackInfo
    {
        public int count;
        public BlobArray<AttackInfo> comboAttackProjectileInfo;
    }
}
