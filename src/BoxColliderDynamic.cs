/*
 * Rescales Unity Physics colliders on ECS entities, either a single box or a compound whose
 * children are all boxes. GetDefaultBoxGeometry reads an entity's box geometries, divides them by
 * a reference scale and appends them to defaultGeometriesList. The Update methods multiply those
 * stored geometries by a factor and throw if nothing has been captured yet. Most paths build new
 * collider blobs and record them in caches under a scale and an optional id, so a later call whose
 * lookup finds a matching entry reuses that blob instead of creating another.
 * UpdateNativeColliderEntities instead overwrites the existing blob's geometry in place, and
 * ChangeOneDimensionEntityCollider stretches one axis of the entity's current geometry rather than
 * the stored defaults.
 */
using System;
using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Collections;
using UnityEngine;
using Collider = Unity.Physics.Collider;
using BoxCollider = Unity.Physics.BoxCollider;

namespace NORDEVEX
{
    /// <summary>
    /// Holds captured default geometries and a cache of created collider blobs; one instance can
    /// serve many entities, so entities given the same scale and id end up pointing at one shared
    /// collider blob.
    /// </summary>
    public class BoxColliderDynamic
    {
        /// <summary>
        /// Axis selector for ChangeOneDimensionEntityCollider; only that component of Size and
        /// Center is multiplied.
        /// </summary>
        public enum Dimension
        {
            X,
            Y,
            Z
        }

        /// <summary>
        /// One BoxGeometry array per GetDefaultBoxGeometry call, in call order; the index parameter
        /// of UpdateColliderEntities and UpdateNativeColliderEntities picks an entry, and
        /// UpdateColliderEntity always uses entry 0.
        /// </summary>
        private readonly List<BoxGeometry[]> defaultGeometriesList;
        /// <summary>
        /// Each collider blob this class creates is recorded here with its scale and id; for
        /// compounds the per-child box blobs are kept as well, keyed by child index, so a cache hit
        /// can reuse them without creating new boxes.
        /// </summary>
        private readonly List<ColliderCacheData> caches = new List<ColliderCacheData>();

        public BoxColliderDynamic()
        {
            defaultGeometriesList = new List<BoxGeometry[]>();
        }

        private bool m_IsDisposed;
        public void Dispose()
        {
            // A second Dispose call returns at once.
            if (m_IsDisposed)
                return;

            m_IsDisposed = true;

            for (int i = 0; i < caches.Count; i--, i++)
            {
                var cache = caches[i];
                {
                    // An entry owns a main blob and, for compounds, its child box blobs; each is
                    // released only if IsCreated still reports it as allocated.
                    if (cache.mainCache.IsCreated)
                        cache.mainCache.Dispose();
                }

                if (cache.compoundCache != null)
                {
                    foreach (var (_, value) in cache.compoundCache)
                    {
                        if (value.IsCreated)
                            value.Dispose();
                    }
                    cache.compoundCache.Clear();
                }
                caches.Remove(cache);
            }

        }

