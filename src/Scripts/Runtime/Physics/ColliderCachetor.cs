/*
 * Shares resized Unity Physics collider blobs between entities that ask for the same size, so each
 * size gets one new blob rather than one per entity. Each Update method reads the entity's
 * PhysicsCollider and acts only when the collider is the expected shape. It looks up a cached
 * entry within tolerance; on a miss it copies the geometry, changes its size, creates a new blob
 * and stores it, and on a hit it reuses the stored blob. ColliderCacheData holds each entry's key
 * and blob and decides matches in Equal. The component is written back in every case.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using Collider = Unity.Physics.Collider;
using BoxCollider = Unity.Physics.BoxCollider;
using SphereCollider = Unity.Physics.SphereCollider;

namespace NORDEVEX
{
    public class ColliderCachetor
    {
        /// <summary>
        /// Searched linearly by List.Find, so the first entry within tolerance wins. The main blobs
        /// stored here are released by Dispose.
        /// </summary>
        private readonly List<ColliderCacheData> caches = new List<ColliderCacheData>();
        private bool m_IsDisposed;

        public void Dispose()
        {
            // Makes a second Dispose call a no-op.
            if (m_IsDisposed)
            {
                return;
            }
            
            m_IsDisposed = true;
            // The increment clause leaves i unchanged. Each pass therefore takes the entry at
            // index 0 after the previous one has been removed, and the loop ends when the list is
            // empty.
            for (int i = 0; i < caches.Count; i--, i++)
            {
                var cache = caches[i];
                // Disposes only blobs that are still allocated.
                if(cache.mainCache.IsCreated){cache.mainCache.Dispose();}
                caches.Remove(cache);
            }
        }
        public void UpdateBoxCollider(EntityManager entityManager, Entity entity, float scale)
        {
            var physicsCollider = entityManager.GetComponentData<PhysicsCollider>(entity);
            var collider = physicsCollider.Value;
            if (collider.Value.Type == ColliderType.Box)
            {
                // The key is the scale plus the hash of the collider currently on the entity. Once
                // the entity carries a scaled blob, a later call is keyed by that blob instead of
                // the original.
                var exist = caches.Find(item => item.Equal(scale, null, collider.GetHashCode()));
                if (exist == null)
                {
                    unsafe
                    {
                        var boxCollider = (BoxCollider*) physicsCollider.ColliderPtr;
                        var boxGeo = boxCollider->Geometry;
                        // Size is multiplied, so scale is relative to the geometry just read. A
                        // scale of 2 on a 1×1×1 box gives 2×2×2.
                        boxGeo.Size *= scale;
                        // The new blob keeps the original's collision filter and material.
                        var newColliderBlob = BoxCollider.Create(boxGeo, boxCollider->Filter, boxCollider->Material);
                        physicsCollider.Value = newColliderBlob;
                        caches.Add(new ColliderCacheData(scale, newColliderBlob, null, null, collider.GetHashCode()));
                        UnityEngine.Debug.Log($"No found BlobAssetReference with scale :{scale} from cache, create an new instance and add it to cache");
                    }
                }
                else
                {
                    physicsCollider.Value = exist.mainCache;
                }
            }
            // If the collider is not a box, the component is written back unchanged.
            entityManager.SetComponentData(entity, physicsCollider);
        }
        
        public void UpdateCylinderCollider(EntityManager entityManager, Entity entity, float radius)
        {
            var physicsCollider = entityManager.GetComponentData<PhysicsCollider>(entity);
            var collider = physicsCollider.Value;
            if (collider.Value.Type == ColliderType.Cylinder)
            {
                var exist = caches.Find(item => item.Equal(radius, null, collider.GetHashCode()));
                if (exist == null)
                {
                    unsafe
                    {   
                        var cylinderCollider = (CylinderCollider*)physicsCollider.ColliderPtr;
                        var cylinderGeometry = cylinderCollider->Geometry;
                        // Unlike the box path, the radius is replaced rather than scaled. A value
                        // of 0.5 gives radius 0.5 whatever the previous radius was.
                        cylinderGeometry.Radius = radius;
                        var newColliderBlob = CylinderCollider.Create(cylinderGeometry, cylinderCollider->Filter, cylinderCollider->Material);
                        physicsCollider.Value = newColliderBlob;
                        caches.Add(new ColliderCacheData(radius, newColliderBlob, null, null, collider.GetHashCode()));
                        Debug.Log($"No found BlobAssetReference with radius :{radius} from cache, create an new instance and add it to cache");
                    }
                }
                else
                {
                    physicsCollider.Value = exist.mainCache;
                }
            }
            entityManager.SetComponentData(entity, physicsCollider);
        }
        
        public unsafe void UpdateSphereCollider(EntityManager entityManager, Entity entity,float radius,float3 center)
        {
            var physicsCollider = entityManager.GetComponentData<PhysicsCollider>(entity);
            var collider = physicsCollider.Value;
            if (collider.Value.Type == ColliderType.Sphere)
            {
                // The sphere key uses only radius and center. Any sphere lookup with a matching
                // radius and center shares the first stored blob, including that blob's filter and
                // material.
                var exist = caches.Find(item => item.Equal(radius, center));
                if (exist == null)
                {
                    var sphere = (SphereCollider*)physicsCollider.ColliderPtr;
                    var sphereGeometry = sphere->Geometry;
                    sphereGeometry.Radius = radius;
                    sphereGeometry.Center = center;
                    var newColliderBlob = SphereCollider.Create(sphereGeometry, sphere->Filter, sphere->Material);
                    physicsCollider.Value = newColliderBlob;
                    caches.Add(new ColliderCacheData(radius, newColliderBlob, null , center));
                    Debug.Log($"No found BlobAssetReference with radius :{radius} from cache, create an new instance and add it to cache");
                }
                else
                {
                    physicsCollider.Value = exist.mainCache;
                }
            }
            entityManager.SetComponentData(entity, physicsCollider);
        }
    }
    public class ColliderCacheData
    {
        private readonly float scaleOrSize;
        private readonly float3 center;
        private readonly int id;
        private readonly int version;
        public enum CacheMode
        {
            None = 0,
            GreaterOrEqual = 1,
            LessOrEqual
        }

        public readonly Dictionary<int, BlobAssetReference<Collider>> compoundCache;
        public BlobAssetReference<Collider> mainCache;
        public float ScaleOrSize => scaleOrSize;

        public ColliderCacheData(float scaleOrSize, BlobAssetReference<Collider> mainCache, Dictionary<int, BlobAssetReference<Collider>> compoundCache = null, float3? center = null, int? id = null,int? version = null)
        {
            this.scaleOrSize = scaleOrSize;
            // A missing center becomes NaN, and every comparison with NaN is false. Entries stored
            // without a center, such as box and cylinder entries, therefore never match a lookup
            // that passes a center.
            this.center = center ?? float.NaN;
            // A missing id or version is stored as -1.
            this.id = id ?? -1;
            this.version = version ?? -1;
            this.mainCache = mainCache;
            this.compoundCache = compoundCache;
        }
        public bool Equal(float scaleOrSize, float3? center = null, int? id = null, int? version = null, float coefficientCache = 0.01f, CacheMode cacheMode = CacheMode.None)
        {
            // In None mode the sizes must differ by less than coefficientCache. For example, a
            // stored 1.0 matches a query of 1.005 but not 1.02. GreaterOrEqual accepts queries
            // from the stored size up to the stored size plus the coefficient, and LessOrEqual
            // accepts the mirror range below it.
            var difference = scaleOrSize - this.scaleOrSize;
            var isCoefficientValid = cacheMode switch
            {
                CacheMode.None => math.abs(difference) < coefficientCache,
                CacheMode.GreaterOrEqual => difference <= coefficientCache && difference >= 0,
                CacheMode.LessOrEqual => -difference <= coefficientCache && -difference >= 0,
                _ => false
            };
            // A null argument skips that check. Id and version are integers compared against 0.01,
            // so they must be exactly equal.
            if (isCoefficientValid && (center == null || math.all(math.abs(center.Value - this.center) < coefficientCache)) &&
                (id == null || math.abs(id.Value - this.id) < coefficientCache) &&
                (version == null || math.abs(version.Value - this.version) < coefficientCache))
                return true;
            return false;
        }
    }
}
