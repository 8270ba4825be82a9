namespace TalviNix.StatsAndAwards
{
	using Bolt;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// This class handles data retrieve of game mode stats and awards
	/// </summary>
	public class PhotonAwardsManager : Bolt.GlobalEventListener, IAwardsManager
	{
		private bool _matchEnded = false;
		private AwardsManager _awardsManager; // stats collector manager		

		/// <summary>
		/// Filled on the server as awards are computed and on clients as award events arrive;
		/// cleared at every match or resync start.
		/// </summary>
		private Dictionary<IGameRoomPlayer, AwardDataReadable> _awardsMap = new Dictionary<IGameRoomPlayer, AwardDataReadable>();


		// access data
		public bool AwardsDataReady { get => _awardsManager.AwardsDataReady && _matchEnded; }

		/// <summary>
		/// The callback fires only once the player's entry exists, so it may wait indefinitely if
		/// no award is ever stored for that player.
		/// </summary>
		public void GetAwardDataReadable(IGameRoomPlayer player, System.Action<AwardDataReadable> returnAction)
		{
			StartCoroutine(_AwardRetrieveRoutine(player, returnAction));
		}


		public StatsCollector Collector { get => _awardsManager.Collector; }

		// Singleton
		void Awake()
		{
			_awardsManager = GetComponent<AwardsManager>();
			GameManagers.Awards = this;
		}
		void OnDestroy()
		{
			GameManagers.Awards = null;
		}

		// Use this for initialization
		void Start()
		{
			GameManagers.Match.OnStateChanged += _OnMatchStateChanged;
		}

		private void _OnMatchStateChanged(MatchManager.State state)
		{
			switch (state)
			{
				// called at the very beggining of the match
				case MatchManager.State.INIT:
				case MatchManager.State.RESYNC_INIT:

					// Clearing on both server and clients drops awards left over from the previous
					// match before any new ones arrive.
					_awardsMap.Clear();

					if (BoltNetwork.IsServer)
					{
						// started new match
						_awardsManager.StartCollector();
						_matchEnded = false;

						// Stops an award routine still pending from an earlier match so it cannot
						// send stale awards into the new one.
						StopAllCoroutines();
					}
					break;

				case MatchManager.State.RESET:
					// called at the end of the round
					if (BoltNetwork.IsServer)
					{
						// ended match
						_awardsManager.StopCollector();
					}
					break;

				case MatchManager.State.END:
					// all round after 1st are ended by RESET related state. 
					// However the 1st is ended by a STATE END.

					if (BoltNetwork.IsServer)
					{
						_matchEnded = true;
						_awardsManager.EndCollector();
						// Only the server computes awards; clients receive them through the award
						// event handler.
						StartCoroutine(_GetAwards());
					}
					break;
			}
		}

		private IEnumerator _GetAwards()
		{
			// Waits for both the collector's data and the match-ended flag, so a late RESET cannot
			// release the routine early.
			yield return new WaitUntil(() => AwardsDataReady);

			// For Each player retrieve Award
			for (int i = 0; i < _awardsManager.PlayerResults.Count; ++i)
			{
				IGameRoomPlayer player = _awardsManager.PlayerResults[i].player;
				// Late joiners get no award and no event, so a retrieve request for them never
				// completes.
				if(player.IsLateJoiner)
				{
					continue;
				}

				// retrieve data
				int playerAwardIdx = _awardsManager.GetPlayerAwardIdx(player);

				// Cache award idx --> prepare send event
				RoomPlayerAwardEvent evnt = RoomPlayerAwardEvent.Create(GlobalTargets.AllClients, ReliabilityModes.ReliableOrdered);
				evnt.GroupId = player.GroupId;
				evnt.LocalId = player.Description.localId;
				evnt.AwardId = playerAwardIdx;

				// [Send Event]
				// Send data to all clients
				evnt.Send();

				// Store locally
				_awardsMap.Add(player, _awardsManager.GetAwardDataReadable(playerAwardIdx));
			}
		}

		IEnumerator _AwardRetrieveRoutine(IGameRoomPlayer player, System.Action<AwardDataReadable> returnAction)
		{
			// Wait On Dictionary content
			yield return new WaitUntil(() => _awardsMap.ContainsKey(player));

			if (returnAction != null) returnAction.Invoke(_awardsMap[player]);
		}


		// Event receiver (Client)
		public override void OnEvent(RoomPlayerAwardEvent evnt)
		{
			base.OnEvent(evnt);

			// Retrieve precise player
			IGameRoomPlayer player = GameManagers.Room.FindPlayer(p => p.GroupId == evnt.GroupId && p.Description.localId == evnt.LocalId);
			// Events for players not in the room are dropped.
			if (player == null)
			{
				return;
			}

			// Store into the local map table
			if (!_awardsMap.ContainsKey(player))
			{
				_awardsMap.Add(player, _awardsManager.GetAwardDataReadable(evnt.AwardId));
			}
		}
	}
}
