/*
 * Pushes each entity with velocity, mass and an AddForceComponent by a linear impulse every update
 * while its duration stays positive, on the main thread after the fixed-step physics group.
 */
using NORDEVEX;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Extensions;
using UnityEngine;

namespace NORDEVEX
{
    [UpdateAfter(typeof(FixedStepSimulationSystemGroup))]
    public partial class AddForceSystem : SystemBase
    {
        protected override void OnUpdate()
        {
            float deltaTime = Time.DeltaTime;
            Entities
                .WithAll<PhysicsVelocity,PhysicsMass, AddForceComponent>()
                .ForEach((Entity en, ref PhysicsVelocity physicsVelocity, ref PhysicsMass physicsMass, ref  AddForceComponent addForceData) =>
                    {
                        if (addForceData.duration <= 0)
                            return;

                        // Force is spread over time: forceVector (0,1,0), force 10 and a 0.02 s
                        // step give an impulse of (0,0.2,0).
                        float3 impulse = addForceData.forceVector * addForceData.force * deltaTime;
                        physicsVelocity.ApplyLinearImpulse(physicsMass,impulse);

                        addForceData.duration -= deltaTime;
                    }).Run();
        }
    }
}
