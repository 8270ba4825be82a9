/*
 * Hold-to-respawn button. Holding the submit action accumulates time, which fills a circle and
 * plays a looping effect for everyone. Once held past the hold delay while respawning is allowed,
 * it executes. Releasing drains the time and stops the effect. The hero life-pool event and the
 * match mode decide whether respawning is allowed. SetInputPlayer must find the local avatar
 * before the first state change.
 */
using Bolt;
using TalviNix;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	public class UIRespawnButton : UIButton
	{
	    public Image respawnCircle;
	    public Image respawnCircleShadow;
	    public Text text;
	    public TMPro.TextMeshProUGUI textTPro;
	    private int _fxId;
	    private float _respawnHoldDelay = 2f;
	    private float _time;
	    private bool _respawning;
		private bool _respawnable;
		private AvatarState _player;
	    private Vector3[] _vectors = new Vector3[1];
	    private GameFxManager.PlayFxData _fxdata;
	    /// <summary>
	    /// The fill is recomputed on every set, so Update keeps the circle in step. With a delay of
	    /// 2 and 0.5 s held, the fill is 0.25. When not respawnable, the fill is 0 and the shadow
	    /// is hidden. The effect starts or stops only when the value actually changes.
	    /// </summary>
	    private bool _Respawning
	    {
	        get { return _respawning; }
	        set
	        {
	            respawnCircle.fillAmount = _respawnable ? (_time / _respawnHoldDelay) : 0;
	            respawnCircleShadow.enabled = respawnCircle.fillAmount > 0;
	            if (_respawning != value)
	            {
	                _respawning = value;
	            }
	            else
	            {
	                return;
	            }

	            _vectors[0] = _player.transform.position;
	            // The effect data is built once, on the first change, and reused afterwards.
	            if(_fxdata == null)
	            {
	                _fxdata = new GameFxManager.PlayFxData(_player.Id, _vectors);
	            }

	            if (value)
	            {
	                // The returned id is kept so the matching Stop call can end this effect.
	                GameManagers.Fx.Play(FxTarget.Everyone, (int)GameManagers.Fx.respawnLoop, _fxdata, out _fxId);
	            }
	            else
	            {
	                GameManagers.Fx.Stop(FxTarget.Everyone, _fxId);
	            }
	        }
	    }

	    protected override void Awake()
	    {
	        base.Awake();
	        GameManagers.Events.RegisterCallback(BossVsVikingsMode.c_lifePoolCount, _OnHeroLifepoolCountChanged);
	    }

		void OnDestroy()
		{
			if(GameManagers.Events)
			{
				GameManagers.Events.UnregisterCallback(BossVsVikingsMode.c_lifePoolCount, _OnHeroLifepoolCountChanged);
			}
		}

		/// <summary>
		/// A life pool above zero allows respawning and shows the text. At zero, it hides the text.
		/// </summary>
		private void _OnHeroLifepoolCountChanged(IEventData obj)
		{
			int val = (obj as IntEventData).value;
			_respawnable = val > 0;
			textTPro.gameObject.SetActive(_respawnable);
		}

		/// <summary>
		/// Resets state directly, without the property, so no effect is stopped here. Respawning is
		/// allowed unless a BossVsVikingsMode reports an empty life pool.
		/// </summary>
		private void OnEnable()
	    {
	        _time = 0;
	        _respawning = false;
			_respawnable = true;
			BossVsVikingsMode mode = GameManagers.Match.Mode as BossVsVikingsMode;
			if(mode != null)
			{
				_respawnable = mode.LifePoolCount > 0;
			}
			respawnCircle.fillAmount = 0;
	    }

	    private void OnDisable()
	    {
	        // Goes through the property so a running effect is stopped.
	        _Respawning = false;
	    }

	    /// <summary>
	    /// Looks up the local player whose localId matches this Rewired player's id. If there is
	    /// none, the avatar and the hold delay stay as they were.
	    /// </summary>
	    public override void SetInputPlayer(Rewired.Player inputPlayer)
	    {
	        base.SetInputPlayer(inputPlayer);

	        //Get the Avatar state.
	        IGameRoomPlayer player = GameManagers.Room.FindLocalPlayer(p => { return p.Description.localId == _inputPlayer.id; });
	        if (player == null)
	        {
	            return;
	        }
	        PlayerEntity entity = PlayerEntity.GetPlayerEntity(player);
	        _player = entity.AvatarState;
	        _respawnHoldDelay = MatchMode.Parameters.respawnWaitTime;
	    }

	    /// <summary>
	    /// Only the single input player is read here, not the player list.
	    /// </summary>
	    protected override void Update()
	    {
	        if (_inputPlayer != null)
	        {
	            if (_inputPlayer.GetButton(submitAction))
	            {
	                _time += Time.deltaTime;
	                
	                // Time must exceed the delay: with a delay of 2, the respawn fires on the
	                // first frame after 2 s of holding. The effect is stopped before executing,
	                // and the timer restarts.
	                if(_respawnable && _time > _respawnHoldDelay)
	                {
	                    _Respawning = false;
	                    _Execute();
	                    _time = 0;
	                }
	                else
	                {
	                    _Respawning = true;
	                }
	            }
	            else
	            {
	                // The timer drains at the rate it filled, so 1.5 s of holding takes 1.5 s to
	                // empty.
	                _time = Mathf.Max(0, _time -= Time.deltaTime);
	                _Respawning = false;
	            }
	        }
	    }
	}
}