        /// <summary>
        /// Scales the entity's box or compound collider to scaleSize times geosList[index] and
        /// assigns a cached or newly created blob. In the compound path child i is paired with
        /// geometry i, so geosList[index] must list the compound's children in the same order and
        /// count.
        /// </summary>
        public unsafe void UpdateColliderEntities(EntityManager entityManager, Entity entity, float scaleSize, int index, int id, List<BoxGeometry[]> newGeosList = null)
        {
            // defaultGeometriesList is checked even when newGeosList is supplied, so
            // GetDefaultBoxGeometry must have run at least once on this instance.
            if (defaultGeometriesList.Count == 0)
                throw new Exception("Must be call GetDefaultBoxGeometry() first before update");

            var geosList = defaultGeometriesList;
            if (newGeosList != null)
                geosList = newGeosList;

            // PhysicsCollider is a struct copy; changes to it reach the entity only through
            // SetComponentData at the end.
            var physicsCol = entityManager.GetComponentData<PhysicsCollider>(entity);
            var col = physicsCol.Value;
            // col keeps the collider from before any replacement, so after this branch assigns a
            // new compound the Box check below still sees Compound and is skipped; for any other
            // collider type neither branch runs and the component is written back unchanged.
            if (col.Value.Type == ColliderType.Compound)
            {
                var compoundChildren = (CompoundCollider*)physicsCol.ColliderPtr;
                // The child count comes from the stored geometry array, not from the compound's
                // NumChildren.
                var defaultGeosCount = geosList[index].Length;
                NativeArray<CompoundCollider.ColliderBlobInstance> colliderBlobList =
                    new NativeArray<CompoundCollider.ColliderBlobInstance>(defaultGeosCount, Allocator.Temp);

                //Find cache data
                var cacheData = caches.Find(item => item.Equal(scaleSize, null, id, null, 0.01f, ColliderCacheData.CacheMode.None));
                //Find sub collider data
                var compoundCache = cacheData == null ? new Dictionary<int, BlobAssetReference<Collider>>() : null;

                // Children are visited from last to first, but each result is written to slot i,
                // so the blob list keeps the compound's child order.
                for (int i = defaultGeosCount - 1; i >= 0; i--)
                {
                    ref var child = ref compoundChildren->Children[i];

                    var boxDefaultCol = (BoxCollider*)child.Collider;
                    var boxDefaultGeo = geosList[index][i];

                    // Example: scaleSize 2 with a stored Size (0.5, 1, 0.5), Center (0, 0.5, 0)
                    // and BevelRadius 0.05 gives Size (1, 2, 1), Center (0, 1, 0) and BevelRadius
                    // 0.1; Orientation is copied unscaled.
                    var newSize = scaleSize * boxDefaultGeo.Size;
                    var newBevelRadius = scaleSize * boxDefaultGeo.BevelRadius;
                    var newCenter = scaleSize * boxDefaultGeo.Center;
                    var newOrientation = boxDefaultGeo.Orientation;

                    // All four fields of BoxGeometry are overwritten, so the result depends only
                    // on the stored default and scaleSize, not on the entity's current size.
                    var newGeo = boxDefaultCol->Geometry;
                    newGeo.Size = newSize;
                    newGeo.Center = newCenter;
                    newGeo.Orientation = newOrientation;
                    newGeo.BevelRadius = newBevelRadius;

                    // On a hit the stored child blob at index i is reused; on a miss a new box
                    // blob is created with the child's existing collision filter and material.
                    var blob = cacheData != null ? cacheData.compoundCache[i] : BoxCollider.Create(newGeo, boxDefaultCol->Filter, boxDefaultCol->Material);

                    // compoundCache is null on a hit, so children are recorded only while building
                    // a new cache entry.
                    compoundCache?.Add(i, blob);

                    // CompoundFromChild is copied from the existing child so each rescaled box
                    // keeps its transform within the compound.
                    var colliderBlobInstance = new CompoundCollider.ColliderBlobInstance
                    {
                        CompoundFromChild = child.CompoundFromChild,
                        Collider = blob
                    };
                    colliderBlobList[i] = colliderBlobInstance;

                }

                // On a miss the new compound is built from the child blobs and stored under
                // scaleSize and id; on a hit the list built above goes unused and the cached
                // compound is assigned, so entities with the same scale and id share that blob.
                if (cacheData == null)
                {
                    var compoundCollider = CompoundCollider.Create(colliderBlobList);
                    physicsCol.Value = compoundCollider;
                    caches.Add(new ColliderCacheData(scaleSize, compoundCollider, compoundCache, null, id));
                    Debug.Log($"No found {nameof(BlobAssetReference<Collider>)} with scale :{scaleSize} and id :{id} from cache, create an new instance and add it to cache");
                }
                else
                {
                    physicsCol.Value = cacheData.mainCache;
                }

                // The Temp array only carried child instances to CompoundCollider.Create and is
                // released on both paths.
                colliderBlobList.Dispose();

            }

            // Single box: entry 0 of geosList[index] is the only geometry used.
            if (col.Value.Type == ColliderType.Box)
            {
                var boxDefaultCol = (BoxCollider*)physicsCol.ColliderPtr;
                var boxDefaultGeo = geosList[index][0];
                //justSize
                var newSize = scaleSize * boxDefaultGeo.Size;
                var newCenter = scaleSize * boxDefaultGeo.Center;
                var newBevelRadius = scaleSize * boxDefaultGeo.BevelRadius;
                var newOrientation = boxDefaultGeo.Orientation;

                var newGeo = boxDefaultCol->Geometry;
                newGeo.Size = newSize;
                newGeo.Center = newCenter;
                newGeo.Orientation = newOrientation;
                newGeo.BevelRadius = newBevelRadius;

                //Find box cache
                var cacheData = caches.Find(item => item.Equal(scaleSize, null, id, null, 0.01f, ColliderCacheData.CacheMode.None));

                // Box entries are stored without a child dictionary.
                if (cacheData == null)
                {

                    var boxCollider = BoxCollider.Create(newGeo, boxDefaultCol->Filter, boxDefaultCol->Material);
                    physicsCol.Value = boxCollider;
                    caches.Add(new ColliderCacheData(scaleSize, boxCollider, null, null, id));
                    Debug.Log($"No found {nameof(BlobAssetReference<Collider>)} with scale :{scaleSize} and id :{id} from cache, create an new instance and add it to cache");
                }
                else
                {
                    physicsCol.Value = cacheData.mainCache;
                }

            }


            // Writes the copy back so the entity references the new or cached blob.
            entityManager.SetComponentData(entity, physicsCol);
        }

