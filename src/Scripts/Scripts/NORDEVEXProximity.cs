/*
 * Builds lookups of targetable units and unbroken props around the hero, rebuilt on every update,
 * and answers static queries against them from other code. OnUpdate clears the shared static
 * containers. Two scheduled jobs then bucket each entity by its distance from the hero into
 * distanceMap and by its x/z grid cell into coordHashMap. Finally, up to maxTargetCount nearest
 * positions are copied into nearestTargetCache. The query methods read these containers on the
 * main thread, so they see the last completed update, and ready guards them between OnCreate and
 * OnDestroy. Priority spots form a separate timed list that removes positions from the
 * priority-aware nearest queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    [UpdateAfter(typeof(SeekTargetSystem))]
    public partial class ProximitySystem : SystemBase, IDynamicResolveSystem
    {
        /// <summary>
        /// Supplies the hero position each update; it stays null until Resolve runs, which is why
        /// OnUpdate checks _resolved before touching it.
        /// </summary>
        private IHeroPositionProvider _positionProvider;

        /// <summary>
        /// Half-width, on x and on z, of the square around the hero whose entities enter
        /// coordHashMap; a unit 23 units away on x and 5 on z is kept, one 24 away on either axis
        /// is not.
        /// </summary>
        public float                                                          coordSystemMaxDistance = 24;
        public float                                                          maxDistance            = 32;
        /// <summary>
        /// Upper bound on how many positions OnUpdate stores in nearestTargetCache, and that list's
        /// initial capacity.
        /// </summary>
        public int                                                            maxTargetCount         = 32;
        /// <summary>
        /// Width of one distance bucket: an entity 3.1 units from the hero goes under key floor(3.1
        /// / 0.25) = 12, so key k covers distances from k * 0.25 up to (k + 1) * 0.25.
        /// </summary>
        public static  float                                                  distanceResolution     = 0.25f;
        /// <summary>
        /// Cell size of the x/z grid: a position at x 5.3, z -0.5 lands in cell (floor(5.3 / 2),
        /// floor(-0.5 / 2)) = (2, -1).
        /// </summary>
        public static  float                                                  coordResolution        = 2;
        /// <summary>
        /// Distance bucket key to every entity within 60 units of the hero, with its position,
        /// entity and priority; one key holds many entries.
        /// </summary>
        public static  NativeParallelMultiHashMap<int, CachedTarget>          distanceMap;
        /// <summary>
        /// Keys present in distanceMap, so queries can skip empty buckets and enumerate the
        /// occupied ones.
        /// </summary>
        public static  NativeParallelHashSet<int>                             distanceHashSet;
        /// <summary>
        /// Positions of the nearest targets found by the last update, nearest buckets first; read
        /// by the cache-based random pickers.
        /// </summary>
        public static  NativeList<float3>                                     nearestTargetCache;
        /// <summary>
        /// Grid cells that received at least one entry in coordHashMap during the last update.
        /// </summary>
        public static  NativeParallelHashSet<int2>                            coordHashSet;
        /// <summary>
        /// Query for SeekTarget entities, built in OnCreate and used by
        /// GetRandomTargetsForLightningAmulet to return early when no seeker exists.
        /// </summary>
        private static EntityQuery                                            seekQuery;
        /// <summary>
        /// Grid cell key to every entity inside the coordSystemMaxDistance square, used by the area
        /// and chain queries.
        /// </summary>
        public static  NativeParallelMultiHashMap<int2, Target>               coordHashMap;
        /// <summary>
        /// True from OnCreate until OnDestroy; the static queries test it before reading containers
        /// that only exist in that window.
        /// </summary>
        public static  bool                                                   ready = false;

        /// <summary>
        /// Timed areas registered through AddPrioritySpot; expired ones are removed at the start of
        /// each update.
        /// </summary>
        private static NativeList<PrioritySpot> _prioritySpots;
        private bool                            _resolved;
        
        /// <summary>
        /// Empties every cache and stops OnUpdate from rebuilding them until Resolve is called
        /// again, so queries in between find no targets.
        /// </summary>
        public void UnResolve()
        {
            ClearCaches();
            _resolved = false;
        }
        
        public void Resolve()
        {
            // Fetches the hero position provider from the shared container; OnUpdate does nothing
            // until this has happened.
            _positionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
            _resolved         = true;
        }
        
        protected override void OnCreate()
        {
            // All containers are Persistent because they live across frames until OnDestroy
            // disposes them.
            distanceMap        = new NativeParallelMultiHashMap<int, CachedTarget>(512, Allocator.Persistent);
            distanceHashSet    = new NativeParallelHashSet<int>(128, Allocator.Persistent);
            nearestTargetCache = new NativeList<float3>(maxTargetCount, Allocator.Persistent);
            // Grid cells per side of the tracked square: round(24 / 2) + 1 = 13 cells each way,
            // times 2 gives 26, so the set starts with 26 * 26 = 676 slots.
            var d = (int)(math.round(coordSystemMaxDistance / coordResolution) + 1) * 2;
            var size = d * d;
            coordHashSet    = new NativeParallelHashSet<int2>(size, Allocator.Persistent);
            coordHashMap    = new NativeParallelMultiHashMap<int2, Target>(512, Allocator.Persistent);
            _prioritySpots = new NativeList<PrioritySpot>(128, Allocator.Persistent);
            // Set once all containers above are allocated; seekQuery is assigned just after.
            ready           = true;

            // Any entity carrying SeekTarget matches, whatever its other components.
            seekQuery = GetEntityQuery(new EntityQueryDesc
            {
                All = new ComponentType[]
                {
                    typeof(SeekTarget)
                }
            });
        }

        protected override void OnDestroy()
        {
            // Cleared before disposal so the static queries stop reading containers that are about
            // to be freed.
            ready = false;
            distanceMap.Dispose();
            distanceHashSet.Dispose();
            nearestTargetCache.Dispose();
            coordHashMap.Dispose();
            coordHashSet.Dispose();
            _prioritySpots.Dispose();
        }
        
        /// <summary>
        /// Appends a new spot after replacing each existing spot it intersects with that spot's
        /// BumpedPriority copy; the new spot keeps the priority it was given.
        /// </summary>
        public static void AddPrioritySpot(PrioritySpot spot)
        {
            // increment all overlapping spots.
            for (int n = _prioritySpots.Length - 1; n >= 0 ; n--)
            {
                if (_prioritySpots[n].Intersect(spot))
                {
                    // NativeList indexers return copies, so the bumped struct has to be written
                    // back into the list.
                    _prioritySpots[n] = _prioritySpots[n].BumpedPriority();
                }
            }

            // add new spot
            _prioritySpots.Add(spot);
        }
        
        /// <summary>
        /// Ages each spot by deltaTime and drops those whose life reaches zero or below. Walking
        /// backwards keeps RemoveAt from shifting an unvisited spot into the slot just checked.
        /// </summary>
        static void ProcessPrioritySpotsLifetime(float deltaTime)
        {
            for (int n = _prioritySpots.Length - 1; n >= 0 ; n--)
            {
                var spot = _prioritySpots[n];
                spot.life -= deltaTime;
                if (spot.life > 0)
                {
                    // Writes the decremented copy back; changing the local alone would leave the
                    // stored spot unchanged.
                    _prioritySpots[n] = spot;
                }
                else
                {
                    _prioritySpots.RemoveAt(n);
                }
            }
        }
        
        /// <summary>
        /// True when any spot contains the position and has priority at least the given value; with
        /// no spots it returns false. For a requested priority of 2, a covering spot of priority 3
        /// matches, one of priority 1 does not.
        /// </summary>
        public static bool IsInsidePrioritySpot(float3 position, int priority)
        {
            for (int n = 0; n < _prioritySpots.Length ; n++)
            {
                if (_prioritySpots[n].Contain(position) && _prioritySpots[n].priority >= priority)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Empties the lookups when the system stops updating, so queries do not return positions
        /// from a frame that is no longer current.
        /// </summary>
        protected override void OnStopRunning()
        {
            ClearCaches();
        }

        /// <summary>
        /// Clears the containers without freeing them; priority spots are left as they are.
        /// </summary>
        static void ClearCaches()
        {
            distanceHashSet.Clear();
            distanceMap.Clear();
            coordHashSet.Clear();
            coordHashMap.Clear();
            nearestTargetCache.Clear();
        }

        protected override void OnUpdate()
        {
            // Without a hero position source, nothing is rebuilt and the containers keep their
            // previous contents.
            if (!_resolved)
            {
                return;
            }
            var targetPos     = _positionProvider.TargetPosition3;

            // These locals shadow the static seekQuery and only count seekers and breakable props
            // for capacity planning.
            var seekQuery = GetEntityQuery(ComponentType.ReadWrite<SeekTarget>());
            var obsQuery = GetEntityQuery(ComponentType.ReadWrite<BreakablePropComponent>());

            // Reserves room for every seeker and prop plus 256 spare entries; with 300 seekers and
            // 40 props the maps are grown to at least 596 before the jobs fill them.
            var reservedCount = seekQuery.CalculateEntityCount() + obsQuery.CalculateEntityCount() + 256;
            
            // Spots age once per update using this frame's delta time.
            ProcessPrioritySpotsLifetime(Time.DeltaTime);

            distanceHashSet.Clear();
            distanceMap.Clear();
            // Capacity is only raised, never lowered, so a crowded frame keeps its larger
            // allocation afterwards.
            if (reservedCount > distanceMap.Capacity)
            {
                distanceMap.Capacity = reservedCount;
            }

            coordHashSet.Clear();
            coordHashMap.Clear();
            if (reservedCount > coordHashMap.Capacity)
            {
                coordHashMap.Capacity = reservedCount;
            }

            // Scheduled ForEach lambdas capture locals rather than fields of the system, so each
            // container and setting is copied into a local first; the copies refer to the same
            // native storage as the statics.
            var        distanceMapLocal            = distanceMap;
            var        distanceSetLocal            = distanceHashSet;
            var        coordHashSetLocal           = coordHashSet;
            var        coordHashMapLocal           = coordHashMap;
            var        coordSystemMaxDistanceLocal = coordSystemMaxDistance;
            var        coordResolutionLocal        = coordResolution;
            var        distanceResolutionVar       = distanceResolution;

            // Runs as one single-threaded job through Schedule and writes straight into the shared
            // containers; the prop job below is chained after it through the system Dependency, so
            // the two never write at the same time.
            Entities
                .ForEach((Entity en, ref SeekTarget st, ref Translation trans, ref UnitMoveComponent um) =>
                {
                    // Units with a NaN x or z position, or flagged invulnerable, dead or
                    // untargetable, enter neither map.
                    if (!math.isnan(trans.Value.x) && !math.isnan(trans.Value.z) && !um.invulnerable && !um.die && !um.untargetable)
                    {

                        var d = math.distance(targetPos, trans.Value);
                        // Only units within 60 units of the hero, measured in 3D including height,
                        // enter the distance buckets.
                        if (d < 60)
                        {
                            var key = (int)math.floor(d / distanceResolutionVar);
                            distanceSetLocal.Add(key);
                            // Boss wins over elite when both flags are set; every other unit is
                            // Normal.
                            var priority = EntityPriority.Normal;
                            if (um.isBoss)
                            {
                                priority = EntityPriority.Boss;
                            }else if (um.isElite)
                            {
                                priority = EntityPriority.Elite;
                            }
                            distanceMapLocal.Add(key, new CachedTarget {position = trans.Value, entity = en, priority = priority});
                        }
                        // The grid test uses the larger of the x and z offsets, so it covers a
                        // square around the hero and ignores height, unlike the distance test
                        // above.
                        if (math.max(math.abs(targetPos.x - trans.Value.x), math.abs(targetPos.z - trans.Value.z)) < coordSystemMaxDistanceLocal)
                        {
                            // floor sends negative coordinates downward, so x -0.5 goes to cell -1
                            // rather than 0, keeping every cell 2 units wide across zero.
                            var searchKey = new int2((int)math.floor(trans.Value.x / coordResolutionLocal), (int)math.floor(trans.Value.z / coordResolutionLocal));
                            coordHashSetLocal.Add(searchKey);
                            coordHashMapLocal.Add(searchKey, new Target {position = trans.Value, entity = en});
                        }
                    }
                }).Schedule();

            Entities
                .ForEach((Entity en, ref BreakablePropComponent bp, ref Translation trans) =>
                {
                    // Broken props, props flagged isBreakProp and ground props are skipped; the
                    // rest use the same 60 unit and square tests as units.
                    if (bp.isBroken || bp.isBreakProp || bp.isGround)
                    {
                        return;
                    }
                    var d = math.distance(targetPos, trans.Value);
                    if (d < 60)
                    {
                        var key = (int)math.floor(d / distanceResolutionVar);
                        distanceSetLocal.Add(key);
                        // Chests get the Chest priority and other props the Prop priority.
                        distanceMapLocal.Add(key, new CachedTarget {position = trans.Value, entity = en, priority = bp.isChest ? EntityPriority.Chest : EntityPriority.Prop});
                    }
                    if (math.max(math.abs(targetPos.x - trans.Value.x), math.abs(targetPos.z - trans.Value.z)) < coordSystemMaxDistanceLocal)
                    {
                        var searchKey = new int2((int)math.floor(trans.Value.x / coordResolutionLocal), (int)math.floor(trans.Value.z / coordResolutionLocal));
                        coordHashSetLocal.Add(searchKey);
                        coordHashMapLocal.Add(searchKey, new Target {position = trans.Value, entity = en});
                    }
                }).Schedule();

            // Waits for both jobs, since NearestTargets below and every static query read the
            // containers on the main thread.
            Dependency.Complete();
            nearestTargetCache.Clear();
            // Takes up to maxTargetCount positions from 0 to 60 units, walking buckets nearest
            // first; the Temp list is copied into the persistent cache and disposed at once.
            var nearest = NearestTargets(0, 60, maxTargetCount);
            nearestTargetCache.AddRange(nearest.AsArray());
            nearest.Dispose();
        }
        
        /// <summary>
        /// Returns the fixed value 2, not the coordResolution field, so it does not follow changes
        /// to that field.
        /// </summary>
        public static float HashMapResolution()
        {
            return 2;
        }
        /// <summary>
        /// Blank means no tracked entity in the grid cell containing loc. The key is built with the
        /// given resolution but matched against keys built from coordResolution, and only the
        /// square around the hero is tracked, so outside it every location reads blank.
        /// </summary>
        public static bool IsLocationBlank(float3 loc, float coordResolution)
        {
            var key = new int2((int)math.floor(loc.x / coordResolution), (int)math.floor(loc.z / coordResolution));
            if (coordHashMap.ContainsKey(key))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Uses the current coordResolution, matching how the update keyed the grid.
        /// </summary>
        public static bool IsLocationBlank(float3 loc)
        {
            return IsLocationBlank(loc, coordResolution);
        }

        /// <summary>
        /// Draws count times with replacement. Each draw picks one occupied distance bucket whose
        /// lower bound is within withinR of the hero, then a random entry of that bucket whose x
        /// and z offsets from sourcePosition are both within withinR. Draws that find no such entry
        /// add nothing, so the result can hold fewer than count positions, or repeats. The list is
        /// Persistent and must be disposed by the caller.
        /// </summary>
        public static NativeList<float3> RandomTargetsFromHero(float withinR, int count, float3 sourcePosition, uint seed)
        {
            var ret = new NativeList<float3>(0, Allocator.Persistent);
            // Snapshot of the occupied bucket keys; its order follows the set's internal layout.
            var set = distanceHashSet.ToNativeArray(Allocator.Temp);
            var nativeKeys = new NativeList<int>(count, Allocator.Temp);
            foreach (var distance in set)
            {
                var key = distance;
                // key * distanceResolution is the bucket's smallest distance, so with withinR 5
                // keys up to 20 survive and key 21 (5.25) is dropped.
                if (key * distanceResolution > withinR)
                {
                    continue;
                }
                nativeKeys.Add(key);
            }

            var candidates = new NativeList<float3>(0, Allocator.Temp);

            
            var rand = new Unity.Mathematics.Random(seed);
            // With no qualifying bucket the loop is skipped and an empty list comes back.
            if (nativeKeys.Length > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    var selectRange = rand.NextInt(0, nativeKeys.Length);
                    var key         = nativeKeys[selectRange];
                    candidates.Clear();

                    if (distanceMap.TryGetFirstValue(key, out var target, out var iterator))
                    {
                        do
                        {
                            var deltaX = math.abs(target.position.x - sourcePosition.x);
                            var deltaZ = math.abs(target.position.z - sourcePosition.z);
                            // Square test against sourcePosition, not the hero: the bucket key
                            // only bounds the distance from the hero at the last update.
                            if (deltaX <= withinR && deltaZ <= withinR)
                            {
                                candidates.Add(target.position);
                            }
                        } while (distanceMap.TryGetNextValue(out target, ref iterator));
                    }

                    if (candidates.Length <= 0)
                    {
                        continue;
                    }

                    // Uses the same seeded Random as the bucket choice, so a given seed and the
                    // same map contents repeat the same picks.
                    var selectTarget = rand.NextInt(0, candidates.Length); 
                    var position     = candidates[selectTarget];
                    ret.Add(position);
                }
            }

            // Temp scratch containers are freed here; only ret outlives the call.
            candidates.Dispose();
            nativeKeys.Dispose();
            set.Dispose();

            return ret;
        }

        /// <summary>
        /// Same drawing as RandomTargetsFromHero, but returns a managed List, so the caller has
        /// nothing to dispose.
        /// </summary>
        public static List<float3> RandomTargetListFromHero(float withinR, int count, float3 sourcePosition, uint seed)
        {
            var ret = new List<float3>();
            var set = distanceHashSet.ToNativeArray(Allocator.Temp);
            var nativeKeys = new NativeList<int>(count, Allocator.Temp);
            foreach (var distance in set)
            {
                var key = distance;
                if (key * distanceResolution > withinR)
                {
                    continue;
                }
                nativeKeys.Add(key);
            }

            var candidates = new NativeList<float3>(0, Allocator.Temp);

            
            var rand = new Unity.Mathematics.Random(seed);
            if (nativeKeys.Length > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    var selectRange = rand.NextInt(0, nativeKeys.Length);
                    var key         = nativeKeys[selectRange];
                    candidates.Clear();

                    if (distanceMap.TryGetFirstValue(key, out var target, out var iterator))
                    {
                        do
                        {
                            var deltaX = math.abs(target.position.x - sourcePosition.x);
                            var deltaZ = math.abs(target.position.z - sourcePosition.z);
                            if (deltaX <= withinR && deltaZ <= withinR)
                            {
                                candidates.Add(target.position);
                            }
                        } while (distanceMap.TryGetNextValue(out target, ref iterator));
                    }

                    if (candidates.Length <= 0)
                    {
                        continue;
                    }

                    var selectTarget = rand.NextInt(0, candidates.Length); 
                    var position     = candidates[selectTarget];
                    ret.Add(position);
                }
            }

            candidates.Dispose();
            nativeKeys.Dispose();
            set.Dispose();

            return ret;
        }

        /// <summary>
        /// Copies the whole nearest cache into a managed list and hands it to RGUtility.RandomPick
        /// with count clamped to the list size, so asking for 10 with 4 cached passes 4. When not
        /// ready, or with an empty cache, it returns an empty list without calling RandomPick.
        /// </summary>
        public static List<float3> NearestTargetsFromCache(int count, URandom random)
        {
            var ret = new List<float3>();
            if (ready)
            {
                for (int i = 0; i < nearestTargetCache.Length; i++)
                {
                    ret.Add(nearestTargetCache[i]);
                }

                if (ret.Count == 0)
                {
                    return ret;
                }
                else
                {
                    count = math.min(count, ret.Count);
                    return RGUtility.RandomPick(random, ret, count);
                }
            }
            else
            {
                return ret;
            }
        }

        /// <summary>
        /// Keeps cached positions strictly closer than radius to pos, passes them to
        /// RGUtility.RandomPick with count clamped to how many passed, then sorts the returned ones
        /// nearest first relative to pos.
        /// </summary>
        public static List<float3> NearestTargetsFromCache(float3 pos, float radius, int count, URandom rand)
        {
            var ret = new List<float3>();
            if (ready)
            {
                for (int i = 0; i < nearestTargetCache.Length; i++)
                {
                    if (math.distance(pos, nearestTargetCache[i]) < radius)
                    {
                        ret.Add(nearestTargetCache[i]);
                    }
                }

                if (ret.Count == 0)
                {
                    return ret;
                }
                else
                {
                    count = math.min(count, ret.Count);
                    var picked = RGUtility.RandomPick(rand, ret, count);
                    // Sorting happens after the pick, so it orders the result but does not decide
                    // which positions were chosen.
                    return picked.OrderBy(target => math.distance(pos, target)).ToList();
                }
            }
            else
            {
                return ret;
            }
        }

        /// <summary>
        /// Returns one cached position chosen through rand.Next and sets success. With no cache or
        /// an empty one it returns the zero vector and success false, so callers must check success
        /// rather than the value.
        /// </summary>
        public static float3 NextRandomTarget(URandom rand, out bool success)
        {
            if (ready && nearestTargetCache.Length > 0)
            {
                var idx = rand.Next(0, nearestTargetCache.Length - 1);
                success = true;
                return nearestTargetCache[idx];
            }
            else
            {
                success = false;
                return new float3(0);
            }
        }

        /// <summary>
        /// Collects tracked entities whose 3D distance from fromLocation lies between minRadius and
        /// radius inclusive, scanning grid cells around it, then draws up to targetCount of them
        /// without replacement. With onePerKey, each scanned cell offers one random candidate;
        /// otherwise it offers all of them. The result uses Allocator.Temp.
        /// </summary>
        public static NativeList<Target> GetRandomTargets(uint seed, float3 fromLocation, float minRadius, float radius, int targetCount = 1, bool onePerKey = true)
        {
            // get required tiles count to cover dist
            var res = coordResolution;
            // Cells per side: radius 5 with cell size 2 gives (int)(5 / 2) = 2, so i and j run
            // from -2 to 1 and probe x offsets -4, -2, 0 and 2 from fromLocation.
            var rad = (int)(math.ceil(radius) / res);
            var len = rad * 2;
            // Initial capacity of one slot per probed cell; with onePerKey false it grows as
            // needed.
            var ret = new NativeList<Target>(len * len, Allocator.Temp);

            var candidates = new NativeList<Target>(Allocator.Temp);
            var targets = new NativeList<Target>(targetCount, Allocator.Temp);
            // Before OnCreate or after OnDestroy an empty list is returned.
            if (!ready)
            {
                return targets;
            }
                
            var rand = new Unity.Mathematics.Random(seed);
            for (int i = -rad; i < rad; i++)
            {
                for (int j = -rad; j < rad; j++)
                {
                    candidates.Clear();
                    // loop given area
                    var searchKey = new int2((int)math.floor((fromLocation.x + i*res) / coordResolution), (int)math.floor((fromLocation.z + j*res) / coordResolution));

                    if (coordHashMap.TryGetFirstValue(searchKey, out var target, out var iterator))
                    {
                        do
                        {
                            var distance = math.distance(target.position, fromLocation);
                            // Height counts here, since math.distance uses all three axes, while
                            // the grid itself was filled by x and z only.
                            if (distance <= radius && distance >= minRadius)
                            {
                                candidates.Add(new Target(target.position, target.entity));
                            }
                        } while (coordHashMap.TryGetNextValue(out target, ref iterator));
                    }

                    if (candidates.Length > 0)
                    {
                        if (onePerKey)
                        {
                            ret.Add(candidates[rand.NextInt(0, candidates.Length)]);
                        }
                        else
                        {
                            ret.AddRange(candidates.AsArray());
                        }
                    }
                }
            }

            candidates.Dispose();
            if (ret.Length > 0)
            {
                // Draws without replacement: each chosen entry is removed from ret, so targetCount
                // 3 over 5 entries gives 3 distinct entries and targetCount 8 gives all 5.
                var count = math.min(targetCount, ret.Length);
                for (int a = 0; a < count; a++)
                {
                    var num = rand.NextInt(0, ret.Length);
                    targets.Add(ret[num]); 
                    ret.RemoveAt(num);
                }
                return targets;
            }
            else
            {
                ret.Dispose();
                return targets;
            }
        }

        /// <summary>
        /// Lists every tracked entity in the cells around source that is not already in discarded,
        /// does not sit at source or originSource (within 0.01 on x and z), and, when
        /// getGroundEnemies is set, lies below groundHeight. No distance test is applied, so the
        /// reach is the square of scanned cells. Each entry carries its grid cell, so the caller
        /// can add it to discarded under the same key.
        /// </summary>
        private static List<(int2,float3)> GetLastEnemyInChain(float3 source, float3 originSource, float radius, float hashMapResolution, NativeParallelMultiHashMap<int2, float3> discarded, bool getGroundEnemies, float groundHeight)
        {
            // get required tiles count to cover dist
            var rad = (int)(math.ceil(radius) / hashMapResolution);
            var ret = new List<(int2, float3)>();

            for (int i = -rad; i < rad; i++)
            {
                for (int j = -rad; j < rad; j++)
                {
                    // Offsets step by hashMapResolution, but keys are always built with
                    // coordResolution, so they match the keys the update wrote and the keys in
                    // discarded.
                    var searchKey = new int2((int)math.floor((source.x + i * hashMapResolution) / coordResolution), (int)math.floor((source.z + j * hashMapResolution) / coordResolution));

                    if (coordHashMap.TryGetFirstValue(searchKey, out var target, out var iterator)) // for each hash on the search map.
                    {
                        do
                        {
                            bool skip = false;
                            
                            // Discarded positions are keyed by cell, so only entries from the same
                            // cell need comparing.
                            if (discarded.TryGetFirstValue(searchKey, out var val, out var it)) // for each hash in discard map
                            {
                                do
                                {
                                    // if the discard map contains the position in the hash of this pos, and the x,z pairs are close enough,
                                    if (math.abs(val.x - target.position.x) < 0.01f && math.abs(val.z - target.position.z) < 0.01f) 
                                    {
                                        skip = true;
                                        break;
                                    }
                                } while (discarded.TryGetNextValue(out val, ref it));
                            }

                            if (skip)
                            {
                                continue;
                            }

                            // if not,
                            // The original Source.
                            if (math.abs(source.x - target.position.x) <= 0.01f && math.abs(source.z - target.position.z) <= 0.01f)
                            {
                                // Skips the chain's own start, the primary target, so the chain
                                // never points back at it.
                                continue;
                            }
                            
                            // if the original source, do not enter results
                            if (math.abs(originSource.x - target.position.x) <= 0.01f && math.abs(originSource.z - target.position.z) <= 0.01f)
                            {
                                // Skips anything at the hero position passed as originSource.
                                continue;
                            }
                            
                            // Only ground enemies below the given height?
                            if (getGroundEnemies && target.position.y >= groundHeight)
                            {
                                // When ground enemies are requested, only positions strictly below
                                // groundHeight pass.
                                continue;
                            }

                            ret.Add((searchKey, target.position));
                        } while (coordHashMap.TryGetNextValue(out target, ref iterator)); // for each hash on the search map.
                    }
                }
            }

            return ret;
            
        }
        
        /// <summary>
        /// Builds up to targetCount two-hop chains starting near sourcePos. It first takes one
        /// random candidate per probed cell around sourcePos. It then draws primaries from those
        /// without replacement and, for each one, picks a random secondary from nearby cells that
        /// no chain has used. Pairs without a secondary carry NaN in the second column. It returns
        /// an empty list when not ready or when no SeekTarget entity exists.
        /// </summary>
        public static List<float3x2> GetRandomTargetsForLightningAmulet(uint seed, float3 sourcePos, float radiusFirst, float radiusSecond, int targetCount, float hashMapResolution1, float hashMapResolution2, bool getGroundEnemies = true, bool debug = false, float groundHeight = 0.1f)
        {
            // Probes per side for the primary scan: radiusFirst 6 with hashMapResolution1 2 gives
            // 3, covering offsets -6 to 4.
            var r1 = (int)(math.ceil(radiusFirst) / hashMapResolution1);
            var l1 = r1 * 2;
            
            var candidates = new NativeList<float3>(Allocator.Temp);
            var selected = new NativeList<float3>(targetCount, Allocator.Temp);
            // Positions already used as a primary or secondary, keyed by grid cell; it keeps
            // chains from sharing targets.
            var discarded = new NativeParallelMultiHashMap<int2, float3>(coordHashMap.Capacity, Allocator.Temp);
            var ret = new List<float3x2>();
            // Capacity of one primary per probed cell.
            var primTargets = new List<(int2, float3)>(l1 * l1); // From Hero
            var rand = new Unity.Mathematics.Random(seed);

            if (!ready)
            {
                selected.Dispose();
                discarded.Dispose();
                candidates.Dispose();
                return ret;
            }
            
            // Uses the static query from OnCreate and counts SeekTarget entities at call time, not
            // at the last update.
            if (seekQuery.CalculateEntityCount() == 0)
            {
                selected.Dispose();
                discarded.Dispose();
                candidates.Dispose();
                return ret;
            }
            
            // Collect primary targets
            for (int i = -r1; i < r1; i++)
            {
                for (int j = -r1; j < r1; j++)
                {
                    // Clear candidate list
                    candidates.Clear();

                    // Calculate Location Index
                    var searchKey = new int2((int)math.floor((sourcePos.x + i * hashMapResolution1) / coordResolution), (int)math.floor((sourcePos.z + j * hashMapResolution1) / coordResolution));

                    // Get all entities within the location index
                    if (coordHashMap.TryGetFirstValue(searchKey, out var target, out var iterator))
                    {
                        do
                        {
                            // Throw out if the target comes out at the exact-ish origin.
                            if (math.abs(sourcePos.x - target.position.x) <= 0.01f &&
                                math.abs(sourcePos.z - target.position.z) <= 0.01f)
                                continue;

                            // When ground enemies are requested, anything at or above groundHeight
                            // is left out of the primaries.
                            if (getGroundEnemies && target.position.y >= groundHeight)
                            {
	                            continue;
                            }

                            candidates.Add(target.position);
                        } while (coordHashMap.TryGetNextValue(out target, ref iterator));
                    }

                    // At most one primary per probe, chosen with the seeded Random.
                    if (candidates.Length > 0)
                    {
                        // Pick one enemy
                        var k      = rand.NextInt(0, candidates.Length);
                        var result = candidates[k];
                        primTargets.Add((searchKey, result));
                    }
                }
            }
            
            // To Secondary Targets
            
            if (primTargets.Count > 0)
            {
                // Loops until targetCount primaries are selected or none remain; each pass removes
                // one entry from primTargets, so the loop ends.
                while (true)
                {
                    if (selected.Length == targetCount)
                        break;

                    var discardPri = false;
                    // Pick one prim Targets
                    var k = rand.NextInt(0, primTargets.Count);
                    // check if already processed as discarded first.
                    if (discarded.TryGetFirstValue(primTargets[k].Item1, out var val, out var it))
                    {
                        do
                        {
                            if (math.abs(val.x - primTargets[k].Item2.x) < 0.01f && math.abs(val.z - primTargets[k].Item2.z) < 0.01f)
                            {
                                discardPri = true;
                                break;
                            }
                        } while (discarded.TryGetNextValue(out val, ref it));

                    }

                    if (discardPri)
                    {
                        primTargets.RemoveAt(k);
                    }
                    else
                    {
                        selected.Add(primTargets[k].Item2);
                        // Recording the primary stops later chains from using it as a secondary.
                        discarded.Add(primTargets[k].Item1, primTargets[k].Item2);
                        primTargets.RemoveAt(k);
                    }
                    
                    if (primTargets.Count <= 0)
                        break;
                }

                // Selected: Primary Targets
                // discarded: Primary Targets + Additional Targets
                // Collect All targets
                if (debug)
                {
                    // When debug is set, logs the discarded map before secondaries are chosen.
                    foreach (var key in discarded)
                    {
                        Debug.Log($"DiscardedKeyBefore: {key.Key.ToString()}  DiscardedValue: {key.Value.ToString()}");
                    }
                }

                // Chains are completed in selection order, so earlier primaries get first claim on
                // shared secondaries.
                for (int count = 0; count < selected.Length; count++)
                {
                    var selectedTarget = selected[count];
                    // sourcePos is passed as originSource so the hero position is never chosen as
                    // a secondary.
                    var last = GetLastEnemyInChain(selectedTarget, sourcePos, radiusSecond, hashMapResolution2, discarded, getGroundEnemies, groundHeight);
                    
                    if (last.Count > 0)
                    {
                        // Pick one second target
                        var chosen = last[rand.NextInt(0, last.Count)];
                        ret.Add(new float3x2(selectedTarget, chosen.Item2));
                        // The chosen secondary joins discarded so no later chain picks it.
                        discarded.Add(chosen.Item1, chosen.Item2);
                    }
                    else
                    {
                        // NaN marks a primary with no free secondary; callers must test for it.
                        ret.Add(new float3x2(selectedTarget, new float3(float.NaN)));
                    }
                }

                if (debug)
                {
                    foreach (var key in discarded)
                    {
                        Debug.Log($"DiscardedKeyAfter: {key.Key.ToString()}  DiscardedValue: {key.Value.ToString()}");
                    }

                    foreach (var key in coordHashMap)
                    {
                        Debug.Log($"HashMapKey: {key.Key.ToString()}  HashMapValue: {key.Value.ToString()}");
                    }
                }

                selected.Dispose();
                discarded.Dispose();
                candidates.Dispose();
                return ret;
            }
            else
            {
                selected.Dispose();
                discarded.Dispose();
                candidates.Dispose();
                return ret;
            }
        }

        /// <summary>
        /// Works like GetRandomTargets with onePerKey, but probes every hashMapResolution units,
        /// has no minimum radius and returns a managed List of positions. Each probe contributes at
        /// most one random position within radius (3D distance), and up to targetCount of these are
        /// drawn without replacement.
        /// </summary>
        public static List<float3> GetRandomTargetList(uint seed, float3 fromLocation, float radius, int targetCount, float hashMapResolution)
        {
            // get required tiles count to cover dist
            var rad = (int)(math.ceil(radius) / hashMapResolution);
            var ret = new List<float3>();
            var candidates = new List<float3>();

            var targets = new List<float3>();
            if (!ready)
            {
                return targets;
            }
            
            var rand = new Unity.Mathematics.Random(seed);
            for (int i = -rad; i < rad; i++)
            {
                for (int j = -rad; j < rad; j++)
                {
                    candidates.Clear();
                    // loop given area
                    var searchKey = new int2((int)math.floor((fromLocation.x + i * hashMapResolution) / coordResolution), (int)math.floor((fromLocation.z + j * hashMapResolution) / coordResolution));
                    
                    if (coordHashMap.TryGetFirstValue(searchKey, out var target, out var iterator))
                    {
                        do
                        {
                            if (math.distance(target.position, fromLocation) <= radius)
                            {
                                candidates.Add(target.position);
                            }
                        } while (coordHashMap.TryGetNextValue(out target, ref iterator));
                    }

                    if (candidates.Count > 0)
                    {
                        ret.Add(candidates[rand.NextInt(0, candidates.Count)]);
                        
                    }
                }
            }

            if (ret.Count > 0)
            {
                // This draw advances the seeded Random before the picks below, so it shifts which
                // entries a given seed selects.
                var num = ret[rand.NextInt(0, ret.Count)];
                var count = math.min(targetCount, ret.Count);
                for (int a = 0; a < count; a++)
                {
                    var r = rand.NextInt(0, ret.Count);
                    targets.Add(ret[r]); 
                    ret.RemoveAt(r);
                }
                return targets;
            }
            else
            {
                return targets;
            }
        }
        
        /// <summary>
        /// Walks distance buckets from minDistance to maxDistance, nearest first. It returns
        /// entries that are not inside a priority spot of at least the given priority and that pass
        /// predicate when one is given. maxResults 0 means no limit; otherwise the walk stops once
        /// that many are found. The caller owns the list in allocatorType.
        /// </summary>
        public static NativeList<CachedTarget> NearestPriorityCachedTargets(int priority, float minDistance, float maxDistance, Predicate<float3> predicate, int maxResults = 0, Allocator allocatorType = Allocator.Temp)
        {
            // Bucket range example: minDistance 1 and maxDistance 3 give keys floor(4) = 4 up to
            // ceil(12) = 12. Key 12 holds distances from 3 to 3.25, so results can reach slightly
            // past maxDistance.
            var maxKey = (int)math.ceil(maxDistance/distanceResolution);
            var minKey = (int)math.floor(minDistance/distanceResolution);
            var targets = new NativeList<CachedTarget>(allocatorType);
            for (int i = minKey; i <= maxKey ; i++)
            {
                var key = i;
                if (!distanceHashSet.Contains(key))
                {
                    continue;
                }

                if (distanceMap.TryGetFirstValue(key, out var target, out var it))
                {
                    do
                    {
                        // An entry inside a spot of equal or higher priority is excluded; continue
                        // in a do-while still reaches TryGetNextValue, so the walk advances.
                        if (IsInsidePrioritySpot(target.position, priority))
                        {
                            continue;
                        }
                        
                        if (predicate != null && !predicate(target.position))
                        {
                            continue;
                        }
    
                        targets.Add(target);
                        
                        if (maxResults > 0)
                        {
                            if (targets.Length >= maxResults)
                            {
                                return targets;
                            }
                        }
                    } while (distanceMap.TryGetNextValue(out target, ref it));
                }
            }

            return targets;
        }

        /// <summary>
        /// Same walk and filters as NearestPriorityCachedTargets, but returns only positions.
        /// </summary>
        public static NativeList<float3> NearestPriorityTargets(int priority, float minDistance, float maxDistance, Predicate<float3> predicate, int maxResults = 0, Allocator allocatorType = Allocator.Temp)
        {
            var maxKey = (int)math.ceil(maxDistance/distanceResolution);
            var minKey = (int)math.floor(minDistance/distanceResolution);
            var targets = new NativeList<float3>(allocatorType);
            for (int i = minKey; i <= maxKey ; i++)
            {
                var key = i;
                if (!distanceHashSet.Contains(key))
                {
                    continue;
                }

                if (distanceMap.TryGetFirstValue(key, out var target, out var it))
                {
                    do
                    {
                        if (IsInsidePrioritySpot(target.position, priority))
                        {
                            continue;
                        }
                        
                        if (predicate != null && !predicate(target.position))
                        {
                            continue;
                        }
    
                        targets.Add(target.position);
                        
                        if (maxResults > 0)
                        {
                            if (targets.Length >= maxResults)
                            {
                                return targets;
                            }
                        }
                    } while (distanceMap.TryGetNextValue(out target, ref it));
                }
            }

            return targets;
        }
        
        /// <summary>
        /// Same bucket walk without priority or predicate filters; the update uses it to fill
        /// nearestTargetCache.
        /// </summary>
        public static NativeList<float3> NearestTargets(float minDistance, float maxDistance, int maxResults = 0, Allocator allocatorType = Allocator.Temp)
        {
            var maxKey = (int)math.ceil(maxDistance / distanceResolution);
            var minKey = (int)math.floor(minDistance / distanceResolution);
            var targets = new NativeList<float3>(allocatorType);
            for (int i = minKey; i <= maxKey ; i++)
            {
                var key = i;
                if (!distanceHashSet.Contains(key))
                {
                    continue;
                }

                if (distanceMap.TryGetFirstValue(key, out var target, out var it))
                {
                    do
                    {
                        targets.Add(target.position);
                        
                        if (maxResults > 0)
                        {
                            if (targets.Length >= maxResults)
                            {
                                return targets;
                            }
                        }
                    } while (distanceMap.TryGetNextValue(out target, ref it));
                }
            }

            return targets;
        }
    
        /// <summary>
        /// Returns the first entry of the lowest occupied bucket among keys 0 to 31, which with
        /// distanceResolution 0.25 means within 8 units of the hero. Beyond that, or when not
        /// ready, it gives the zero vector and success false. Entries within one bucket are
        /// unordered, so the result is nearest only to bucket width.
        /// </summary>
        public static float3 NearestTarget(out bool success)
        {
            if (ready) {
                for (int i = 0; i < 32; i++)
                {
                    if (distanceHashSet.Contains(i) && distanceMap.TryGetFirstValue(i, out var target, out var iterator)) // for each hash tiles.
                    {
                        success = true;
                        return target.position;
                    }
                }
            }

            success = false;
            return new float3(0);
        }

    }
}
