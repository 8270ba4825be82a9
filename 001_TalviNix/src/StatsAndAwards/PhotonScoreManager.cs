/*
 * Gathers end-of-match scores on the server, replicates them to clients over Bolt, and relays
 * tournament statistics to PlayFab. On END the server waits for AwardsManager's stats and has
 * ScoreCalculator build per-player score lists and best counts. It then sends one
 * RoomPlayerScoreEvent per player, followed by an end marker with bestScoresCount -1. Clients fill
 * their tables from those events and set DataReady on the marker. An unauthenticated server gets
 * tournament data by a round trip: a random client supplies the rules, the server computes results
 * on a worker thread, and a random client uploads them.
 */
namespace TalviNix.StatsAndAwards
{
	using Bolt;
	using DevCon;
	using Network;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	/// <summary>
	/// This class handles data retrieve of game mode stats and awards
	/// </summary>
	public class PhotonScoreManager : Bolt.GlobalEventListener, IScoreManager
	{
		/// <summary>
		/// Best-score count per player, as sent in bestScoresCount; GetTopScorePlayer ranks players
		/// by it.
		/// </summary>
		Dictionary<IGameRoomPlayer, int> _playerScoreBests;
		Dictionary<IGameRoomPlayer, List<PlayerScoreData>> _playerScoreDataTable;

		AwardsManager _awardsManager; // stats collector manager		

		private float _maxScorePoints = 0.0f; // mvp score
		private bool _dataReady = false;

		private ScoreCalculator _scoreCalculator;

		private IGameRoomPlayer _mvp;

		public bool DataReady { get => _dataReady; }

		// Singleton
		void Awake()
		{
			GameManagers.Score = this;

			_scoreCalculator = GetComponent<ScoreCalculator>();

			_playerScoreBests = new Dictionary<IGameRoomPlayer, int>();
			_playerScoreDataTable = new Dictionary<IGameRoomPlayer, List<PlayerScoreData>>();
		}
		void OnDestroy()
		{
			GameManagers.Score = null;

			// Pairs with RegisterProvider in Start and removes this component from the dev console
			// when it is destroyed.
			DevConsole.Instance.UnregisterProvider(this);
		}

		// Use this for initialization
		void Start()
		{
			_awardsManager = GetComponent<AwardsManager>();
			GameManagers.Match.OnStateChanged += _OnMatchStateChanged;

			DevConsole.Instance.RegisterProvider(this);
		}

		private void _OnMatchStateChanged(MatchManager.State state)
		{
			switch (state)
			{
				// called at the end of the round
				case MatchManager.State.RESET:
					if (BoltNetwork.IsServer)
					{
						// ended match
						_awardsManager.StopCollector();
					}
					break;

				case MatchManager.State.INIT:
				case MatchManager.State.RESYNC_INIT:
					_dataReady = false;
					_mvp = null;

					// Client tables are emptied at each match start because OnEvent fills them
					// with Add, which throws if a player already has an entry from an earlier
					// match.
					if (BoltNetwork.IsClient)
					{
						_playerScoreBests.Clear();
						_playerScoreDataTable.Clear();

						// Prepare ranking upload
						if(!GameManagers.PlayFab.Authenticated)
						{
							// Authenticates early with an empty callback, so that by match end
							// this client can answer tournament inquiries, which it ignores unless
							// authenticated.
							GameManagers.PlayFab.Authenticate(() => { });
						}
					}
					break;

				case MatchManager.State.END:
					// all round after 1st are ended by RESET related state. 
					// However the 1st is ended by a STATE END.

					if (BoltNetwork.IsServer)
					{
						// ended match
						_awardsManager.StopCollector();

						// Stops any earlier gathering routine, and any pending tournament compute
						// routine on this component, before starting a fresh gathering pass.
						StopAllCoroutines();
						StartCoroutine(_DataGatheringRoutine());
					}
					break;
			}
		}

