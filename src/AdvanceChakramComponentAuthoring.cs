using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;

namespace NORDEVEX
{
	[DisallowMultipleComponent]
	public class AdvanceChakramComponentAuthoring : MonoBehaviour, IConvertGameObjectToEntity
	{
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
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.forwardDirection) + ".x", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.forwardDirection) + ".y", true)]
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.forwardDirection) + ".z", true)]
		public float3 forwardDirection;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.speedBeginForwardMove))]
		public float speedBeginForwardMove;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.speedForwardMove))]
		public float speedForwardMove;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.virtualDistanceCurve))]
		public float virtualDistanceCurve;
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
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.timerMoveCurve))]
		public float timerMoveCurve;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.durationMoveCurve))]
		public float durationMoveCurve;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.speedCurving))]
		public float speedCurving;
		[RegisterBinding(typeof(AdvanceChakramComponent), nameof(AdvanceChakramComponent.increaseSpeedCurveFactor))]
		public float increaseSpeedCurveFactor;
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

		public void Convert(Entity __entity, EntityManager __dstManager, GameObjectConversionSystem __conversionSystem)
		{
			AdvanceChakramComponent __component = new AdvanceChakramComponent();
						__component.followCharacter = followCharacter;
			__component.forwardMove = forwardMove;
			__component.curveMove = curveMove;
			__component.circleMove = circleMove;
			__component.endingMove = endingMove;
			__component.posStartProjectilingOrigin = posStartProjectilingOrigin;
			__component.posStartProjectiling = posStartProjectiling;
			__component.nextPosProjectiling = nextPosProjectiling;
			__component.lastPosProjectiling = lastPosProjectiling;
			__component.forwardDirection = forwardDirection;
			__component.speedBeginForwardMove = speedBeginForwardMove;
			__component.speedForwardMove = speedForwardMove;
			__component.virtualDistanceCurve = virtualDistanceCurve;
			__component.p0 = p0;
			__component.p1 = p1;
			__component.p2 = p2;
			__component.scaleP0curve = scaleP0curve;
			__component.scaleP1curve = scaleP1curve;
			__component.scaleP2curve = scaleP2curve;
			__component.angleCurve = angleCurve;
			__component.posCharacterAtStartCurving = posCharacterAtStartCurving;
			__component.curveDirection = curveDirection;
			__component.timerMoveCurve = timerMoveCurve;
			__component.durationMoveCurve = durationMoveCurve;
			__component.speedCurving = speedCurving;
			__component.increaseSpeedCurveFactor = increaseSpeedCurveFactor;
			__component.posCharacterAtCircling = posCharacterAtCircling;
			__component.posChakramCircling = posChakramCircling;
			__component.angleCircleMove = angleCircleMove;
			__component.totalCircleAngle = totalCircleAngle;
			__dstManager.AddComponentData(__entity, __component);
		}
	}
}