        /// <summary>
        /// Rescales in place: each box's Geometry is written straight into the blob the entity
        /// already references, so no blob is created, nothing is cached, and any other entity
        /// sharing that blob sees the new size too. No SetComponentData is needed because the
        /// component's reference does not change.
        /// </summary>
        public unsafe void UpdateNativeColliderEntities(EntityManager entityManager, Entity entity, float scaleSize, int index, List<BoxGeometry[]> newGeosList = null)
        {
            if (defaultGeometriesList.Count == 0)
                throw new Exception("Must be call GetDefaultBoxGeometry() first before update");

            var geosList = defaultGeometriesList;
            if (newGeosList != null)
                geosList = newGeosList;

            var physicsCol = entityManager.GetComponentData<PhysicsCollider>(entity);
            var col = physicsCol.Value;
            if (col.Value.Type == ColliderType.Compound)
            {
                var compoundChildren = (CompoundCollider*)physicsCol.ColliderPtr;
                var defaultGeosCount = geosList[index].Length;

                for (int i = defaultGeosCount - 1; i >= 0; i--)
                {
                    // Each child is read as a BoxCollider and its geometry rebuilt from
                    // geosList[index][i] with the same scaling as UpdateColliderEntities.
                    var boxDefaultCol = (BoxCollider*)compoundChildren->Children[i].Collider;
                    var boxDefaultGeo = geosList[index][i];

                    var newSize = scaleSize * boxDefaultGeo.Size;
                    var newBevelRadius = scaleSize * boxDefaultGeo.BevelRadius;
                    var newCenter = scaleSize * boxDefaultGeo.Center;
                    var newOrientation = boxDefaultGeo.Orientation;

                    var newGeo = boxDefaultCol->Geometry;
                    newGeo.Size = newSize;
                    newGeo.Center = newCenter;
                    newGeo.Orientation = newOrientation;
                    newGeo.BevelRadius = newBevelRadius;


                    // Assigning through the pointer changes the blob's memory directly.
                    boxDefaultCol->Geometry = newGeo;
                }

            }

            if (col.Value.Type == ColliderType.Box)
            {
                var boxDefaultCol = (BoxCollider*)physicsCol.ColliderPtr;
                var boxDefaultGeo = geosList[index][0];
                //justSize
                var newSize = scaleSize * boxDefaultGeo.Size;
                var newCenter = scaleSize * boxDefaultGeo.Center;
                var newBevelRadius = scaleSize * boxDefaultGeo.BevelRadius;
                var newOrientation = boxDefaultGeo.Orientation;

                var newGeo = boxDefaultCol->Geometry;
                newGeo.Size = newSize;
                newGeo.Center = newCenter;
                newGeo.Orientation = newOrientation;
                newGeo.BevelRadius = newBevelRadius;

                boxDefaultCol->Geometry = newGeo;
            }

        }

