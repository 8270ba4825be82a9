/*
 * Same as UIButton, but it fires on Rewired's long-press-down instead of a plain press, for each
 * input player.
 */
using UnityEngine;

namespace TalviNix
{
	public class UIButtonLongPress : UIButton
	{
		protected override void Update()
		{
			if (_inputPlayer != null && _inputPlayer.GetButtonLongPressDown(submitAction))
			{
				_Execute();
			}
			if (_inputPlayersList != null)
			{
				for (int i = _inputPlayersList.Count - 1; i >= 0; --i)
				{
					if (_inputPlayersList[i].GetButtonLongPressDown(submitAction))
					{
						_Execute();
					}
				}
			}
		}
	}
}
