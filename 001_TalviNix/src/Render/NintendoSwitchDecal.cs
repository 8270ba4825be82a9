/*
 * A Decal subclass whose register and unregister hooks do nothing.
 */
using TalviNix.Gameplay;
using UnityEngine;
using UnityEngine.Networking;

namespace TalviNix.Render
{
	public class NintendoSwitchDecal : Decal
	{
		#region Protected Methods

		protected override void _Register()
		{
		}

		protected override void _Unregister()
		{
		}

		#endregion
	}
}
