/*
 * Network entity standing for the boss. Starting as master or as controller sets the static
 * instance, and Update copies the avatar's position and rotation onto this object every frame. On
 * controller start the BossController is moved to this entity's pose and placed on the ground.
 */
using UnityEngine;

namespace TalviNix
{
	public class BossPlayer : PlayerEntity
	{
		public static BossPlayer instance = null;

		[HideInInspector]
		public BossAvatarState avatarState;

		protected Transform _transform;

		protected override void Awake()
		{
			base.Awake();

			_transform = transform;
			avatarState = GetComponent<BossAvatarState>();
			bossPlayer = this;
		}

		public override void OnStartMaster()
		{
			base.OnStartMaster();

			instance = this;
		}

		public override void OnStartController()
		{
			base.OnStartController();

			instance = this;

			if (BossController.instance)
			{
				// Runs only when a BossController exists, so SyncController's error branch is not
				// reached from here.
				SyncController(_transform.position, _transform.rotation);
				BossController.instance.PlaceOnGround();
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			bossPlayer = null;
		}

		private void Update()
		{
			if (avatarState.avatar)
			{
				_transform.position = avatarState.avatar.transform.position;
				_transform.rotation = avatarState.avatar.transform.rotation;
			}
		}

		public void SyncController(Vector3 position, Quaternion rotation)
		{
			if (BossController.instance)
			{
				BossController.instance.transform.position = position;
				BossController.instance.transform.rotation = rotation;
			}
			else
			{
				Debug.LogError("Local Player Controller couldn't be found!");
			}
		}
	}
}
