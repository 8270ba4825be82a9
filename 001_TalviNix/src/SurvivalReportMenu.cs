/*
 * End-of-match report for single-player survival. Awake picks the win or loss panel and title,
 * sets the avatar label, builds a 3D preview of the protagonist and starts _ReportRoutine. The
 * routine fills the level-up icons, then adds one stat row at a time with entryFeedDelay between
 * rows, then one row per discovered item. The first Next press skips the remaining delays, and any
 * later press goes back. A drag rotates the preview model, and OnDestroy removes the preview
 * object.
 */
using System.Collections;
using System.Collections.Generic;
using TalviNix.Inventory;
using TalviNix.LevelUp;
using TalviNix.Progression;
using TalviNix.StatsAndAwards;
using TalviNix.UI;
using TalviNix.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static TalviNix.MatchMode;

namespace TalviNix
{
    public class SurvivalReportMenu : SimpleMenu<SurvivalReportMenu>, IPointerDragUser
    {
        [Header("References")]
        public GameObject panelWin;
        public GameObject panelLoss;
        [Space] 
        public RectTransform feedParent;
        public KillFeedEntry reportEntryPrefab;
        [Space] 
        public RectTransform feedItemsParent;
        public KillFeedEntry reportEntryItemsPrefab;
        [Space]
        public WidgetLevelUpHUD.PreconfiguredIcon[] levelUpIcons;
        public TMP_Text avatarText;
        public TMP_Text menuTitle;
        
        [Space]
        [Header("Model preview")] 
        public Transform modelRootPos;
        public GameObject displayPrefab;
        
        /// <summary>
        /// Pause in scaled seconds between feed rows; it is skipped once _nextButtonPressed is set.
        /// </summary>
        [Header("Parameters")]
        public float entryFeedDelay = 0.5f;
        
        /// <summary>
        /// Localization keys for the row labels, passed through TryGetLocalizedText when each row
        /// is built.
        /// </summary>
        [Header("Entry Names")]
        public string timePlayed = "Time Survived";
        public string healGained = "Heal Gained";
        public string elitesKilled = "Elites Killed";
        public string totalMonstersKilled = "Total Monsters Slain";
        public string fireEssenceGathered = "Fire Essence Gathered";
        public string goldShardsGathered = "Gold Shards Found";

        [Space]
        public string victoryLocale = "menu_victory";
        public string defeatLocale = "menu_defeat";

        private GameObject _heroGeo;
        /// <summary>
        /// False until the first Next press or the end of the routine. While it is false, each row
        /// waits entryFeedDelay; once it is true, rows appear without delay and Next goes back.
        /// </summary>
        private bool _nextButtonPressed;
        private Job _reportJob;
        private ISurvivalMode _survivalMode;
        private ISinglePlayerMode _singlePlayerMode;
        private GeometryDisplay _avatarDisplayInstance;
        private HashSet<int> _refCache = new HashSet<int>();

        /// <summary>
        /// Requires GameManagers.Match whose mode implements ISinglePlayerMode, since
        /// _singlePlayerMode is used here without a null check; _survivalMode is used the same way
        /// later in the routine.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // The feeds start hidden and are shown by _ReportRoutine. The two row templates are
            // deactivated so they stay hidden themselves, and each clone is activated when it is
            // built.
            feedItemsParent.gameObject.SetActive(false);
            feedParent.gameObject.SetActive(false);
            reportEntryPrefab.gameObject.SetActive(false);
            reportEntryItemsPrefab.gameObject.SetActive(false);

            _survivalMode = GameManagers.Match.Mode as ISurvivalMode;
            _singlePlayerMode = GameManagers.Match.Mode as ISinglePlayerMode;

            // Set Win or Loss Panel
            var win = GameManagers.Match.Mode.Result == MatchMode.MatchResult.HERO_WIN;
            // Any result other than HERO_WIN shows the loss panel and the defeat title.
            panelWin.SetActive(win);
            panelLoss.SetActive(!win);
            menuTitle.text = LocalizationManager.Instance.TryGetLocalizedText(win ? victoryLocale : defeatLocale);

            _SetAvatarName(_singlePlayerMode.GetProtagonist());
            _CreateAvatar();
            StartCoroutine(_ReportRoutine());
            
        }

        /// <summary>
        /// Leaves avatarText as it is when the protagonist has no character or the gadget id finds
        /// no weapon. Otherwise it shows the localized hero name and weapon name joined by " / ".
        /// </summary>
        private void _SetAvatarName(IGameRoomPlayer player)
        {
            var pc = GameManagers.Characters.GetPlayerCharacter(player);
            if (pc == null)
            {
                return;
            }
            var hero = pc.Parameters as HeroParameters;
            var heroname = LocalizationManager.Instance.TryGetLocalizedText(hero.heroName);
            var weaponGadget = MatchMode.Parameters.GetHeroGadget(pc.Description.gadgetId);
            if (weaponGadget == null)
            {
                return;
            }
            var weaponname = LocalizationManager.Instance.TryGetLocalizedText(weaponGadget.title);
            avatarText.text = $"{heroname} / {weaponname}";
        }

