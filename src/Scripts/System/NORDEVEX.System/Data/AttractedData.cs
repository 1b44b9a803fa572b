/*
 * Plain value pairing an attractor type with a value and a sub ID.
 */
namespace NORDEVEX
{
    public struct AttractedData
    {
        public AttractorType type;
        public float value;
        public int subID;
    }
}
