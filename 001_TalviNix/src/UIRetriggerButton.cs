/*
 * Adds held-button repeats to UIButton, so holding the submit action fires repeatedly at the set
 * interval.
 */
using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// Button is repetitively pressed after being held down for more than <see cref="UIRetriggerButton.interval"/>
	/// </summary>
    public class UIRetriggerButton : UIButton
    {
		public float interval;
        private float _lastTriggerTime = 0;

		protected override void Update()
		{
			base.Update();

			// _Execute records the trigger time, so the first press from base.Update blocks a
			// second fire that frame. With an interval of 0.5, a press at t=10 repeats after
			// t=10.5.
			if (Time.time - _lastTriggerTime > interval)
			{
				if (_inputPlayer != null && _inputPlayer.GetButton(submitAction))
				{
					_Execute();
				}

				if (_inputPlayersList != null)
				{
					for (int i = _inputPlayersList.Count - 1; i >= 0; --i)
					{
						if (_inputPlayersList[i].GetButton(submitAction))
						{
							_Execute();
						}
					}
				}
			}
		}

		protected override void _Execute()
		{
			base._Execute();
			_lastTriggerTime = Time.time;
		}
	}
}
