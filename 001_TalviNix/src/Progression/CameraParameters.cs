/*
 * Holds serialised camera tuning values in two inspector groups. The first sets where the pivot
 * and camera sit, with angle limits and character dead zones; the second sets how quickly the
 * camera follows, rotates and returns after a collision.
 */
using System;
using UnityEngine;

namespace TalviNix.Progression
{
    [Serializable]
    public struct CameraParameters
    {
        #region Positioning Parameters

        /// <summary>
        /// The Header attribute only labels this group in the Unity inspector and has no effect at
        /// run time.
        /// </summary>
        [Header("Positioning Parameters")]
        public float pivotHeight;

        public float pivotHorizontalOffset;

        public float pivotXAngle;

        public float pivotAngleMin;

        public float pivotAngleMax;

        public float camDistance;

        public float charMoveDeadzone;

        public float charAngleDeadzone;

        #endregion Positioning Parameters

        #region Tracking Parameters

        [Header("Tracking Parameters")]
        public float targetFollowTime;

        public float targetFollowMaxSpeed;

        public float horizontalRotateTime;

        public float horizontalRotateMaxSpeed;

        public float pivotMoveTime;

        public float pivotRotateTime;

        public float cameraCollisionReturnTime;

        #endregion Tracking Parameters
    }

}
