// Stand-in for Unity.Physics.Authoring: the shape and body components that a prefab carries, converted into a
// PhysicsCollider and, for a body that moves, PhysicsVelocity and PhysicsMass (stubs/, see README).
using Unity.Entities;
using UnityEngine;

namespace Unity.Physics.Authoring
{
    public enum ShapeType
    {
        Sphere
    }

    public class PhysicsShapeAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public ShapeType shapeType;
        public float radius = 0.5f;
        public bool isTrigger;

        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            var material = new Material { CollisionResponse = isTrigger ? CollisionResponsePolicy.RaiseTriggerEvents : CollisionResponsePolicy.Collide };
            var collider = SphereCollider.Create(new SphereGeometry { Radius = radius }, CollisionFilter.Default, material);
            dstManager.AddComponentData(entity, new PhysicsCollider { Value = collider });
        }
    }

    public class PhysicsBodyAuthoring : MonoBehaviour, IConvertGameObjectToEntity
    {
        public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
        {
            dstManager.AddComponentData(entity, new PhysicsVelocity());
            dstManager.AddComponentData(entity, new PhysicsMass { InverseMass = 0f });
        }
    }
}
