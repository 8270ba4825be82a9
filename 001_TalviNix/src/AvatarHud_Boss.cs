/*
 * Boss HUD that caches its transform once in Setup and turns it to face the game camera every
 * frame.
 */
using UnityEngine;

namespace TalviNix
{
	public class AvatarHud_Boss : AvatarHud
	{
		Transform _transform;

		public override void Setup()
		{
			base.Setup();
			_transform = transform;
		}

		protected override void Update()
		{
			base.Update();
			if (GameCamera.instance)
				GameCamera.instance.FaceMe(_transform);
		}
	}
}
