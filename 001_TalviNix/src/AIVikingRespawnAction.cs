/*
 * Requests a hero's respawn after a random delay, using a single coroutine started from Execute
 * that End cancels. After the delay it waits while any non-bot hero player's avatar is dead,
 * checking every waitForPlayerInterval but for no longer than waitForPlayerTime, and then requests
 * the respawn anyway. Clearing the routine handle at the end lets a later Execute start another
 * one.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
	public class AIVikingRespawnAction : AIAction
	{
		public float minRespawnDelay = 2;
		public float maxRespawnDelay = 3;
		public float waitForPlayerInterval = 0.5f;
		public float waitForPlayerTime = 4;

		private HeroAvatarState _avatarState;
		private HeroController _controller;
		private Coroutine _respawnRoutine;

		public override void Initialize(AIAgent agent)
		{
			base.Initialize(agent);

			if(agent.Owner)
				_controller = agent.Owner.GetComponent<HeroController>();
		}

		public override void Begin()
		{
			base.Begin();
			// The avatar state is fetched on the first Begin and kept afterward.
			if(_avatarState == null)
				_avatarState = _controller.AvatarState as HeroAvatarState;
		}

		public override void Execute()
		{
			base.Execute();

			if(_controller == null || _avatarState == null)
				return;

			// A pending routine is left running, so the delay is not restarted on each execute.
			if(_respawnRoutine != null)
				return;
			_respawnRoutine = StartCoroutine(_RespawnRoutine());
		}

		public override void End()
		{
			base.End();

			if(_respawnRoutine != null)
			{
				StopCoroutine(_respawnRoutine);
				_respawnRoutine = null;
			}
		}

		private IEnumerator _RespawnRoutine()
		{
			yield return new WaitForSeconds(Random.Range(minRespawnDelay, maxRespawnDelay));

			float waitTime = 0;
			bool waitForPlayers;
			// With an interval of 0.5 and a limit of 4, the loop waits at most eight times:
			// waitTime reaches 4 after the eighth wait and the loop stops.
			do
			{
				waitForPlayers = false;
				for(int i = 0, count = PlayerEntity.allHeroPlayers.Count; i < count; ++i)
				{
					PlayerEntity player = PlayerEntity.allHeroPlayers[i];
					if(!player.character.RoomPlayer.IsBot() && player.AvatarState.CurrentState == AvatarState.State.Dead)
					{
						waitForPlayers = true;
						break;
					}
				}

				if(waitForPlayers)
				{
					yield return new WaitForSeconds(waitForPlayerInterval);
					waitTime += waitForPlayerInterval;
				}
			} while(waitForPlayers && waitTime < waitForPlayerTime);
			
			_avatarState.RequestRespawn();

			_respawnRoutine = null;
		}
	}
}