		private IEnumerator _DataGatheringRoutine()
		{
			// Start normally sets _awardsManager; this covers END arriving before Start ran. If no
			// AwardsManager is found, the routine waits one frame and only marks the data ready,
			// sending no events.
			if (_awardsManager == null)
			{
				_awardsManager = GetComponent<AwardsManager>();
			}

			if (_awardsManager != null)
			{
				yield return new WaitUntil(() => _awardsManager.AwardsDataReady);

				// Without a ScoreCalculator no per-player events are sent, but the end marker
				// below still goes out, so clients stop waiting.
				if (_scoreCalculator != null)
				{
					// Compute data
					_scoreCalculator.GenerateScoresData(_awardsManager.StatsCollection);
					yield return new WaitUntil(() => _scoreCalculator.ScoreDataReady);

					// Retrieve data from Calculator
					_playerScoreDataTable = _scoreCalculator.GetScoreData();
					_playerScoreBests = _scoreCalculator.GetMvpData();

					foreach (KeyValuePair<IGameRoomPlayer, List<PlayerScoreData>> pair in _playerScoreDataTable)
					{
						IGameRoomPlayer player = pair.Key;

						RoomPlayerScoreEvent evnt = RoomPlayerScoreEvent.Create(GlobalTargets.AllClients, ReliabilityModes.ReliableOrdered);
						evnt.GroupId = player.GroupId;
						evnt.LocalId = player.Description.localId;

						PlayerScoreToken token = new PlayerScoreToken();
						// Write loops over scoresCount, not the list, so the count must equal
						// playerScores.Count. The MVP table is indexed with each score-table key,
						// so GetMvpData must hold every player GetScoreData returns, or this
						// throws KeyNotFoundException.
						token.scoresCount = (short)_playerScoreDataTable[player].Count;
						token.bestScoresCount = (short)_playerScoreBests[player];

						token.playerScores = _playerScoreDataTable[player];
						evnt.ScoreData = token;

						// Send data to all clients
						evnt.Send();


						// update PlayFab Persistent Player Statistics
						for (int i = 0; i < token.playerScores.Count; i++)
						{
							PlayerScoreData scoreData = token.playerScores[i];
							_scoreCalculator.UpdatePersistentPlayerData(player, scoreData);
						}

						// Sends one player's event per frame instead of all of them in one frame.
						yield return null;
					}
				}

				// Event to notify data stream end
				RoomPlayerScoreEvent endEvnt = RoomPlayerScoreEvent.Create(GlobalTargets.AllClients, ReliabilityModes.ReliableOrdered);
				// The marker carries no list; scoresCount stays 0, so Write never touches the null
				// playerScores, and -1 is the value clients test for.
				PlayerScoreToken endToken = new PlayerScoreToken();
				endToken.bestScoresCount = -1;
				endEvnt.ScoreData = endToken;
				endEvnt.Send();

				// [Tournament]	Upload Player Statistics
				if (GameManagers.PlayFab.Authenticated)
				{
					// Custom modes skip the direct upload; with an authenticated server, no
					// tournament data is then sent at all.
					if (!GameManagers.ModeManager.RequestCustomMode)
					{
						GameManagers.PlayFab?.UpdateTournamentData(_awardsManager.StatsCollection);
					}
				}
				else
				{
					// Bad Practice: this depends on room access order
					_SendPlayfabInquiry();
				}
			}
			else
			{
				yield return null;
			}

			// On the server, DataReady turns true only after the events, the end marker and the
			// tournament step; clients set it when the end marker arrives.
			_dataReady = true;
		}




