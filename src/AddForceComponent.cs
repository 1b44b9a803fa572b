/*
 * ECS component carrying a force amount, a float3 vector and a duration, with generated authoring.
 */
using NORDEVEX.Client;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX
{
	/// <summary>
	/// Temporal add force
	/// </summary>
	[GenerateAuthoringComponent]
	public struct AddForceComponent : IComponentData
	{
		public float force;
		public float3 forceVector;
		public float duration;
	}
}
