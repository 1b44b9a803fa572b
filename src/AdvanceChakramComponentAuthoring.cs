/*
 * Turns an inspector-edited GameObject into an ECS entity that carries one
 * AdvanceChakramComponent, copying each authored value field for field. The RegisterBinding
 * attributes tie each inspector field to the component field of the same name. Vector fields get
 * one binding per axis, so each axis maps to its own runtime field path. Convert builds the
 * struct, fills it and adds it in a single AddComponentData call, with no checks and no derived
 * values, so whatever the inspector holds becomes the entity's starting state.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;

namespace NORDEVEX
{
	/// <summary>
	/// DisallowMultipleComponent limits a GameObject to one instance of this authoring component,
	/// so Convert adds only one AdvanceChakramComponent to each entity.
	/// </summary>
	[DisallowMultipleComponent]
	public class AdvanceChakramComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
	{
				/// <summary>
				/// The five flags are copied independently. Nothing here requires exactly one of
				/// them to be set, so the entity starts with whatever combination was authored.
				/// </summary>
				[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.followCharacter))]
		public bool followCharacter;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.forwardMove))]
		public bool forwardMove;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.curveMove))]
		public bool curveMove;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.circleMove))]
		public bool circleMove;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.endingMove))]
		public bool endingMove;
		/// <summary>
		/// Each float3 below carries three bindings, one per axis, named by appending .x, .y or .z
		/// to the component field name. nameof keeps the field part in step with a rename, but the
		/// suffixes must still match the float3 layout.
		/// </summary>
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posStartProjectilingOrigin) + ".x", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posStartProjectilingOrigin) + ".y", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posStartProjectilingOrigin) + ".z", true)]
		public float3 posStartProjectilingOrigin;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posStartProjectiling) + ".x", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posStartProjectiling) + ".y", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posStartProjectiling) + ".z", true)]
		public float3 posStartProjectiling;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.nextPosProjectiling) + ".x", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.nextPosProjectiling) + ".y", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.nextPosProjectiling) + ".z", true)]
		public float3 nextPosProjectiling;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.lastPosProjectiling) + ".x", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.lastPosProjectiling) + ".y", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.lastPosProjectiling) + ".z", true)]
		public float3 lastPosProjectiling;
		/// <summary>
		/// forwardDirection reaches the component exactly as typed. For example, an authored (0, 0,
		/// 2) keeps a length of 2, because Convert does not normalize it.
		/// </summary>
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.forwardDirection) + ".x", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.forwardDirection) + ".y", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.forwardDirection) + ".z", true)]
		public float3 forwardDirection;
		/// <summary>
		/// The speeds are copied as plain floats with no clamping, so zero or negative inspector
		/// values pass through unchanged.
		/// </summary>
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.speedBeginForwardMove))]
		public float speedBeginForwardMove;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.speedForwardMove))]
		public float speedForwardMove;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.virtualDistanceCurve))]
		public float virtualDistanceCurve;
		/// <summary>
		/// p0, p1 and p2 are three independent points, copied like the three scale floats after
		/// them. None of these values are combined during conversion; each lands in its own field.
		/// </summary>
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.p0) + ".x", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.p0) + ".y", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.p0) + ".z", true)]
		public float3 p0;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.p1) + ".x", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.p1) + ".y", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.p1) + ".z", true)]
		public float3 p1;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.p2) + ".x", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.p2) + ".y", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.p2) + ".z", true)]
		public float3 p2;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.scaleP0curve))]
		public float scaleP0curve;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.scaleP1curve))]
		public float scaleP1curve;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.scaleP2curve))]
		public float scaleP2curve;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.angleCurve))]
		public float angleCurve;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posCharacterAtStartCurving) + ".x", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posCharacterAtStartCurving) + ".y", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posCharacterAtStartCurving) + ".z", true)]
		public float3 posCharacterAtStartCurving;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.curveDirection) + ".x", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.curveDirection) + ".y", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.curveDirection) + ".z", true)]
		public float3 curveDirection;
		/// <summary>
		/// timerMoveCurve and durationMoveCurve are copied separately and Convert does not relate
		/// them. A timer larger than the duration, or a zero duration, reaches the entity as
		/// authored.
		/// </summary>
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.timerMoveCurve))]
		public float timerMoveCurve;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.durationMoveCurve))]
		public float durationMoveCurve;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.speedCurving))]
		public float speedCurving;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.increaseSpeedCurveFactor))]
		public float increaseSpeedCurveFactor;
		/// <summary>
		/// The circling positions and the two angle values are copied as given. No angle is wrapped
		/// into a fixed range, so an authored 450 stays 450.
		/// </summary>
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posCharacterAtCircling) + ".x", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posCharacterAtCircling) + ".y", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posCharacterAtCircling) + ".z", true)]
		public float3 posCharacterAtCircling;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posChakramCircling) + ".x", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posChakramCircling) + ".y", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.posChakramCircling) + ".z", true)]
		public float3 posChakramCircling;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.angleCircleMove))]
		public float angleCircleMove;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.totalCircleAngle))]
		public float totalCircleAngle;

		/// <summary>
		/// The conversion system calls this for this GameObject's entity. entity is the target and
		/// dstManager owns it. conversionSystem is not used here because no field refers to another
		/// GameObject.
		/// </summary>
		public void Convert(Entity entity, EntityManager dstManager, GameObjectConversionSystem conversionSystem)
		{
			// The component is a struct that starts at default values and is filled field by
			// field. The order of the assignments does not matter, because each one writes a
			// different field.
			AdvanceChakramComponent component = new AdvanceChakramComponent();
			component.followCharacter = followCharacter;
			component.forwardMove = forwardMove;
			component.curveMove = curveMove;
			component.circleMove = circleMove;
			component.endingMove = endingMove;
			component.posStartProjectilingOrigin = posStartProjectilingOrigin;
			component.posStartProjectiling = posStartProjectiling;
			component.nextPosProjectiling = nextPosProjectiling;
			component.lastPosProjectiling = lastPosProjectiling;
			component.forwardDirection = forwardDirection;
			component.speedBeginForwardMove = speedBeginForwardMove;
			component.speedForwardMove = speedForwardMove;
			component.virtualDistanceCurve = virtualDistanceCurve;
			component.p0 = p0;
			component.p1 = p1;
			component.p2 = p2;
			component.scaleP0curve = scaleP0curve;
			component.scaleP1curve = scaleP1curve;
			component.scaleP2curve = scaleP2curve;
			component.angleCurve = angleCurve;
			component.posCharacterAtStartCurving = posCharacterAtStartCurving;
			component.curveDirection = curveDirection;
			component.timerMoveCurve = timerMoveCurve;
			component.durationMoveCurve = durationMoveCurve;
			component.speedCurving = speedCurving;
			component.increaseSpeedCurveFactor = increaseSpeedCurveFactor;
			component.posCharacterAtCircling = posCharacterAtCircling;
			component.posChakramCircling = posChakramCircling;
			component.angleCircleMove = angleCircleMove;
			component.totalCircleAngle = totalCircleAngle;
			// AddComponentData takes the filled struct by value, so any write to the local
			// variable after this call would not reach the entity.
			dstManager.AddComponentData(entity, component);
		}
	}
}