        /// <summary>
        /// Finds the protagonist's hero entity and its dynamic level-up listener for the icon's
        /// condition index. The icon is set up only when that level is at least 1; any missing
        /// piece leaves it untouched.
        /// </summary>
        private void _SetLevelUp(WidgetLevelUpHUD.PreconfiguredIcon preconfiguredIcon)
        {
            var hero = PlayerEntity.allHeroPlayers.Find((p) => p.AvatarState.player.character.RoomPlayer == _singlePlayerMode.GetProtagonist());
            if (hero == null)
            {
                return;
            }
            
            var levelUpListener = GameManagers.LevelUp.GetLevelUpListener(hero.AvatarState, preconfiguredIcon.conditionIdx) as LevelUpCondition_Dynamic.DynamicLevelUpListener;
            if (levelUpListener == null)
            {
                return;
            }

            if (levelUpListener.CurrentLevel < 1)
            {
                return;
            }
            
            var levelUpData = GameManagers.LevelUp.GetLevelUpData(levelUpListener.GetConditionId()) as LevelUpCondition_Dynamic;
            preconfiguredIcon.extraIcon.Setup(levelUpData.levelUpIcon, levelUpData.levelUpColor, preconfiguredIcon.conditionIdx, levelUpListener.CurrentLevel);
        }

        /// <summary>
        /// Builds one stat row from the template: the value goes first and the localized label
        /// later, the clone's own text colours are kept, and no icon is passed.
        /// </summary>
        private void _GenerateFeedPrefab(string name, string value)
        {
            var killFeed = Instantiate(reportEntryPrefab, feedParent);
            killFeed.gameObject.SetActive(true);
            killFeed.Setup(value, killFeed.killerName.color , null, Color.clear, LocalizationManager.Instance.TryGetLocalizedText(name), killFeed.playerName.color);
        }

        /// <summary>
        /// Spawns the display prefab 2000 units above the origin, points modelRootPos at its
        /// geometry root and builds the protagonist's simple hero geometry there with the
        /// character's customization. If no hero lobby config is found, nothing is spawned and
        /// modelRootPos keeps its inspector value.
        /// </summary>
        private void _CreateAvatar()
        {
            var pc = GameManagers.Characters.GetPlayerCharacter(_singlePlayerMode.GetProtagonist());
            var ids  = pc.Customization.elementIds;
            var idList = new List<int>(ids);
            // Prepare 3D -------------------------------------------
            // Get 3D avatar
            var avatarLobbyConfigHero = GameManagers.Avatars.GetLobbyConfig(PlayerFaction.HERO, pc.Description.avatarId) as AvatarLobbyConfigurationHero;
            if (avatarLobbyConfigHero == null)
            {
                return;
            }
        
            // Game Object preview
            var objInstancePosition = Vector3.up * 2000f;
            var displayInstance = Instantiate(displayPrefab, objInstancePosition, Quaternion.identity);
            _avatarDisplayInstance = displayInstance.GetComponent<GeometryDisplay>();

            // From here on, SetDragInput rotates this root.
            modelRootPos = _avatarDisplayInstance.geometryRoot;
        
            _heroGeo = Instantiate(avatarLobbyConfigHero.GetGeometry((int)AvatarLobbyConfigurationHero.HeroGeometryType.Simple, pc.Customization), modelRootPos);
            _heroGeo.transform.Defaults(true, true, true);
            _heroGeo.GetComponent<GeometryCustomizationHelper>().RefreshLook(pc.Customization);
            var renderers = new List<Renderer>();
            renderers.AddRange(_heroGeo.GetComponentsInChildren<Renderer>());
            
            // GetComponentsInChildren includes nested renderers, so every renderer anywhere in the
            // hero geometry gets the layer.
            for (var i = renderers.Count - 1; i >= 0; i--)
            {
                renderers[i].gameObject.layer = 5;
            }
        }

        /// <summary>
        /// Builds one item row: the icon is drawn in white, the count is passed as the last
        /// argument, and the label is empty.
        /// </summary>
        private void GenerateItemsFeedPrefab(Sprite icon, int count)
        {
            var killFeed = Instantiate(reportEntryItemsPrefab, feedItemsParent);
            killFeed.gameObject.SetActive(true);
            killFeed.Setup(name, Color.clear, icon, Color.white, string.Empty, Color.clear, count);
        }

        public override void OnActivate()
        {
            base.OnActivate();
        }

