/*
 * Keeps a registry of effect prefabs keyed by their GameFxId, plays them from object pools, and
 * tracks each running instance under a play id so that Stop and Command can reach it later. A
 * prefab must go through RegisterFx before Play; its pool is built on first use, and pooled
 * objects the pool drops are removed from tracking. Play, Stop and Command raise events after
 * acting locally, and controller-bound plays travel through a player's fxEventsChannel back into
 * Play. A separate per-entity damage flash animates rim shader values on renderers every Update.
 */
using System.Collections.Generic;
using TalviNix.Utils;
using UnityEngine;
using UnityEngine.Events;


namespace TalviNix
{
	public class GameFxManager : MonoBehaviour
	{
		/// <summary>
		/// Carries a damage type and amount alongside a play request.
		/// </summary>
		public class DamageFxData { public int dmgType; public int damage; }

		/// <summary>
		/// Arguments for one play request: owner entity, optional target id (-1 when unset), and
		/// loose Vector3/Vector2 arrays whose meaning each effect decides for itself.
		/// </summary>
		public class PlayFxData : IEventData
		{
			public EntityId owner;
			public int targetId;
			public Vector3[] data;
			public Vector2[] data2;
			public DamageFxData dmgData;

			public PlayFxData(EntityId owner, params Vector3[] data)
			{
				this.owner = owner;
				this.data = data;
				data2 = null;
				dmgData = null;
				targetId = -1;
			}

			public PlayFxData(EntityId owner, Vector3[] data, Vector2[] data2)
			{
				this.owner = owner;
				this.data = data;
				this.data2 = data2;
				dmgData = null;
				targetId = -1;
			}

			public PlayFxData(EntityId owner, Vector3[] data, Vector2[] data2, DamageFxData dmgData, int targetId = -1)
			{
				this.owner = owner;
				this.data = data;
				this.data2 = data2;
				this.dmgData = dmgData;
				this.targetId = targetId;
			}

			/// <summary>
			/// Shared empty request with an invalid owner and null data.
			/// </summary>
			public static PlayFxData c_Null = new PlayFxData(EntityId.Invalid, null);
		}

		public class StopFxData : IEventData
		{
			public Vector3[] data;
			public StopFxData(Vector3[] data) { this.data = data; }
			public static StopFxData c_Null = new StopFxData(null);
		}

		public class CommandFxData : IEventData
		{
			public ushort commandId;
			public short commandData;
			public CommandFxData(ushort commandId, short commandData = 0) { this.commandId = commandId; this.commandData = commandData; }
			public static CommandFxData c_Null = new CommandFxData(0, 0);
		}

		/// <summary>
		/// Handlers for OnPlayFx, OnStopFx and OnCommandFx, raised after the local action succeeds
		/// or, for Stop, always.
		/// </summary>
		public delegate void PlayFxHandler(FxTarget target, int fxId, int type, PlayFxData data);
		public delegate void StopFxHandler(FxTarget target, int fxId, StopFxData data);
		public delegate void CommandFxHandler(FxTarget target, int fxId, CommandFxData data);

		/// <summary>
		/// Effect type 0 means no effect; every Play overload returns false for it.
		/// </summary>
		public const int c_FxNone = 0;
		/// <summary>
		/// Returned through the out fxId when nothing was played.
		/// </summary>
		public static int c_InvalidId = -1;

		/// <summary>
		/// Running counter for the low 24 bits of UniqueFxId, reset by ResetIds.
		/// </summary>
		private static int _fxIndex = 0;

		public static GameFxManager gameInstance;
		/// <summary>
		/// Packs the room identifier into the top 8 bits and the counter into the low 24. With
		/// identifier 3 and counter 5 this returns (3 &lt;&lt; 24) | 5 = 50331653, and the counter
		/// becomes 6. Without a room the high bits are 0.
		/// </summary>
		public static int UniqueFxId { get { int piece = 0; if (GameManagers.Room != null) piece = GameManagers.Room.Identifier(); return (piece << (8*3)) | _fxIndex++; } }
		public static void ResetIds() { _fxIndex = 0; }

		[Header("Damage Flash Effect")] public FlashFxCurveParams flashConfig;
		public float flashFxWaitTime = 0.08f;

		public const string c_RimIntensity = "_RimIntensity";
		public const string c_RimName = "_RimColor";
		public const string c_RimPower = "_RimPower";

		[Header("Effects")]
		public int fxAliveTime = 10;
		public GameFxAssetReference damageNumbers;
		public GameFxAssetReference lateJoin;
		public GameFxAssetReference respawnLoop;
		public GameFxAssetReference crown; 
		public GameFxAssetReference levelUp;

