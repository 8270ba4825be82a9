/*
 * Player entity for a hero. Each frame it copies its avatar's position and rotation. When it
 * becomes the controlling player, it records itself as the static instance, finds its
 * HeroController, and moves that controller to its own pose. It registers in allHeroPlayers on
 * Awake and unregisters on destroy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	public class HeroPlayer : PlayerEntity
	{
		public bool syncPosition = true;
		[HideInInspector]
		public HeroAvatarState avatarState;

		public static HeroPlayer instance;

		protected Transform _transform;

		public Transform Transform { get {
				return _transform;
			} }

		private HeroController _controller;

		protected override void Awake()
		{
			base.Awake();

			_transform = transform;
			avatarState = GetComponent<HeroAvatarState>();

			_controller = null;

			if (!allHeroPlayers.Contains(this))
			{
				allHeroPlayers.Add(this);
			}
		}

		public override void OnStartController()
		{
			base.OnStartController();

			// The last player to start a controller becomes the instance; nothing here clears it.
			instance = this;
			_controller = HeroController.Get(character);

			if (_controller)
			{
				SyncController(_transform.position, _transform.rotation);
				_controller.PlaceOnGround();
			}
		}

		void Update()
		{
			// avatarState comes from the same GameObject in Awake. Copying happens only while
			// syncPosition is on and an avatar exists.
			if (syncPosition && avatarState.avatar)
			{
				_transform.position = avatarState.avatar.transform.position;
				_transform.rotation = avatarState.avatar.transform.rotation;
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			if (allHeroPlayers.Contains(this))
			{
				allHeroPlayers.Remove(this);
			}
		}

		/// <summary>
		/// Logs an error instead of throwing when no controller was found.
		/// </summary>
		public void SyncController(Vector3 position, Quaternion rotation)
		{
			if (_controller)
			{
				_controller.transform.position = position;
				_controller.transform.rotation = rotation;
			}
			else
				Debug.LogError("Local Player Controller couldn't be found!");
		}
	}
}