		// Event receiver (Server, Client)
		public override void OnEvent(PlayfabEvent evnt)
		{
			switch (evnt.EventId)
			{
				// [Client] asks Server to request a player rules
				case (int)PlayFabEventType.INQUIRE_TOURNAMENT:
					{
						Debug.Log("[ScoreManager] Tournament inquiry received");

						if (GameManagers.PlayFab.Authenticated)
						{
							int requestedVersion = -1;

							IntEventData_PT eventData = evnt.EventData as IntEventData_PT;
							if (eventData != null)
							{
								requestedVersion = eventData.data.value;
							}

							// A missing or differently typed payload leaves -1, which fails this
							// check like any value of 0 or less, so no rules are sent.
							if (requestedVersion <= 0)
							{
								Debug.LogWarning("[ScoreManager] invalid trounament data version requested (" + requestedVersion + ")");
								break;
							}

							// The callback runs after the status check returns, so the network and
							// the active tournament are checked again inside it.
							GameManagers.PlayFab.CheckPlayerStatus((bool result) =>
							{
								// Invalid connection: Skip
								if (!PhotonConnectionManager.Instance.IsNetworkRunning())
								{
									return;
								}

								// The active tournament's token is reused as the response. Its
								// RulesVersionOverride is set to the requested version before the
								// support check, and an unsupported version ends the exchange with
								// no response.
								TournamentRulesDataToken tournamentToken = GameManagers.PlayFab.ActiveTournament;
								if (tournamentToken == null)
								{
									return;
								}

								// set the transition process version
								tournamentToken.RulesVersionOverride = (byte)requestedVersion;

								// Wrong Data version: Skip
								if(!tournamentToken.IsSerializationVersionSupported())
								{
									return;
								}

								// Send response
								PlayfabEvent response = PlayfabEvent.Create(GlobalTargets.OnlyServer, ReliabilityModes.ReliableOrdered);
								response.EventId = (int)PlayFabEventType.REQUEST_TOURNAMENT;
								response.EventData = tournamentToken;
								response.Send();
							});
						}
						break;
					}

				// [Server] Asks Client to compute tournament data
				case (int)PlayFabEventType.REQUEST_TOURNAMENT:
					TournamentRulesDataToken dataToken = evnt.EventData as TournamentRulesDataToken;
					if(dataToken == null)
					{
						break;
					}

					Debug.Log("[ScoreManager] Tournament data received");

					PlayerStatsCollection ownerPlayerStats = _awardsManager.StatsCollection;
					// Results are computed from the server's own stats collection, then sent to
					// one randomly chosen client for upload.
					StartCoroutine(_ThreadedTournamentComputeRoutine(ownerPlayerStats, dataToken, (TournamentMatchDataToken resultToken) =>
					{
						// Select a random player
						List<IGameRoomPlayer> roomPlayers = GameManagers.Room.FindPlayers(p => !String.IsNullOrEmpty(p.Description.playFabId));
						if(roomPlayers.Count == 0)
						{
							return;
						}

						// post	them result
						int randomPlayerIdx = UnityEngine.Random.Range(0, roomPlayers.Count);
						int randomGroupId = roomPlayers[randomPlayerIdx].GroupId;

						// Maps the chosen player's GroupId to a connection through its
						// ServerAcceptToken; if no connection matches, nothing is sent.
						BoltConnection connection = PhotonConnectionManager.Instance.FindConnection(c =>
						{
							ServerAcceptToken serverToken = c.AcceptToken as ServerAcceptToken;
							return serverToken != null && serverToken.groupId == randomGroupId;
						});

						// Skip invalid connections
						if (connection == null) return;

						// Post playfab
						PlayfabEvent response = PlayfabEvent.Create(connection, ReliabilityModes.ReliableOrdered);
						response.EventId = (int)PlayFabEventType.UPLOAD_TOURNAMENT;
						response.EventData = resultToken;
						response.Send();
					}));

					break;


				// [Client] Upload local player result
				case (int)PlayFabEventType.UPLOAD_TOURNAMENT:
					{
						TournamentMatchDataToken matchDataToken = evnt.EventData as TournamentMatchDataToken;
						if (matchDataToken == null)
						{
							break;
						}

						Debug.Log("[ScoreManager] Tournament results received");

						// Upload
						if (GameManagers.PlayFab.Authenticated)
						{
							// An unauthenticated client drops the received results without
							// uploading.
							GameManagers.PlayFab.UpdateTournamentData(matchDataToken);
						}
						break;
					}
			}
		}

		private IEnumerator _ThreadedTournamentComputeRoutine(PlayerStatsCollection stats, TournamentRulesDataToken rules, System.Action<TournamentMatchDataToken> onSuccess)
		{
			bool success = false;
			TournamentMatchDataToken token = null;

			// The token constructor runs on a separate thread and writes token and success through
			// the captured locals. The coroutine polls each frame until the thread exits, then
			// calls onSuccess on the main thread, and only when success is true.
			System.Threading.Thread thread = new System.Threading.Thread(() =>
			{
				token = new TournamentMatchDataToken(rules, ref stats, out success);
			});
			thread.Start();

			// wait
			yield return new WaitUntil(() => thread.IsAlive == false);

			// Execute of success
			if(success)
			{
				// return
				onSuccess?.Invoke(token);
			}
		}

		// Event receiver (Client)
		public override void OnEvent(RoomPlayerScoreEvent evnt)
		{
			base.OnEvent(evnt);

			PlayerScoreToken token = evnt.ScoreData as PlayerScoreToken;
			if (token == null)
			{
				return;
			}

			// Detect end of data stream
			if (token.bestScoresCount == -1)
			{
				// Enable data grabbing
				_dataReady = true;
				return;
			}

			// Events for late joiners, or for players not found in the room, are dropped.
			IGameRoomPlayer player = GameManagers.Room.FindPlayer(p => p.GroupId == evnt.GroupId 
				&& p.Description.localId == evnt.LocalId && p.IsLateJoiner == false);

			if (player == null)
			{
				return;
			}

			// Decode data
			List<PlayerScoreData> scoreList = token.playerScores;
			for (int i = 0; i < scoreList.Count; i++)
			{
				PlayerScoreData scoreData = scoreList[i];
				// scoreData is passed by ref, so UpdatePersistentPlayerData receives whatever the
				// calculator leaves in the local variable.
				_scoreCalculator.UpdateScoreData(scoreData.scoreIdx, ref scoreData);

				// Update Persistent Player Data
				_scoreCalculator.UpdatePersistentPlayerData(player, scoreData);
			}

			// Feed Local Table
			_playerScoreBests.Add(player, token.bestScoresCount);
			// Add throws if this player already has an entry, so each player is expected once per
			// match between INIT clears.
			_playerScoreDataTable.Add(player, scoreList);
		}

