// Converts the EntityPropManifest's props and status indicators once per world and hands out the prefab entities.
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    public class EntityPropProvider : IEntityPropProvider
    {
        private World _world;

        public Dictionary<EntityPropID, Entity> ConvertedProps { get; } = new Dictionary<EntityPropID, Entity>();
        public List<ConvertedStatusIndicator> ConvertedStatusIndicators { get; } = new List<ConvertedStatusIndicator>();

        public void Initialize()
        {
            var world = World.DefaultGameObjectInjectionWorld;
            if (_world == world)
            {
                return;
            }
            ClearManagedEntities();
            _world = world;
            var manifest = Resources.Load<EntityPropManifest>("Manifests/EntityPropManifest");
            if (manifest == null)
            {
                return;
            }
            var settings = GameObjectConversionSettings.FromWorld(world, new BlobAssetStore());
            foreach (var props in new[] { manifest.props, manifest.breakProps })
            {
                foreach (var prop in props)
                {
                    if (prop.prefab != null && !ConvertedProps.ContainsKey(prop.propID))
                    {
                        ConvertedProps[prop.propID] = GameObjectConversionUtility.ConvertGameObjectHierarchy(prop.prefab, settings);
                    }
                }
            }
            foreach (var info in manifest.statusIndicators)
            {
                if (info.prefab == null)
                {
                    continue;
                }
                var prefab = GameObjectConversionUtility.ConvertGameObjectHierarchy(info.prefab, settings);
                ConvertedStatusIndicators.Add(new ConvertedStatusIndicator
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
            return ConvertedProps.TryGetValue(propID, out var entity) ? entity : Entity.Null;
        }

        public List<ConvertedStatusIndicator> GetConvertedStatusIndicators()
        {
            return ConvertedStatusIndicators;
        }

        public void ClearManagedEntities()
        {
            ConvertedProps.Clear();
            ConvertedStatusIndicators.Clear();
            _world = null;
        }
    }
}
