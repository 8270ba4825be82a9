/*
 * Plays a ground-break effect placed from the request data and drives an animator. A secondary
 * breakFx fires only when the animation raises its "FloorBreak" event.
 */
using UnityEngine;

namespace TalviNix
{
	public class GroundBreakFx : GameFx
	{
		public GameFx breakFx;
		public Animator anim;

		protected AnimatorEventReceiver _evRec;

		void Awake()
		{
			// Subscribes once to the animator's event relay; _OnAnimEvent then plays breakFx with
			// null data.
			_evRec = anim.GetComponent<AnimatorEventReceiver>();
			_evRec.OnAnimatorEvent += _OnAnimEvent;
		}

		protected virtual void _OnAnimEvent(string evName)
		{
			if (evName.Equals("FloorBreak"))
			{
				breakFx.PlayFx(null);
			}
		}

		/// <summary>
		/// data[0] sets the position, data[1] the facing direction and data[2] the global scale.
		/// data2[0].x is truncated to an int break type before the animation is triggered, so 2.7
		/// selects type 2. Particles, light and sound start even without data.
		/// </summary>
		public override bool PlayFx(GameFxManager.PlayFxData fxData)
		{
			if (fxData != null && fxData.data != null)
			{
				if (fxData.data.Length > 0)
					transform.position = fxData.data[0];

				if (fxData.data.Length > 1)
					transform.rotation = Quaternion.LookRotation(fxData.data[1]);

				if (fxData.data.Length > 2)
					transform.SetGlobalScale(fxData.data[2]);

				if (fxData.data2 != null && fxData.data2.Length > 0)
				{
					anim.SetInteger("FloorBreakType", (int)fxData.data2[0].x);
					anim.SetTrigger("FloorBroken");
				}
			}

			if (particleSys)
				particleSys.Play(true);

			if (fxLight)
				fxLight.enabled = true;

			PlaySound();
			return true;
		}
	}
}