		/// <summary>
		/// Returns 0 for a player with no entry, for example before that player's event has
		/// arrived.
		/// </summary>
		public int GetPlayerScoreDataCount(IGameRoomPlayer player)
		{
			if (_playerScoreDataTable == null)
			{
				return 0;
			}

			if (!_playerScoreDataTable.ContainsKey(player))
			{
				return 0;
			}

			return _playerScoreDataTable[player].Count;
		}

		public PlayerScoreData GetPlayerScoreData(IGameRoomPlayer player, int idx)
		{
			if (_playerScoreDataTable.TryGetValue(player, out List<PlayerScoreData> value))
			{
				// An out-of-range index or an unknown player yields null instead of an exception.
				if (idx < 0 || idx >= value.Count)
				{
					return null;
				}
				return value[idx];
			}

			return null;
		}

		public IGameRoomPlayer GetTopScorePlayer()
		{
			// The MVP is cached after the first successful search and cleared when a match starts.
			if (_mvp == null)
			{
				if (_playerScoreBests == null)
				{
					return null;
				}

				// Try Find MVP
				_maxScorePoints = -1;
				foreach (KeyValuePair<IGameRoomPlayer, int> pair in _playerScoreBests)
				{
					if (_maxScorePoints < pair.Value)
					{
						_maxScorePoints = pair.Value;
						_mvp = pair.Key;
					}
				}
			}

			return _mvp;
		}


		/// <summary>
		/// Uses the same random-client selection as the REQUEST_TOURNAMENT handler, but sends
		/// INQUIRE_TOURNAMENT. The receiving client reads its integer payload as the requested
		/// rules version, which must be positive.
		/// </summary>
		internal static void _SendPlayfabInquiry()
		{
			List<IGameRoomPlayer> roomPlayers = GameManagers.Room.FindPlayers(p => !String.IsNullOrEmpty(p.Description.playFabId));
			if (roomPlayers.Count == 0)
			{
				return;
			}

			int randomPlayerIdx = UnityEngine.Random.Range(0, roomPlayers.Count);
			int randomGroupId = roomPlayers[randomPlayerIdx].GroupId;

			BoltConnection connection = PhotonConnectionManager.Instance.FindConnection(c =>
			{
				ServerAcceptToken serverToken = c.AcceptToken as ServerAcceptToken;
				return serverToken != null && serverToken.groupId == randomGroupId;
			});

			// Skip invalid connections
			if (connection == null) return;

			IntEventData rulesVersionData = new IntEventData(1);
			PlayfabEvent inquiry = PlayfabEvent.Create(connection, ReliabilityModes.ReliableOrdered);
			inquiry.EventId = (int)PlayFabEventType.INQUIRE_TOURNAMENT;
			inquiry.EventData = IntEventData_PT.Create(rulesVersionData);
			inquiry.Send();
		}
	}


	public class PlayerScoreToken : IProtocolToken
	{
		public short bestScoresCount;
		public short scoresCount;
		public List<PlayerScoreData> playerScores;

		/// <summary>
		/// Reads fields in exactly the order Write emits them: best count, entry count, then each
		/// entry's index as ushort followed by two floats. The entry count read from the packet
		/// sizes the new list.
		/// </summary>
		public void Read(UdpKit.UdpPacket packet)
		{
			bestScoresCount = packet.ReadShort();

			scoresCount = packet.ReadShort();
			playerScores = new List<PlayerScoreData>();

			for (int i = 0; i < scoresCount; i++)
			{
				PlayerScoreData score = new PlayerScoreData();

				score.scoreIdx = packet.ReadUShort();
				score.valueNumber = packet.ReadFloat();
				score.valueBar = packet.ReadFloat();
				
				playerScores.Add(score);
			}
		}

		public void Write(UdpKit.UdpPacket packet)
		{
			packet.WriteShort(bestScoresCount);

			packet.WriteShort(scoresCount);

			for (int i = 0; i < scoresCount; i++)
			{
				// scoreIdx is narrowed to ushort on the wire, which matches ReadUShort in Read.
				packet.WriteUShort((ushort)playerScores[i].scoreIdx);
				packet.WriteFloat(playerScores[i].valueNumber);
				packet.WriteFloat(playerScores[i].valueBar);
			}
		}
	}
}