        /// <summary>
        /// Same flow as UpdateColliderEntities, but always uses defaultGeometriesList[0], looks up
        /// the cache by scale alone and stores new entries with a null id.
        /// </summary>
        public unsafe void UpdateColliderEntity(EntityManager entityManager, Entity entity, float scaleSize)
        {
            if (defaultGeometriesList.Count == 0)
                throw new Exception("Must be call GetDefaultBoxGeometry() first before update");

            var physicsCol = entityManager.GetComponentData<PhysicsCollider>(entity);
            var col = physicsCol.Value;
            if (col.Value.Type == ColliderType.Compound)
            {
                var compoundChildren = (CompoundCollider*)physicsCol.ColliderPtr;
                var defaultGeosCount = defaultGeometriesList[0].Length;
                NativeArray<CompoundCollider.ColliderBlobInstance> colliderBlobList =
                    new NativeArray<CompoundCollider.ColliderBlobInstance>(defaultGeosCount, Allocator.Temp);
                // Equal receives only scaleSize here, whereas the id-based methods also pass id, a
                // 0.01 tolerance and CacheMode.None.
                var cacheData = caches.Find(item => item.Equal(scaleSize));
                var compoundCache = cacheData == null ? new Dictionary<int, BlobAssetReference<Collider>>() : null;

                for (int i = defaultGeosCount - 1; i >= 0; i--)
                {
                    ref var child = ref compoundChildren->Children[i];

                    var boxDefaultCol = (BoxCollider*)child.Collider;
                    var boxDefaultGeo = defaultGeometriesList[0][i];

                    var newSize = scaleSize * boxDefaultGeo.Size;
                    var newCenter = scaleSize * boxDefaultGeo.Center;
                    var newBevelRadius = scaleSize * boxDefaultGeo.BevelRadius;
                    var newOrientation = boxDefaultGeo.Orientation;

                    var newGeo = boxDefaultCol->Geometry;
                    newGeo.Size = newSize;
                    newGeo.Center = newCenter;
                    newGeo.Orientation = newOrientation;
                    newGeo.BevelRadius = newBevelRadius;

                    var blob = cacheData != null ? cacheData.compoundCache[i] : BoxCollider.Create(newGeo, boxDefaultCol->Filter, boxDefaultCol->Material);

                    compoundCache?.Add(i, blob);

                    var colliderBlobInstance = new CompoundCollider.ColliderBlobInstance
                    {
                        CompoundFromChild = child.CompoundFromChild,
                        Collider = blob
                    };
                    colliderBlobList[i] = colliderBlobInstance;

                }

                if (cacheData == null)
                {
                    var compoundCollider = CompoundCollider.Create(colliderBlobList);
                    physicsCol.Value = compoundCollider;
                    caches.Add(new ColliderCacheData(scaleSize, compoundCollider, compoundCache, null, null));
                    Debug.Log($"No found {nameof(BlobAssetReference<Collider>)} with scale :{scaleSize} from cache, create an new instance and add it to cache");
                }
                else
                {
                    physicsCol.Value = cacheData.mainCache;
                }

                colliderBlobList.Dispose();

            }

            if (col.Value.Type == ColliderType.Box)
            {
                var boxDefaultCol = (BoxCollider*)physicsCol.ColliderPtr;
                var boxDefaultGeo = defaultGeometriesList[0][0];
                //justSize
                var newSize = scaleSize * boxDefaultGeo.Size;
                var newCenter = scaleSize * boxDefaultGeo.Center;
                var newBevelRadius = scaleSize * boxDefaultGeo.BevelRadius;
                var newOrientation = boxDefaultGeo.Orientation;

                var newGeo = boxDefaultCol->Geometry;
                newGeo.Size = newSize;
                newGeo.Center = newCenter;
                newGeo.Orientation = newOrientation;
                newGeo.BevelRadius = newBevelRadius;
                var cacheData = caches.Find(item => item.Equal(scaleSize));

                if (cacheData == null)
                {

                    var boxCollider = BoxCollider.Create(newGeo, boxDefaultCol->Filter, boxDefaultCol->Material);
                    physicsCol.Value = boxCollider;
                    caches.Add(new ColliderCacheData(scaleSize, boxCollider, null, null, null));
                    Debug.Log($"No found {nameof(BlobAssetReference<Collider>)} with scale :{scaleSize} from cache, create an new instance and add it to cache");
                }
                else
                {
                    physicsCol.Value = cacheData.mainCache;
                }

            }


            entityManager.SetComponentData(entity, physicsCol);
        }

