// Converts the EntityPropManifest's props and status indicators once per world and hands out the prefab entities.
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    public class EntityPropProvider : IEntityPropProvider
    {
        /// <summary>
        /// The world the current prefabs were converted for. ClearManagedEntities sets it to null,
        /// which makes the next Initialize convert again.
        /// </summary>
        private World _world;
        /// <summary>
        /// Tracked apart from _world so that clearing keeps the store. Re-initializing in the same
        /// world reuses the store instead of disposing it.
        /// </summary>
        private World _storeWorld;
        private BlobAssetStore _blobAssetStore;
        private readonly Dictionary<EntityPropID, Entity> _props = new Dictionary<EntityPropID, Entity>();
        private readonly List<ConvertedStatusIndicator> _statusIndicators = new List<ConvertedStatusIndicator>();

        public void Initialize()
        {
            var world = World.DefaultGameObjectInjectionWorld;
            // Repeated calls for the same world return at once, so the prefabs are converted only
            // once per world.
            if (_world == world)
            {
                return;
            }
            // The old world's Entity handles mean nothing in the new world, so both maps are
            // emptied before converting.
            ClearManagedEntities();
            _world = world;
            // The store holds the prefabs' blobs: kept for their world, disposed when a new world is converted.
            if (_storeWorld != world)
            {
                _blobAssetStore?.Dispose();
                _blobAssetStore = new BlobAssetStore();
                _storeWorld = world;
            }
            var manifest = Resources.Load<EntityPropManifest>("Manifests/EntityPropManifest");
            var settings = GameObjectConversionSettings.FromWorld(world, _blobAssetStore);
            foreach (var props in new[] { manifest.props, manifest.breakProps })
            {
                foreach (var prop in props)
                {
                    // The first entry with a given propID wins, and props are read before
                    // breakProps. Later duplicates are skipped and never converted.
                    if (!_props.ContainsKey(prop.propID))
                    {
                        _props[prop.propID] = GameObjectConversionUtility.ConvertGameObjectHierarchy(prop.prefab, settings);
                    }
                }
            }
            foreach (var info in manifest.statusIndicators)
            {
                var prefab = GameObjectConversionUtility.ConvertGameObjectHierarchy(info.prefab, settings);
                // Indicators are not keyed, so every entry is converted and added. A missing
                // low-quality prefab falls back to the main one, and a missing additional prefab
                // gives Entity.Null.
                _statusIndicators.Add(new ConvertedStatusIndicator
                {
                    statusID = info.statusID,
                    entityPrefab = prefab,
                    entityPrefabLowQuality = info.prefabLowQuality != null
                        ? GameObjectConversionUtility.ConvertGameObjectHierarchy(info.prefabLowQuality, settings) : prefab,
                    additionalEntityPrefab = info.additionalPrefab != null
                        ? GameObjectConversionUtility.ConvertGameObjectHierarchy(info.additionalPrefab, settings) : Entity.Null
                });
            }
        }

        public Entity GetConvertedEntityProp(EntityPropID propID)
        {
            // An unknown id gives Entity.Null rather than throwing.
            return _props.TryGetValue(propID, out var entity) ? entity : Entity.Null;
        }

        public List<ConvertedStatusIndicator> GetConvertedStatusIndicators()
        {
            // Returns the live list, which ClearManagedEntities and a change of world empty in
            // place.
            return _statusIndicators;
        }

        public void ClearManagedEntities()
        {
            _props.Clear();
            _statusIndicators.Clear();
            _world = null;
        }
    }
}