        /// <summary>
        /// The display instance was instantiated with no parent, outside this menu, so it has to be
        /// destroyed explicitly here.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_reportJob != null)
            {
                _reportJob.Kill();
            }
            if (_avatarDisplayInstance != null)
            {
                Destroy(_avatarDisplayInstance.gameObject);
            }
        }

        /// <summary>
        /// A horizontal drag turns the model about the world Y axis; a drag of 10 to the right
        /// rotates it by -10 degrees.
        /// </summary>
        public void SetDragInput(Vector2 drag)
        {
            modelRootPos.Rotate(0, -drag.x, 0, Space.World);
        }

        /// <summary>
        /// Waits one frame before showing the feeds and another before filling the icons and rows.
        /// </summary>
        private IEnumerator _ReportRoutine()
        {
            yield return null;
            feedParent.gameObject.SetActive(true);
            feedItemsParent.gameObject.SetActive(true);
            yield return null;
            for (int i = levelUpIcons.Length - 1; i >= 0; i--)
            {
                _SetLevelUp(levelUpIcons[i]);
            }
            if (!_nextButtonPressed)
            {
                yield return new WaitForSeconds(entryFeedDelay);
            }
            // Time is truncated to whole seconds and then split: 125.7 gives 125, 125 / 60 = 2 and
            // 125 % 60 = 5, shown as "2:05".
            _GenerateFeedPrefab(timePlayed,             $"{(int)_survivalMode.CurrentSurvivalTime / 60}:{((int)_survivalMode.CurrentSurvivalTime % 60).ToString("00")}");
            
            if (!_nextButtonPressed)
            {
                yield return new WaitForSeconds(entryFeedDelay);
            }
            
            var elitesResults = 0;
            var monstersResults = 0;
            
            // Each stat is read by name from the protagonist's collector entry; if it is missing
            // or of another stats type, the row shows 0.
            var elitesKilledStat =
                GameManagers.Awards.Collector[_singlePlayerMode.GetProtagonist()].GetGameplayStat(
                    "ElitesKilled") as SpecialActionStats;
            if (elitesKilledStat != null)
            {
                elitesResults += elitesKilledStat.triggerCount;
            }
            _GenerateFeedPrefab(elitesKilled, elitesResults.ToString());
            
            if (!_nextButtonPressed)
            {
                yield return new WaitForSeconds(entryFeedDelay);
            }
            
            var monstersKilledStat =
                GameManagers.Awards.Collector[_singlePlayerMode.GetProtagonist()].GetGameplayStat(
                    "MonstersKilled") as SpecialActionStats;
            if (monstersKilledStat != null)
            {
                monstersResults = monstersKilledStat.triggerCount;
            }
            _GenerateFeedPrefab(totalMonstersKilled, monstersResults.ToString());
            
            if (!_nextButtonPressed)
            {
                yield return new WaitForSeconds(entryFeedDelay);
            }
            
            var fireEssenceResult = 0;
            var goldResult = 0;
            
            var fireEssenceGainedStat =
                GameManagers.Awards.Collector[_singlePlayerMode.GetProtagonist()].GetGameplayStat(
                    "FireEssence") as SpecialCounterStats;
            // Counter amounts are truncated to int, so 12.9 shows as 12.
            if (fireEssenceGainedStat != null)
            {
                fireEssenceResult = (int) fireEssenceGainedStat.amount;
            }
            _GenerateFeedPrefab(fireEssenceGathered, fireEssenceResult.ToString());
            
            
            if (!_nextButtonPressed)
            {
                yield return new WaitForSeconds(entryFeedDelay);
            }
            
            var goldGainedStat =
                GameManagers.Awards.Collector[_singlePlayerMode.GetProtagonist()].GetGameplayStat(
                    "GoldGathered") as SpecialCounterStats;
            if (goldGainedStat != null)
            {
                goldResult = (int) goldGainedStat.amount;
            }
            _GenerateFeedPrefab(goldShardsGathered, goldResult.ToString());
            
            if (!_nextButtonPressed)
            {
                yield return new WaitForSeconds(entryFeedDelay);
            }

            var healGainedResult = 0;
            
            var healDeliveredStat =
                GameManagers.Awards.Collector[_singlePlayerMode.GetProtagonist()].GetGameplayStat(
                    "HealDelivered") as SpecialCounterStats;
            if(healDeliveredStat != null)
            {
                healGainedResult = (int)healDeliveredStat.amount;
            }
            _GenerateFeedPrefab(healGained, healGainedResult.ToString());
            
            var itemsDiscoveredStat =
                GameManagers.Awards.Collector[_singlePlayerMode.GetProtagonist()].GetGameplayStat(
                    "ItemsDiscovered") as ItemsUsageStats;
            // One row per entry in itemsUsage, each preceded by the delay unless skipped. The key
            // is looked up in the inventory database for the icon, and the value is the count
            // shown.
            if (itemsDiscoveredStat != null)
            {
                foreach (var usageEntry in itemsDiscoveredStat.itemsUsage)
                {
                    if (!_nextButtonPressed)
                    {
                        yield return new WaitForSeconds(entryFeedDelay);
                    }
                    var item = GameManagers.Inventory.Database.GetItemInfo(usageEntry.Key);
                    GenerateItemsFeedPrefab(item.icon, usageEntry.Value);
                }
            }
            
            // Marks the report as finished, so the next Next press calls OnBackPressed.
            _nextButtonPressed = true;
        }

        /// <summary>
        /// The first press only skips the remaining delays, and the routine keeps adding rows
        /// without waiting; any press after that, or after the routine has ended, goes back.
        /// </summary>
        public void OnBtnNext()
        {
            if (!_nextButtonPressed)
            {
                _nextButtonPressed = true;
            }
            else
            {
                OnBackPressed();
            }
        }
    }
}