		/// <summary>
		/// Registered prefab and its lazily created pool, keyed by effect id.
		/// </summary>
		private Dictionary<int, FxData> _fxData = new Dictionary<int, FxData>();
		/// <summary>
		/// Prefab name to effect id, filled by RegisterFx and read by GetFxId.
		/// </summary>
		private Dictionary<string, int> _idMap = new Dictionary<string, int>();
		/// <summary>
		/// One entry per pooled effect instance that has played, holding the id it last played
		/// under.
		/// </summary>
		private List<Fx> _effects = new List<Fx>();

		[System.Serializable]
		private class Fx
		{
			public int fxId;
			public IGameFx fx;
			public Fx(int fxId, IGameFx fx) { this.fxId = fxId; this.fx = fx; }
		}

		private class FxData
		{
			public GameObject fxPrefab;
			public ObjectPool pool;
		}

		/// <summary>
		/// Rim-light flash on one entity's renderers. RefreshFx restarts a countdown from
		/// flashDuration, UpdateFx runs it down, and each step writes curve values sampled at the
		/// remaining fraction.
		/// </summary>
		private class FlashFx
		{
			private MaterialPropertyBlock _damageFlashEffectBlock;
			private float _lastRefreshTime;
			private float _fxTime;
			private List<Renderer> _renderers;
			private HashSet<Renderer> _usedRenderersCache;
			private Entity _assigendEntity;
			/// <summary>
			/// True while the entity looked up at construction still compares non-null; Update
			/// drops the flash once this is false.
			/// </summary>
			public bool Alive => _assigendEntity != null;
			public FlashFxCurveParams FlashConfig => GameManagers.Fx.flashConfig;

			public FlashFx(EntityId id, List<Renderer> renderers)
			{
				_damageFlashEffectBlock = new MaterialPropertyBlock();
				_renderers = renderers;
				_assigendEntity = Entity.FindEntityObject<Entity>(id);
			}

			/// <summary>
			/// Stops updating once the countdown goes negative, after one last write with t clamped
			/// to 0, which leaves the curves at their end values.
			/// </summary>
			public void UpdateFx(float deltaTime) { if (_fxTime < 0) return; _fxTime -= deltaTime; _UpdateFxValues(); }
			public void RefreshFx(List<Renderer> renderers = null)
			{
				// Refreshes within flashFxWaitTime of the last one are ignored, including their
				// renderer list, so rapid hits don't keep restarting the flash.
				if (Time.time - _lastRefreshTime < GameManagers.Fx.flashFxWaitTime)
					return;

				// A null list keeps the current renderers.
				if (renderers != null)
					_renderers = renderers;

				_lastRefreshTime = Time.time;
				_fxTime = FlashConfig.flashDuration;
			}

			private void _UpdateFxValues()
			{
				// Fraction of the flash left, from 1 down to 0. With flashDuration 0.2 and 0.05 s
				// elapsed, t = 0.15 / 0.2 = 0.75.
				float t = Mathf.Max(0, _fxTime / FlashConfig.flashDuration);
				// Walks backwards so destroyed renderers can be removed during the loop; the
				// method returns once none are left.
				for (int i = _renderers.Count - 1; i >= 0; i--)
				{
					var r = _renderers[i];
					if (r == null)
					{
						_renderers.RemoveAt(i);

						i = Mathf.Clamp(i, 0, _renderers.Count - 1);

						if (_renderers.Count == 0)
							return;
					}
					else
					{
						_SetAsPropertyBlock(r, t);
					}
				}
			}

			private void _SetAsPropertyBlock(Renderer r, float t)
			{
				_damageFlashEffectBlock.SetFloat(c_RimIntensity, FlashConfig.flashIntensityCurve.Evaluate(t));
				_damageFlashEffectBlock.SetFloat(c_RimPower, FlashConfig.rimPowerCurve.Evaluate(t));
				_damageFlashEffectBlock.SetColor(c_RimName, FlashConfig.gradient.Evaluate(t));

				// Sets the same block on each material slot so every sub-material gets the flash.
				for (int i = r.materials.Length -1; i >= 0; i--)
				{
					r.SetPropertyBlock(_damageFlashEffectBlock, i);
				}
			}

			private void _SetAsMaterialInstance(Renderer r, float t)
			{
				for (int i = r.materials.Length - 1; i >= 0; i--)
				{
					var m = r.materials[i];
					m.SetColor(c_RimName, FlashConfig.gradient.Evaluate(t));
					m.SetFloat(c_RimPower, FlashConfig.rimPowerCurve.Evaluate(t));
					m.SetFloat(c_RimIntensity, FlashConfig.flashIntensityCurve.Evaluate(t));
				}
			}
		}

