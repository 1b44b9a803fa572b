/*
 * Holds four inspector flags that CopyTransformFromGameObjectSystem copies into a
 * CopyTRSFromGOComponent during conversion.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace NORDEVEX
{
    public class CopyTransformFromGameObjectConverter : MonoBehaviour
    {
        public bool copyScale;
        public bool copyLocalToWorld;
        public bool copyTransform;
        public bool copyRotation;
    }
}
