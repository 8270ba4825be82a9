/*
 * A third-person variant that keeps the base flow but replaces four steps. Heading input is
 * ignored, so Direction changes only when set from outside. Rotation uses the raw turn rate, the
 * velocity event reports input as-is, and grounding uses a sphere cast.
 */
using System;
using UnityEngine;

namespace TalviNix
{
	public class HeroController3RDPerson : HeroController
	{
		public float characterRadius = 1.36f;

		public float groundingDepth = 100f;

		public float angleSlideThreshold = 45f;

		public float groundingForce = 10f;

		private float _groundingDistance;

		private Vector3 _hitDelta = Vector3.zero;

		protected override void _UpdateHeading()
		{
		}

		protected override void _Rotate()
		{
			float rightDot = Vector3.Dot(this._direction, this._transform.right);
			// Turn updates even while rotation is disabled or the hero is dead; only the angular
			// velocity write is gated.
			this._turnSpeed = Quaternion.Angle(Quaternion.LookRotation(this._direction), this._transform.rotation) * this.lookHeadingSpeed * Mathf.Sign(rightDot);
			if (this._rotationDisablingFlags <= 0 && this._alive)
			{
				this.MyRigidbody.angularVelocity = new Vector3(0f, this._turnSpeed, 0f);
			}
		}

		protected override void _UpdateVelocity()
		{
			this._normalizedVelocity += this.WobbleVector;
			this._normalizedVelocity.Normalize();
			this._velocityEventData.value.y = this._normalizedVelocity.y;
			// Strafe is mirrored when moving backward: (0.6,-0.8) reports (-0.6,-0.8).
			this._velocityEventData.value.x = this._normalizedVelocity.x * Mathf.Sign(this._velocityEventData.value.y);
			this._velocityEventData.value *= this._maxSpeed / this._parameters.moveSpeed;
			this._SendControllerEvent(HeroAvatar.AvatarEvent.VelocityUpdate, this._velocityEventData);
		}

		protected override void _Ground()
		{
			// The sphere's bottom starts half a radius above the body origin, so the gap is
			// distance minus that. With radius 1.36, distance 0.78 gives 0.1. Steep contact also
			// pushes.
			float castHeight = this.characterRadius * 3f / 2f;
			Vector3 castOrigin = this.MyRigidbody.position + castHeight * Vector3.up;
			if (Physics.SphereCast(castOrigin, this.characterRadius, Vector3.down, out this._groundCheckHit, this.groundingDepth, this.groundMask))
			{
				Vector3 castHitCenter = castOrigin + Vector3.down * this._groundCheckHit.distance;
				VectorMath.V3Sub(this._groundCheckHit.point, castHitCenter, out this._hitDelta);
				float contactAngle = Vector3.Angle(Vector3.down, this._hitDelta.normalized);
				float gapBelowFeet = this._groundCheckHit.distance - (castHeight - this.characterRadius);
				this._ReparentController(this._groundCheckHit.collider.transform);
				if (gapBelowFeet > this.groundSkin || contactAngle > this.angleSlideThreshold)
				{
					this.MyRigidbody.AddForce(Vector3.down * this.groundingForce, ForceMode.VelocityChange);
				}
			}
			else
			{
				this._ReparentController(null);
			}
		}
	}
}
