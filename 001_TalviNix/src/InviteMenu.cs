/*
 * Lists the player's friends in pages of pageSize and sends a lobby invite to the friend clicked.
 * Awake fetches the list once, creates panels for at most one page, and computes the page count.
 * _RefreshFriendsList then fills the panels for the current page and hides the rest, and NextPage
 * and PrevPage move between pages.
 */
using TalviNix.Game;
using TalviNix.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	public class InviteMenu : SimpleMenu<InviteMenu>
	{
		public GameObject header;
		public GameObject friendList;
		public GameObject friendEntryPrefab;
		public GameObject prev;
		public GameObject next;
		public Text pages;
		private int _currentPage = 0;
		private int _pageCount = 0;
		public int pageSize = 32;

		private List<PlatformUsers.User> _friendsList;
		private List<FriendPanel> _friendPanels;

		protected override void Awake()
		{
			base.Awake();
			_friendsList = PlatformManager.Instance.Users.GetFriendsList(true, true);
			if (_friendsList.Count != 0)
			{
				// Panels are created once and reused on every page; with no friends none are
				// created, and _RefreshFriendsList returns early before it would touch them.
				_friendPanels = new List<FriendPanel>();
				int min = Math.Min(_friendsList.Count, pageSize);
				for (int i = 0; i < min; i++)
				{
					var go = Instantiate(friendEntryPrefab);
					var friendPanels = go.GetComponent<FriendPanel>();
					friendPanels.index = i;
					friendPanels.OnInvite += _OnInvite;
					go.transform.SetParent(friendList.transform, false);
					_friendPanels.Add(friendPanels);
					go.SetActive(false);
				}
			}

			_RefreshSelectables();
			_currentPage = 0;
			// Rounds up: 70 friends with pageSize 32 give (69 / 32) + 1 = 3 pages; an empty list
			// gives (-1 / 32) + 1 = 1 because integer division truncates toward zero.
			_pageCount = ((_friendsList.Count - 1) / pageSize) + 1;
			_RefreshFriendsList();
		}

		private void _OnInvite(int index)
		{
			var i = _currentPage * pageSize + index;
			var user = _friendsList[i];
			// The seats offered are the free slots left in the room: 4 available slots with 1
			// group give 3; with no seat free nothing is sent and the menu stays open.
			var seat = GameManagers.Room.AvailableSlots - GameManagers.Room.GetGroupCount();
			if (seat <= 0)
			{
				return;
			}
			PlatformManager.Instance.Network.InviteFriendToLobby(user, seat);
			Hide();
		}

		private void _RefreshFriendsList()
		{
			pages.gameObject.SetActive(false);
			if (_friendsList.Count == 0)
			{
				return;
			}

			if (_pageCount != 1)
			{
				pages.gameObject.SetActive(true);
				pages.text = $"{_currentPage + 1} / {_pageCount}";
			}

			int count = 0;
			if (_currentPage >= _pageCount)
			{
				_currentPage = _pageCount - 1;
			}

			int page = pageSize;
			if (_currentPage + 1 == _pageCount)
			{
				// The last page holds the remainder: 70 friends on page 3 with pageSize 32 fill 70
				// - 64 = 6 panels, and the loop below hides the other 26.
				page = _friendsList.Count - _currentPage * pageSize;
			}

			for (; count < page; count++)
			{
				_friendPanels[count].gameObject.SetActive(true);
				var friend = _friendsList[count + _currentPage * pageSize];
				_friendPanels[count].personaName.text = friend.Moniker;
				_friendPanels[count].avatarImage.sprite = Sprite.Create(friend.Avatar, new Rect(0, 0, friend.Avatar.width, friend.Avatar.height), new Vector2(friend.Avatar.width, friend.Avatar.height));
			}

			for (int i = count; i < _friendPanels.Count; i++)
			{
				_friendPanels[i].gameObject.SetActive(false);
			}

			_RefreshLastSelection();

			prev.SetActive(_currentPage != 0);
			next.SetActive(_currentPage < _pageCount - 1);
		}

		public void NextPage()
		{
			_currentPage++;
			_RefreshFriendsList();
		}

		public void PrevPage()
		{
			_currentPage--;
			_RefreshFriendsList();
		}
	}
}