		/// <summary>
		/// Active flashes by entity, with _flashingIds as the ordered list Update walks.
		/// </summary>
		private Dictionary<EntityId, FlashFx> _damageFlashEffectTargets;
		private List<EntityId> _flashingIds;

		protected virtual void Awake()
		{
			// Registers itself as the shared instance; FlashFx reads its config through
			// GameManagers.Fx, and OnDestroy clears it.
			GameManagers.Fx = this;
			transform.Defaults();
			_damageFlashEffectTargets = new Dictionary<EntityId, FlashFx>();
			_flashingIds = new List<EntityId>();
		}

		void Update()
		{
			bool hasNull = false;
			// Entries whose flash or entity has gone are set to EntityId.Invalid during the walk
			// and removed afterwards in a single RemoveAll.
			for (int i = _flashingIds.Count - 1; i >= 0; i--)
			{
				FlashFx f;
				_damageFlashEffectTargets.TryGetValue(_flashingIds[i], out f);

				if (f == null) // it was destroyed?
				{
					_flashingIds[i] = EntityId.Invalid;
					_damageFlashEffectTargets.Remove(_flashingIds[i]);
					hasNull = true;
				}
				else if (f.Alive) // It's still being tracked
				{
					f.UpdateFx(Time.deltaTime);
				}
				else // Lost the entity
				{
					_damageFlashEffectTargets.Remove(_flashingIds[i]);
					_flashingIds[i] = EntityId.Invalid;
					hasNull = true;
				}
			}
			if (hasNull)
				_flashingIds.RemoveAll(p => p == EntityId.Invalid);
		}

		void OnDestroy()
		{
			GameManagers.Fx = null;
		}

		/// <summary>
		/// Prefabs without a GameFxId are ignored. A second prefab with an already registered id is
		/// ignored too, so the first registration wins.
		/// </summary>
		public void RegisterFx(GameObject fxPrefab)
		{
			GameFxId id = fxPrefab.GetComponent<GameFxId>();
			if (id != null)
				if (!_fxData.ContainsKey(id.id))
				{
					_fxData[id.id] = new FxData { fxPrefab = fxPrefab, pool = null };
					_idMap[fxPrefab.name] = id.id;
				}
					
		}

		/// <summary>
		/// Returns c_FxNone (0) for empty or unknown names, so passing the result to Play then does
		/// nothing and returns false.
		/// </summary>
		public int GetFxId(string fxName)
		{
			if (string.IsNullOrEmpty(fxName))
				return 0;

			int fxId = 0;
			_idMap.TryGetValue(fxName, out fxId);
			return fxId;
		}

		/// <summary>
		/// Generates a fresh id through UniqueFxId; the other overload reuses an id chosen
		/// elsewhere, such as one that arrived through the player channel.
		/// </summary>
		public bool Play(FxTarget target, int effectType, PlayFxData fxData, out int fxId, Transform parent = null)
		{
			fxId = c_InvalidId;

			if (effectType == c_FxNone)
				return false;

			fxId = UniqueFxId;
			return _PlayFx(target, fxId, effectType, fxData, parent);
		}

		public bool Play(FxTarget target, int fxId, int effectType, PlayFxData fxData, Transform parent = null)
		{
			if (effectType == c_FxNone)
				return false;

			return _PlayFx(target, fxId, effectType, fxData, parent);
		}

		/// <summary>
		/// Does not play locally. It sends the id, type and data through the player's channel and
		/// returns the channel's result.
		/// </summary>
		public bool PlayOnController(AvatarState playerState, int effectType, PlayFxData fxData, out int fxId)
		{
			fxId = c_InvalidId;

			if (effectType == c_FxNone)
				return false;

			fxId = UniqueFxId;
			return playerState.fxEventsChannel.SendToController(fxId, effectType, fxData);
		}

		public void RegisterPlayer(AvatarState playerState)
		{
			if (playerState)
				playerState.fxEventsChannel.AddListener(_OnPlayerFxEvent);
		}

		public void UnregisterPlayer(AvatarState playerState)
		{
			if (playerState)
				playerState.fxEventsChannel.RemoveListener(_OnPlayerFxEvent);
		}

		/// <summary>
		/// Channel listener added by RegisterPlayer. It replays the event locally under the
		/// sender's id, so Stop and Command with that id work on this side as well.
		/// </summary>
		private void _OnPlayerFxEvent(int fxId, int effectType, IEventData fxData)
		{
			Play(FxTarget.Local, fxId, effectType, fxData as PlayFxData, null);
		}
	
