// Stand-in for Unity.Physics.Authoring: the shape and body components that a prefab carries, converted into a
// PhysicsCollider and, for a body that moves, PhysicsVelocity and PhysicsMass (stubs/, see README).
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace Unity.Physics.Authoring
{
    public enum ShapeType
    {
        Box,
        Sphere
    }

    public class PhysicsShapeAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public ShapeType shapeType;
        public float3 size = new float3(1f, 1f, 1f);
        public float radius = 0.5f;
        public bool isTrigger;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var material = new Material { CollisionResponse = isTrigger ? CollisionResponsePolicy.RaiseTriggerEvents : CollisionResponsePolicy.Collide };
            var collider = shapeType == ShapeType.Sphere
                ? SphereCollider.Create(new SphereGeometry { Radius = radius }, CollisionFilter.Default, material)
                : BoxCollider.Create(new BoxGeometry { Orientation = quaternion.identity, Size = size }, CollisionFilter.Default, material);
            dstManager.AddComponentData(entity, new PhysicsCollider { Value = collider });
        }
    }

    public class PhysicsBodyAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public float mass = 1f;
        public bool isKinematic = true;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            dstManager.AddComponentData(entity, new PhysicsVelocity());
            dstManager.AddComponentData(entity, new PhysicsMass { InverseMass = isKinematic ? 0f : 1f / mass });
        }
    }
}
