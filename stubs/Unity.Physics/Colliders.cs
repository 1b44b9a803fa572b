// Stand-in for Unity.Physics colliders: blobs that start with a shared header, as in Unity (stubs/, see README).
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Physics
{
    public enum ColliderType : byte
    {
        Sphere = 0,
        Box = 4,
        Cylinder = 5,
        Compound = 8
    }

    public enum CollisionResponsePolicy : byte
    {
        Collide = 0,
        RaiseTriggerEvents = 1,
        CollideRaiseCollisionEvents = 2,
        None = 3
    }

    /// <summary>
    /// Unity's Material also carries friction, restitution and their combine policies; only the
    /// collision response exists in this stub.
    /// </summary>
    public struct Material
    {
        public CollisionResponsePolicy CollisionResponse;
    }

    public struct CollisionFilter
    {
        public uint BelongsTo;
        public uint CollidesWith;
        public int GroupIndex;

        public static readonly CollisionFilter Default = new CollisionFilter { BelongsTo = ~0u, CollidesWith = ~0u };

        public static bool IsCollisionEnabled(CollisionFilter a, CollisionFilter b)
        {
            if (a.GroupIndex != 0 && a.GroupIndex == b.GroupIndex)
            {
                return a.GroupIndex > 0;
            }
            return (a.BelongsTo & b.CollidesWith) != 0 && (b.BelongsTo & a.CollidesWith) != 0;
        }
    }

    public struct ColliderKey
    {
        public uint Value;
        public static readonly ColliderKey Empty = new ColliderKey { Value = ~0u };
    }

    // Every collider blob begins with this header, so a Collider* may be cast to the concrete type.
    [StructLayout(LayoutKind.Sequential)]
    internal struct ColliderHeader
    {
        public ColliderType Type;
        public int MemorySize;
        public CollisionFilter Filter;
        public Material Material;

        internal static unsafe BlobAssetReference<Collider> Create<T>(ref T collider, ColliderType type, CollisionFilter filter, Material material) where T : unmanaged
        {
            fixed (T* p = &collider)
            {
                *(ColliderHeader*)p = new ColliderHeader { Type = type, MemorySize = sizeof(T), Filter = filter, Material = material };
                return BlobAssetReference<Collider>.Create(p, sizeof(T));
            }
        }
    }

    internal struct Aabb
    {
        public float3 Min, Max;

        public bool Overlaps(Aabb o) => math.all(Min <= o.Max) && math.all(o.Min <= Max);

        public Aabb Union(Aabb o) => new Aabb { Min = math.min(Min, o.Min), Max = math.max(Max, o.Max) };

        public static Aabb Box(float3 center, quaternion q, float3 half)
        {
            if (q.value.x == 0 && q.value.y == 0 && q.value.z == 0 && q.value.w == 0)
            {
                q = quaternion.identity;
            }
            float3 e = math.abs(math.rotate(q, new float3(half.x, 0, 0))) + math.abs(math.rotate(q, new float3(0, half.y, 0)))
                + math.abs(math.rotate(q, new float3(0, 0, half.z)));
            return new Aabb { Min = center - e, Max = center + e };
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Collider
    {
        internal ColliderHeader Header;

        public ColliderType Type => Header.Type;
        public int MemorySize => Header.MemorySize;

        // World bounds of the collider placed at pos/rot (conservative for rotated shapes).
        internal static unsafe Aabb CalculateAabb(Collider* c, float3 pos, quaternion rot)
        {
            switch (c->Type)
            {
                case ColliderType.Box:
                {
                    var g = ((BoxCollider*)c)->m_Geometry;
                    return Aabb.Box(pos + math.rotate(rot, g.Center), math.mul(rot, g.Orientation), g.Size * 0.5f);
                }
                case ColliderType.Sphere:
                {
                    var g = ((SphereCollider*)c)->m_Geometry;
                    return Aabb.Box(pos + math.rotate(rot, g.Center), quaternion.identity, g.Radius);
                }
                case ColliderType.Cylinder:
                {
                    var g = ((CylinderCollider*)c)->m_Geometry;
                    return Aabb.Box(pos + math.rotate(rot, g.Center), math.mul(rot, g.Orientation), new float3(g.Radius, g.Radius, g.Height * 0.5f));
                }
                case ColliderType.Compound:
                {
                    var cc = (CompoundCollider*)c;
                    var box = new Aabb { Min = pos, Max = pos };
                    for (int i = 0; i < cc->NumChildren; i++)
                    {
                        ref var child = ref cc->Children[i];
                        var t = child.CompoundFromChild;
                        var childBox = CalculateAabb(child.Collider, pos + math.rotate(rot, t.pos), math.mul(rot, t.rot));
                        box = i == 0 ? childBox : box.Union(childBox);
                    }
                    return box;
                }
            }
            return new Aabb { Min = pos, Max = pos };
        }
    }

    public struct BoxGeometry
    {
        public float3 Center;
        public quaternion Orientation;
        public float3 Size;
        /// <summary>
        /// BevelRadius is stored but nothing in this stub reads it, so the sphere-to-box test in
        /// Simulation treats the box as sharp-cornered, while Unity rounds the box's edges by this
        /// radius.
        /// </summary>
        public float BevelRadius;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BoxCollider
    {
        internal ColliderHeader Header;
        internal BoxGeometry m_Geometry;

        public BoxGeometry Geometry { get => m_Geometry; set => m_Geometry = value; }
        public float3 Size => m_Geometry.Size;
        public float3 Center => m_Geometry.Center;
        public CollisionFilter Filter { get => Header.Filter; set => Header.Filter = value; }
        public Material Material { get => Header.Material; set => Header.Material = value; }

        public static BlobAssetReference<Collider> Create(BoxGeometry geometry, CollisionFilter filter, Material material)
        {
            var c = new BoxCollider { m_Geometry = geometry };
            return ColliderHeader.Create(ref c, ColliderType.Box, filter, material);
        }
    }

    public struct SphereGeometry
    {
        public float3 Center;
        public float Radius;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SphereCollider
    {
        internal ColliderHeader Header;
        internal SphereGeometry m_Geometry;

        public SphereGeometry Geometry { get => m_Geometry; set => m_Geometry = value; }
        public CollisionFilter Filter { get => Header.Filter; set => Header.Filter = value; }
        public Material Material { get => Header.Material; set => Header.Material = value; }

        public static BlobAssetReference<Collider> Create(SphereGeometry geometry, CollisionFilter filter, Material material)
        {
            var c = new SphereCollider { m_Geometry = geometry };
            return ColliderHeader.Create(ref c, ColliderType.Sphere, filter, material);
        }
    }

    // The cylinder's axis is the z axis of Orientation, as in Unity.
    public struct CylinderGeometry
    {
        public float3 Center;
        public quaternion Orientation;
        public float Height;
        public float Radius;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CylinderCollider
    {
        internal ColliderHeader Header;
        internal CylinderGeometry m_Geometry;

        public CylinderGeometry Geometry { get => m_Geometry; set => m_Geometry = value; }
        public CollisionFilter Filter { get => Header.Filter; set => Header.Filter = value; }
        public Material Material { get => Header.Material; set => Header.Material = value; }

        public static BlobAssetReference<Collider> Create(CylinderGeometry geometry, CollisionFilter filter, Material material)
        {
            var c = new CylinderCollider { m_Geometry = geometry };
            return ColliderHeader.Create(ref c, ColliderType.Cylinder, filter, material);
        }
    }

    // Children are stored inline after the header: Child records, then copies of the child collider blobs.
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct CompoundCollider
    {
        internal ColliderHeader Header;
        internal int m_NumChildren;
        internal int m_ChildrenOffset;

        public struct ColliderBlobInstance
        {
            public RigidTransform CompoundFromChild;
            public BlobAssetReference<Collider> Collider;
        }

        public struct Child
        {
            public RigidTransform CompoundFromChild;
            internal int m_ColliderOffset;

            public Collider* Collider
            {
                get
                {
                    fixed (Child* p = &this)
                    {
                        return (Collider*)((byte*)p + m_ColliderOffset);
                    }
                }
            }
        }

        public readonly struct ChildAccessor
        {
            private readonly Child* m_Ptr;

            internal ChildAccessor(Child* ptr) { m_Ptr = ptr; }

            public ref Child this[int index] => ref m_Ptr[index];
        }

        public int NumChildren => m_NumChildren;

        public ChildAccessor Children
        {
            get
            {
                fixed (CompoundCollider* p = &this)
                {
                    return new ChildAccessor((Child*)((byte*)p + m_ChildrenOffset));
                }
            }
        }

        public static BlobAssetReference<Collider> Create(NativeArray<ColliderBlobInstance> children)
        {
            int n = children.Length;
            int childrenOffset = Align(sizeof(CompoundCollider));
            int size = childrenOffset + n * sizeof(Child);
            var offsets = new int[n];
            var header = new ColliderHeader { Type = ColliderType.Compound };
            for (int i = 0; i < n; i++)
            {
                ref var c = ref children[i].Collider.Value;
                offsets[i] = size = Align(size);
                size += c.MemorySize;
                // Filter: union of the children's; response: a trigger child makes the body a trigger, as in Unity.
                var f = c.Header.Filter;
                header.Filter.BelongsTo |= f.BelongsTo;
                header.Filter.CollidesWith |= f.CollidesWith;
                header.Filter.GroupIndex = i == 0 || header.Filter.GroupIndex == f.GroupIndex ? f.GroupIndex : 0;
                var r = c.Header.Material.CollisionResponse;
                if (i == 0 || r == CollisionResponsePolicy.RaiseTriggerEvents
                    || (r == CollisionResponsePolicy.CollideRaiseCollisionEvents && header.Material.CollisionResponse != CollisionResponsePolicy.RaiseTriggerEvents))
                {
                    header.Material = c.Header.Material;
                }
            }
            header.MemorySize = size;
            byte* buffer = (byte*)NativeMemory.AllocZeroed((nuint)size);
            var compound = (CompoundCollider*)buffer;
            compound->Header = header;
            compound->m_NumChildren = n;
            compound->m_ChildrenOffset = childrenOffset;
            var records = (Child*)(buffer + childrenOffset);
            for (int i = 0; i < n; i++)
            {
                var instance = children[i];
                records[i].CompoundFromChild = instance.CompoundFromChild;
                records[i].m_ColliderOffset = offsets[i] - (childrenOffset + i * sizeof(Child));
                int childSize = instance.Collider.Value.MemorySize;
                System.Buffer.MemoryCopy(instance.Collider.GetUnsafePtr(), buffer + offsets[i], childSize, childSize);
            }
            var blob = BlobAssetReference<Collider>.Create(buffer, size);
            NativeMemory.Free(buffer);
            return blob;
        }

        private static int Align(int x) => (x + 15) & ~15;
    }
}