		public event PlayFxHandler OnPlayFx;
		private bool _PlayFx(FxTarget target, int fxId, int effectType, PlayFxData fxData, Transform parent = null)
		{
			if (effectType == c_FxNone)
				return false;

			// GetPool logs an error and returns null for unregistered types, which makes this
			// method return false.
			ObjectPool pool = GetPool(effectType);
			if (pool)
			{
				GameObject obj = pool.Get();

				// With a parent, the instance is reparented and zeroed locally; otherwise it keeps
				// whatever placement the effect sets in PlayFx.
				if (parent)
				{
					obj.transform.parent = parent;
					obj.transform.localPosition = Vector3.zero;
					obj.transform.localRotation = Quaternion.Euler(Vector3.zero);
				}

				IGameFx fxInterface = obj.GetComponent<IGameFx>();
				// If the effect rejects the data, nothing is tracked and OnPlayFx is not raised.
				if (!fxInterface.PlayFx(fxData))
					return false;
				
				// Pooled instances are reused, so an existing entry for the same instance is given
				// the new id instead of adding a duplicate.
				var findResult = _effects.Find(x => x.fx == fxInterface);
				if (findResult != null)
					findResult.fxId = fxId;
				else
					_effects.Add(new Fx(fxId, fxInterface));

				if (OnPlayFx != null)
					OnPlayFx(target, fxId, effectType, fxData);

				return true;
			}

			return false;
		}

		public event StopFxHandler OnStopFx;
		/// <summary>
		/// Only the first entry with the id is handled. A live effect is told to stop but stays
		/// tracked until its pool removes it, while an entry with a null effect is dropped.
		/// OnStopFx fires even when no entry matched.
		/// </summary>
		public void Stop(FxTarget target, int fxId, StopFxData data = null)
		{
			for (int i = 0; i < _effects.Count; i++)
			{
				var fx = _effects[i];
				if (fx.fxId == fxId)
				{
					if (fx.fx != null)
					{
						fx.fx.StopFx(data);
						break;
					}

					_effects.RemoveAt(i);
					break;
				}
			}

			if (OnStopFx != null)
				OnStopFx(target, fxId, data);
		}

		public event CommandFxHandler OnCommandFx;
		/// <summary>
		/// Returns true and raises OnCommandFx only when a tracked entry has the id.
		/// </summary>
		public bool Command(FxTarget target, int fxId, CommandFxData data)
		{
			for (int i = 0; i < _effects.Count; i++)
			{
				var fx = _effects[i];
				if (fx.fxId == fxId)
				{
					fx.fx.Command(data);

					if (OnCommandFx != null)
						OnCommandFx(target, fxId, data);

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A second hit on an entity already flashing refreshes it and may swap its renderers. A
		/// new entity gets a FlashFx that is tracked in both collections and then refreshed once to
		/// start the countdown.
		/// </summary>
		public void DamageFlashEffect(EntityId id, List<Renderer> renderers)
		{
			FlashFx ef;
			if (_damageFlashEffectTargets.TryGetValue(id, out ef))
			{
				ef.RefreshFx(renderers);
				return;
			}
			ef = new FlashFx(id, renderers);
			_flashingIds.Add(id);
			_damageFlashEffectTargets.Add(id, ef);
			ef.RefreshFx(null);

		}

		/// <summary>
		/// Subscribed to each pool's OnObjectRemoved. It removes the destroyed instance's tracking
		/// entry and clears out entries whose effect is null along the way.
		/// </summary>
		void OnEffectRemoved(GameObject effect)
		{
			IGameFx fxInterface = effect.GetComponent<IGameFx>();
			for (int i = _effects.Count - 1; i > -1; i--)
			{
				if (_effects[i].fx == null)
					_effects.RemoveAt(i);

				if (_effects[i].fx == fxInterface)
				{
					_effects.RemoveAt(i);
					break;
				}
					
			}
		}

		/// <summary>
		/// Builds the pool the first time a type is played: a child object named after the prefab
		/// holds an ObjectPool whose instances live fxAliveTime, and its removal callback is hooked
		/// up. The pool is stored on the FxData so later calls reuse it.
		/// </summary>
		private ObjectPool GetPool(int fxType)
		{
			FxData data = null;
			if (_fxData.TryGetValue(fxType, out data))
			{
				if (data.pool != null)
					return data.pool;

				var go = new GameObject(data.fxPrefab.name);
				go.transform.SetParent(transform);
				go.transform.Defaults();

				var pool = go.AddComponent<ObjectPool>();
				pool.poolObject = data.fxPrefab;
				pool.poolObjectParent = go.transform;
				pool.aliveTime = fxAliveTime;
				pool.OnObjectRemoved += OnEffectRemoved;

				data.pool = pool;
				return pool;
			}

			Debug.LogErrorFormat("No FX with id {0} has been registered to Game FX Manager!", fxType);
			return null;
		}
	}
}
