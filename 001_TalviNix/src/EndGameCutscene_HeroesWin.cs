/*
 * Stages the heroes-win ending. Presetup spawns a boss model and a model of the hero who killed
 * the boss under this object, gives the hero a coloured trail and an "EndGame" animator trigger,
 * and fills the cutscene HUD with the hero's name and colour. Each piece has a fallback from the
 * scene helper singletons when no real player exists. PlayTime then fires two timed effects: a
 * camera strobe and the end of the trail. The HUD shown in Presetup is hidden once the base play
 * routine ends.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class EndGameCutscene_HeroesWin : EndGameCutscene
    {
        [Header("Strobe effect")]
        public bool strobeToggle = false;
        /// <summary>
        /// Seconds of cutscene time after which the strobe starts; it is compared with the time
        /// passed to PlayTime.
        /// </summary>
        public float strobeEffectTime = 4f;

        [Header("Heroes Trail")]
        public GameObject heroTrailPrefab;
        /// <summary>
        /// Seconds after which the hero trail renderer is disabled. With the defaults, the trail
        /// stops at 3.5 s, just before the strobe starts at 4 s.
        /// </summary>
        public float heroTrailTime = 3.5f;

        private TrailRenderer _heroTrail;

        /// <summary>
        /// One-shot flag that PlayTime clears after firing the strobe. Play re-arms it from
        /// strobeToggle.
        /// </summary>
        private bool _triggerStrobe;
        /// <summary>
        /// One-shot flag for disabling the trail. It starts true and is only cleared in PlayTime,
        /// never set again.
        /// </summary>
        private bool _triggerTrail = true;

        private GameObject _bossGeo;
        private GameObject _heroGeo;

        public GameObject OverridenGeometry { get; protected set; }

        public override void Play()
        {
            // Copies the inspector toggle before the base Play runs, so the strobe fires only when
            // strobeToggle is set.
            _triggerStrobe = strobeToggle;

            base.Play();
        }

        protected override void Presetup()
        {
            base.Presetup();

            if (TalviNix.Utils.Cutscene_HeroWinHelper.Instance != null)
            {
                TalviNix.Utils.Cutscene_HeroWinHelper.Instance.folder.SetActive(true);
            }

            //BOSS GEO SPAWN
            IGameRoomPlayer bosPlayer = GameManagers.Room.FindPlayer(p => p.Faction == PlayerFaction.BOSS);
            // Stays default when no boss-faction player is in the room, which selects the helper's
            // fallback boss configuration below.
            IPlayerCharacter bossPlayerChar = default;
            if (bosPlayer != null)
            {
                bossPlayerChar = GameManagers.Characters.GetPlayerCharacter(bosPlayer);
            }

            if (TalviNix.Utils.Cutscene_HeroWinHelper.Instance.OverridenGeometry != null)
            {
                // The override is instantiated, so the helper's own object is never reparented or
                // modified.
                _bossGeo = TalviNix.Utils.Cutscene_HeroWinHelper.Instance.OverridenGeometry;
                _bossGeo = Instantiate(_bossGeo);
            }
            else
            {
                if (bossPlayerChar != null)
                {
                    _bossGeo = GetBossAvatar(bossPlayerChar.GameConfiguration as BossAvatarConfiguration, false, true);
                }
                else
                {
                    _bossGeo = GetBossAvatar(TalviNix.Utils.Cutscene_BossWinHelper.Instance.BossAvatarConfig, false, true);
                }

                // Customization is applied only for a human boss player; bots and the fallback
                // configuration keep the prefab's default look.
                if ((bossPlayerChar != null) && (!bosPlayer.IsBot()))
                {
                    var helper = _bossGeo.GetComponent<TalviNix.Progression.GeometryCustomizationHelper>();
                    if (helper != null)
                    {
                        helper.RefreshLook(bossPlayerChar.Customization);
                    }
                }
            }
            // Every branch above ends here, so the boss model is always a child of the cutscene
            // object.
            _bossGeo.transform.SetParent(transform);
            _bossGeo.transform.Defaults();

            //WIN AVATAR SPAWN
            IPlayerCharacter heroPlayerChar = null;
            IGameRoomPlayer heroPlayer = null;
            // The killer is known only when the match mode implements IMatchVersusBoss and has
            // recorded a BossKiller; otherwise both hero variables stay null.
            var bossKillerMode = GameManagers.Match.Mode as IMatchVersusBoss;
            if (bossKillerMode != null && bossKillerMode.BossKiller != null)
            {
                heroPlayerChar = GameManagers.Characters.GetPlayerCharacter(bossKillerMode.BossKiller);
                heroPlayer = bossKillerMode.BossKiller;
            }

            if (heroPlayerChar != null)
            {
                _heroGeo = heroPlayerChar.LobbyConfiguration.GetGeometry((int)AvatarLobbyConfigurationHero.HeroGeometryType.Simple, heroPlayerChar.Customization);
            }
            else
            {
                Utils.Cutscene_HeroWinHelper.Instance.BackupHeroAvatar.GetGeometry((int)AvatarLobbyConfigurationHero.HeroGeometryType.Simple, null);
            }

            if (_heroGeo != null)
            {
                // Replaces the prefab reference with a live instance parented to the cutscene, so
                // later lookups act on the spawned copy.
                _heroGeo = Instantiate(_heroGeo, transform);
                _heroGeo.transform.Defaults();
                _heroGeo.SetActive(true);

                if (heroPlayerChar != null && !heroPlayer.IsBot())
                {
                    var helper = _heroGeo.GetComponent<TalviNix.Progression.GeometryCustomizationHelper>();
                    if (helper != null)
                    {
                        helper.RefreshLook(heroPlayerChar.Customization);
                    }
                }

                if (heroTrailPrefab)
                {
                    // The hero geometry is expected to carry the hero avatar component, because
                    // its trailParent becomes the trail's parent.
                    var legnthHeroFX = _heroGeo.GetComponent<EndGameCutsceneAvatar_Hero>();

                    var trailObj = Instantiate(heroTrailPrefab, legnthHeroFX.trailParent);
                    trailObj.transform.localPosition = Vector3.zero;
                    _heroTrail = trailObj.GetComponent<TrailRenderer>();
                    if (_heroTrail)
                    {
                        // The trail gradient is tinted by the hero player's colour, or by white
                        // when no hero character was found.
                        _heroTrail.MultiplyGradientsByColor(heroPlayerChar != null ? heroPlayerChar.RoomPlayer.Description.color : Color.white);
                    }
                }

                var heroAnimator = _heroGeo.GetComponentInChildren<Animator>();
                heroAnimator.SetTrigger("EndGame");
            }
            
            TalviNix.UI.SimpleMenu<TalviNix.UI.CutsceneHUD_Menu>.Show();

            //HERO NAME
            if (heroPlayer != null && heroPlayerChar != null)
            {
                // Campaign modes, and players with no name, show the hero's own name from the
                // avatar parameters instead of the player name. The final Setup argument is true
                // here and false in the player-name branch.
                if (string.IsNullOrEmpty(heroPlayer.Description.name) || (GameManagers.Match.Mode is Progression.ICampaignMode))
                {
                    HeroParameters heroSlot = GameManagers.Avatars.GetParameters(PlayerFaction.HERO, heroPlayerChar.Description.avatarId) as HeroParameters;
                    TalviNix.UI.Menu<TalviNix.UI.CutsceneHUD_Menu>.Instance.Setup(PlayerFaction.HERO, heroSlot.heroName, heroPlayerChar.RoomPlayer.Description.color, true);
                }
                else
                {
                    TalviNix.UI.Menu<TalviNix.UI.CutsceneHUD_Menu>.Instance.Setup(PlayerFaction.HERO,
                    heroPlayerChar.RoomPlayer.Description.name, heroPlayerChar.RoomPlayer.Description.color, false);
                }
            }
            else
            {
                // With no boss killer, the HUD uses the helper's backup name and colour.
                TalviNix.UI.Menu<TalviNix.UI.CutsceneHUD_Menu>.Instance.Setup(PlayerFaction.HERO,
                        TalviNix.Utils.Cutscene_HeroWinHelper.Instance.BackupHeroName, 
                        TalviNix.Utils.Cutscene_HeroWinHelper.Instance.BackupHeroColor, true);
            }
        }

        protected override IEnumerator CourtainRoutine()
        {
            yield return base.CourtainRoutine();
        }

        protected override IEnumerator PlayRoutine()
        {
            yield return base.PlayRoutine();
            // The HUD opened in Presetup is hidden only after the full base play routine finishes.
            TalviNix.UI.SimpleMenu<TalviNix.UI.CutsceneHUD_Menu>.Hide();
        }

        protected override void PlayTime(float time, float totalTime, float t)
        {
            base.PlayTime(time, totalTime, t);
            
            // Fires once, on the first frame where the elapsed time exceeds strobeEffectTime.
            if (_triggerStrobe && time > strobeEffectTime)
            {
                _triggerStrobe = false;

                var effect = GameCamera.instance.GetComponent<StrobeEffect>();
                if (effect)
                {
                    // The flag is set before the component is enabled, so it is already in place
                    // when the effect turns on.
                    effect.strobeOnEnable = true;
                    effect.enabled = true;
                }
            }

            // Runs once, on the first frame past heroTrailTime. If no trail was spawned, only the
            // flag is cleared.
            if (_triggerTrail && time > heroTrailTime)
            {
                _triggerTrail = false;
                if (_heroTrail)
                {
                    _heroTrail.enabled = false;
                }
            }
        }
    }
}