        /// <summary>
        /// Stretches one axis of the entity's current box geometry, or of each compound child, by
        /// multiplying that axis of Size and Center; other axes, Orientation and BevelRadius stay
        /// as they are. Since the source is the current collider, when lookups miss, scale 2 on X
        /// turns Size.x 1 into 2, and a later scale 3 turns that 2 into 6.
        /// </summary>
        public unsafe void ChangeOneDimensionEntityCollider(EntityManager entityManager, Entity entity, Dimension dimension, float scale, int? id, ColliderCacheData.CacheMode cacheMode = ColliderCacheData.CacheMode.None, float coefficientCache = 0.01f, bool cachedWithCoEfficientResolution = false)
        {
            var physicsCol = entityManager.GetComponentData<PhysicsCollider>(entity);

            if (physicsCol.Value.Value.Type == ColliderType.Compound)
            {
                var compoundChildren = (CompoundCollider*)physicsCol.ColliderPtr;
                // The child count comes from the compound itself, so this method does not depend
                // on stored defaults and does not check for them.
                var defaultGeosCount = compoundChildren->NumChildren;
                NativeArray<CompoundCollider.ColliderBlobInstance> colliderBlobList =
                    new NativeArray<CompoundCollider.ColliderBlobInstance>(defaultGeosCount, Allocator.Temp);

                //Find cache data
                var cacheData = caches.Find(item => item.Equal(scale, null, id, null, coefficientCache, cacheMode));
                //Find sub collider data
                var compoundCache = cacheData == null ? new Dictionary<int, BlobAssetReference<Collider>>() : null;

                // The lookup passes scale, id, coefficientCache and cacheMode to Equal, so the
                // matching rule can be chosen per call.
                for (int i = 0; i < defaultGeosCount; i++)
                {
                    ref var child = ref compoundChildren->Children[i];

                    var boxDefaultCol = (BoxCollider*)child.Collider;
                    var newGeo = boxDefaultCol->Geometry;
                    var newSize = boxDefaultCol->Size;
                    // Example with Dimension.Y and scale 1.5: Size (1, 2, 1) and Center (0, 1, 0)
                    // become Size (1, 3, 1) and Center (0, 1.5, 0).
                    switch (dimension)
                    {
                        case Dimension.X:
                            newSize.x *= scale;
                            var newCenterX = boxDefaultCol->Center;
                            newCenterX.x *= scale;
                            newGeo.Size = newSize;
                            newGeo.Center = newCenterX;
                            break;
                        case Dimension.Y:
                            newSize.y *= scale;
                            var newCenterY = boxDefaultCol->Center;
                            newCenterY.y *= scale;
                            newGeo.Size = newSize;
                            newGeo.Center = newCenterY;
                            break;
                        case Dimension.Z:
                            newSize.z *= scale;
                            var newCenterZ = boxDefaultCol->Center;
                            newCenterZ.z *= scale;
                            newGeo.Size = newSize;
                            newGeo.Center = newCenterZ;
                            break;
                        default:
                            // An unknown dimension value leaves the method before the entity's
                            // component is written.
                            Debug.LogError("Something wrong");
                            return;
                    }

                    var blob = cacheData != null ? cacheData.compoundCache[i] : BoxCollider.Create(newGeo, boxDefaultCol->Filter, boxDefaultCol->Material);

                    compoundCache?.Add(i, blob);

                    var colliderBlobInstance = new CompoundCollider.ColliderBlobInstance
                    {
                        CompoundFromChild = child.CompoundFromChild,
                        Collider = blob
                    };
                    colliderBlobList[i] = colliderBlobInstance;

                }

                // On a miss the blob was built from the unrounded scale, while the key stored
                // below may be rounded.
                if (cacheData == null)
                {
                    var compoundCollider = CompoundCollider.Create(colliderBlobList);
                    physicsCol.Value = compoundCollider;
                    // The stored scale is snapped to a multiple of coefficientCache; with 0.01 and
                    // scale 1.234, LessOrEqual stores 1.24 (ceil of 123.4), GreaterOrEqual stores
                    // 1.23 (floor) and None stores 1.23 (round).
                    if (cachedWithCoEfficientResolution)
                    {
                        switch (cacheMode)
                        {
                            case ColliderCacheData.CacheMode.LessOrEqual:
                                float Ceil = Mathf.Ceil(scale / coefficientCache);
                                scale = coefficientCache * Ceil;
                                break;
                            case ColliderCacheData.CacheMode.GreaterOrEqual:
                                float floor = Mathf.Floor(scale / coefficientCache);
                                scale = coefficientCache * floor;
                                break;
                            case ColliderCacheData.CacheMode.None:
                                float rounded = Mathf.Round(scale / coefficientCache);
                                scale = coefficientCache * rounded;
                                break;
                            default:
                                break;
                        }
                    }
                    caches.Add(new ColliderCacheData(scale, compoundCollider, compoundCache, null, id));
                    Debug.Log($"No found {nameof(BlobAssetReference<Collider>)} with scale :{scale} and id :{id} from cache, create an new instance and add it to cache");
                }
                else
                {
                    physicsCol.Value = cacheData.mainCache;
                }

                colliderBlobList.Dispose();

            }

            // The type is re-read here; after the compound branch it is still a compound, so this
            // branch runs only for entities that started as a single box.
            if (physicsCol.Value.Value.Type == ColliderType.Box)
            {
                var boxDefaultCol = (BoxCollider*)physicsCol.ColliderPtr;

                var newGeo = boxDefaultCol->Geometry;
                var newSize = boxDefaultCol->Size;
                switch (dimension)
                {
                    case Dimension.X:
                        newSize.x *= scale;
                        var newCenterX = boxDefaultCol->Center;
                        newCenterX.x *= scale;
                        newGeo.Size = newSize;
                        newGeo.Center = newCenterX;
                        break;
                    case Dimension.Y:
                        newSize.y *= scale;
                        var newCenterY = boxDefaultCol->Center;
                        newCenterY.y *= scale;
                        newGeo.Size = newSize;
                        newGeo.Center = newCenterY;
                        break;
                    case Dimension.Z:
                        newSize.z *= scale;
                        var newCenterZ = boxDefaultCol->Center;
                        newCenterZ.z *= scale;
                        newGeo.Size = newSize;
                        newGeo.Center = newCenterZ;
                        break;
                    default:
                        Debug.LogError("Something wrong");
                        break;
                }

                //Find box cache
                var cacheData = caches.Find(item => item.Equal(scale, null, id, null, coefficientCache, cacheMode));

                if (cacheData == null)
                {

                    var boxCollider = BoxCollider.Create(newGeo, boxDefaultCol->Filter, boxDefaultCol->Material);
                    physicsCol.Value = boxCollider;
                    // Same snapping of the stored scale as the compound branch, stored without a
                    // child dictionary.
                    if (cachedWithCoEfficientResolution)
                    {
                        switch (cacheMode)
                        {
                            case ColliderCacheData.CacheMode.LessOrEqual:
                                float Ceil = Mathf.Ceil(scale / coefficientCache);
                                scale = coefficientCache * Ceil;
                                break;
                            case ColliderCacheData.CacheMode.GreaterOrEqual:
                                float floor = Mathf.Floor(scale / coefficientCache);
                                scale = coefficientCache * floor;
                                break;
                            case ColliderCacheData.CacheMode.None:
                                float rounded = Mathf.Round(scale / coefficientCache);
                                scale = coefficientCache * rounded;
                                break;
                            default:
                                break;
                        }
                    }
                    caches.Add(new ColliderCacheData(scale, boxCollider, null, null, id));

                    Debug.Log($"No found {nameof(BlobAssetReference<Collider>)} with scale :{scale} and id :{id} from cache, create an new instance and add it to cache");
                }
                else
                {
                    physicsCol.Value = cacheData.mainCache;
                }


            }


            // Writes back so the entity uses the new or cached blob.
            entityManager.SetComponentData(entity, physicsCol);
        }

