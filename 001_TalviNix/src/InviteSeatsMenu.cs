/*
 * Invites invitedUser to the lobby with the chosen seat count when one is set, and closes the menu
 * either way.
 */
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
	public class InviteSeatsMenu : SimpleMenu<InviteSeatsMenu>
	{
		[HideInInspector] public PlatformUsers.User invitedUser;

		public void InviteSeats(int count)
		{
			if (invitedUser != null)
			{
				PlatformManager.Instance.Network.InviteFriendToLobby(invitedUser, count);
			}

			Hide();
		}
	}
}
