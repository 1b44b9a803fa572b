/*
 * ECS component for a projectile that moves through forward, curving, circling and ending phases,
 * each with its own flag. It stores the origin, start, next and last positions, forward speeds,
 * three curve control points with per-point scales, a timed curving speed with an increase factor,
 * and the character and chakram positions, heading angle and total angle used while circling.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct AdvanceChakramComponent : IComponentData
    {
        /// <summary>
        /// The phase flags below are separate bools, so the struct itself does not stop more than
        /// one from being set at once.
        /// </summary>
        public bool followCharacter;

        //forward
        public bool forwardMove;

        //curving
        public bool curveMove;

        //circle
        public bool circleMove;

        //ending
        public bool endingMove;

        public float3 posStartProjectilingOrigin;
        public float3 posStartProjectiling;
        public float3 nextPosProjectiling;
        public float3 lastPosProjectiling;

        //forward
        public float3 forwardDirection;

        public float speedBeginForwardMove;
        public float speedForwardMove;

        //curving
        public float virtualDistanceCurve;

        /// <summary>
        /// These are three curve control points; scaleP0curve, scaleP1curve and scaleP2curve below
        /// are their matching per-point scale factors.
        /// </summary>
        public float3 p0;
        public float3 p1;
        public float3 p2;

        public float scaleP0curve;
        public float scaleP1curve;
        public float scaleP2curve;

        public float angleCurve;

        public float3 posCharacterAtStartCurving;
        public float3 curveDirection;

        public float timerMoveCurve;
        public float durationMoveCurve;
        public float speedCurving;

        public float increaseSpeedCurveFactor;

        //circling
        public float3 posCharacterAtCircling;

        public float3 posChakramCircling;

        //direction for chakram go
        public float angleCircleMove;

        //totalCircleAngle
        public float totalCircleAngle;
    }
}