        /// <summary>
        /// Reads the entity's box geometry, or each child's for a compound, divides Size and Center
        /// by defaultScale, appends the array to defaultGeometriesList and returns it. Example:
        /// Size (2, 4, 2) and Center (0, 2, 0) with defaultScale 2 are stored as Size (1, 2, 1) and
        /// Center (0, 1, 0); BevelRadius and Orientation are kept unchanged. Every call adds a new
        /// entry, so call order fixes the index used later.
        /// </summary>
        public unsafe BoxGeometry[] GetDefaultBoxGeometry(EntityManager entityManager, Entity rootEntity, float defaultScale = 1f)
        {

            var physicsCol = entityManager.GetComponentData<PhysicsCollider>(rootEntity);
            if (physicsCol.Value.Value.Type == ColliderType.Compound)
            {
                var compoundChildren = (CompoundCollider*)physicsCol.ColliderPtr;
                var defaultGeosCount = compoundChildren->NumChildren;
                var defaultGeometry = new BoxGeometry[defaultGeosCount];
                for (int i = 0; i < defaultGeosCount; i++)
                {
                    // Each child is read as a BoxCollider, so the compound is expected to hold
                    // only boxes.
                    var boxDefaultCol = (BoxCollider*)compoundChildren->Children[i].Collider;
                    defaultGeometry[i] = boxDefaultCol->Geometry;
                    defaultGeometry[i].Size /= defaultScale;
                    defaultGeometry[i].Center /= defaultScale;
                }

                defaultGeometriesList.Add(defaultGeometry);
                return defaultGeometry;
            }
            else if (physicsCol.Value.Value.Type == ColliderType.Box)
            {
                var defaultGeometry = new BoxGeometry[1];
                var boxDefaultCol = (BoxCollider*)physicsCol.ColliderPtr;
                var boxDefaultGeo = boxDefaultCol->Geometry;

                defaultGeometry[0] = boxDefaultGeo;
                defaultGeometry[0].Size /= defaultScale;
                defaultGeometry[0].Center /= defaultScale;
                defaultGeometriesList.Add(defaultGeometry);
                return defaultGeometry;
            }

            // Any collider type other than Compound or Box ends here, and nothing is added to the
            // list.
            throw new Exception("Check collider type again");
        }

        /// <summary>
        /// Returns the Size of the entity's collider read as a BoxCollider, converted from float3
        /// to Vector3; it is meaningful only when that collider is a single box.
        /// </summary>
        public unsafe Vector3 TestBoxScale(EntityManager entityManager, Entity alternateAttackEntity)
        {
            var physicsCol = entityManager.GetComponentData<PhysicsCollider>(alternateAttackEntity);
            var childrenBoxCol = (BoxCollider*)physicsCol.ColliderPtr;
            return childrenBoxCol->Geometry.Size;
        }
    }
}
