/*
 * Runs a single-player survival match on top of ExplorationMode. During setup, an optional intro
 * sequence chain plays and can be skipped in SETUP or PLAY; the base setup runs only after it
 * ends. Match start arms a countdown and a stopwatch. Countdown ticks put a frostbite modifier on
 * every hero when the countdown reads zero and take it off on later nonzero ticks, while stopwatch
 * ticks raise the monster tier at a fixed interval. Match end removes frostbite, runs loot and
 * item transfer, updates the avatar card's survival records and drives the end screens. Hint state
 * lives on the owned mode item, and console commands can end, restart or reset tips.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.DevCon;
using TalviNix.Game;
using TalviNix.UI;
using TalviNix.Progression;
using TalviNix.Network;
using TalviNix.Inventory;
using TalviNix.StatsAndAwards;
using static TalviNix.Events;
using Rewired;

namespace TalviNix
{
    public class SurvivalMode : ExplorationMode, ISurvivalMode, ISinglePlayerMode, ICampaignMode, ILearningMode
    {
        /// <summary>
        /// Name looked up in _transformsCollection; that object is shown in _OnMatchStart and
        /// hidden again in _OnMatchWait.
        /// </summary>
        public string          entranceFxName = "EntranceFx";
        /// <summary>
        /// Every scene object carrying one of these tags is destroyed in _OnMatchWait, which
        /// iterates this array, so it must be non-null by then.
        /// </summary>
        public string[]           clearableObjectsTags;
        
        /// <summary>
        /// Maps a currency item id to its stats name. Filled from the parameters in Awake and read
        /// by the item add and remove handlers.
        /// </summary>
        protected Dictionary<int, string>    _resGatherDataTable;
        protected GameSequenceChain          _sequenceChain;
        protected GameSequence               _activeSequence;

        /// <summary>
        /// Tracks whether frostbite is currently applied, so a nonzero timer tick removes it only
        /// once.
        /// </summary>
        private bool    _frostbiteModifierRunning;
        /// <summary>
        /// Resolved in _OnMatchStart from the frostbite parameter's name, and used to add and
        /// remove that modifier.
        /// </summary>
        private int     _frostbiteModifierId;
        /// <summary>
        /// Set in _OnMatchStart. It is the basis for CurrentSurvivalTime, the loot threshold and
        /// the timeSurv record, and the EndGame console command shifts it backwards.
        /// </summary>
        private float   _matchStartTime;
        /// <summary>
        /// Set by SkipIntro; it releases the intro wait even while the chain still reports that it
        /// is playing.
        /// </summary>
        private bool    _skippedSequence;
        /// <summary>
        /// Set only when a hint that was not yet cleared gets cleared; _OnMatchEnd uses it to
        /// decide whether to save the inventory.
        /// </summary>
        private bool    _clearedHints;

        private TalviNix.Inventory.ItemGameMode _modeItem;

        public SurvivalParameters SurvivalParameters { get { return (SurvivalParameters)modeParameters; } }
        public float CurrentSurvivalTime
        {
            get { return Time.time - _matchStartTime; }
        }

        protected override void Awake()
        {
            base.Awake();

            DevConsole.Instance.RegisterProvider(this);

            _resGatherDataTable = new Dictionary<int, string>();

            // Dictionary.Add throws on a duplicate key, so each currency id may appear only once
            // in resourceGatherings.
            for(int i = SurvivalParameters.resourceGatherings.Length-1; i >= 0; --i)
            {
                 _resGatherDataTable.Add(SurvivalParameters.resourceGatherings[i].currencyInfo.id, SurvivalParameters.resourceGatherings[i].statsName);
            }

            // May be null, in which case the intro routine waits one frame and goes straight to
            // the base setup.
            _sequenceChain = GetComponent<GameSequenceChain>();

            TalviNix.Inventory.GameModeInfo selectedModeInfo = GameManagers.ModeManager.GetSelectedModeInfo();
            // This can stay null if the user does not own the selected mode item. The hint methods
            // below check for that, except ResetTips.
            _modeItem = GameManagers.Inventory.GetUserItems().GetItem<TalviNix.Inventory.ItemGameMode>(selectedModeInfo);
		}

        protected override void _OnMatchCountdown()
        {
            // No countdown phase is used; the match moves straight to PLAY.
            _manager.SetState(MatchManager.State.PLAY);
        }

        public void SkipIntro()
        {
            // Stopping only the current sequence is not enough on its own, because the chain may
            // go on playing. The flag is what ends the WaitWhile in _IntroSequenceRoutine.
            if (CanSkip())
            {
                if(_activeSequence)
                {
                    _activeSequence.Stop();
                }

                _skippedSequence = true;
            }
        }

        void _OnPlaySequence(GameSequenceChain chain, GameSequence sequence)
        {
            // Sequences from other chains are ignored, so only this mode's intro can be stopped by
            // SkipIntro.
            if (chain == _sequenceChain)
            {
                _activeSequence = sequence;
            }
        }

        void _OnChainFinished()
        {
            _activeSequence = null;
            GameState<GameStateMenu>.Activate();

        }

        protected override void _OnMatchSetup()
        {
            StartCoroutine(_IntroSequenceRoutine());
        }

        /// <summary>
        /// Defers the base setup until the intro chain stops playing or is skipped. For example, a
        /// skip during the first sequence stops that sequence, and the next WaitWhile check then
        /// ends the wait.
        /// </summary>
        IEnumerator _IntroSequenceRoutine()
        {
            if(_sequenceChain!=null)
            {
                _sequenceChain.Play();

                yield return new WaitWhile(() => {
                    return (!_skippedSequence && _sequenceChain.IsPlaying());
                });
            }
            else
            {
                yield return null;
            }

            base._OnMatchSetup();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            DevConsole.Instance.UnregisterProvider(this);
        }

        protected override void Start()
        {
            base.Start();
        }

        public override void PlayerKilled(AvatarState playerState)
        {
            base.PlayerKilled(playerState);

            // The faction of the killed player decides the result: a boss death gives HERO_WIN and
            // a hero death gives BOSS_WIN. Other factions end nothing.
            switch (playerState.player.character.RoomPlayer.Faction)
            {
                case PlayerFaction.BOSS:
                    {
                        EndMatch(MatchResult.HERO_WIN);
                    }
                    break;
                case PlayerFaction.HERO:
                    {
                        EndMatch(MatchResult.BOSS_WIN);
                    }
                    break;
            }
        }

        protected override void _OnItemAdded(Item item, int quantity)
        {
			// Without an award manager no stats are recorded at all.
			if (GameManagers.Awards == null)
				return;
			
			string statsName;

			// Only currencies listed in the table count. For example, picking up 5 of a listed
			// currency adds 5 to the counter stored under its stats name.
			if (_resGatherDataTable.TryGetValue(item.info.id, out statsName))
			{
				GameManagers.Awards.Collector[_inventoryOwner].AddGameplayStat(SpecialCounterStats.Create(statsName, quantity));
			}
		}

        protected override void _OnItemRemoved(Item item, int quantity)
        {
			if (GameManagers.Awards == null)
				return;

			string statsName;

			// Removing a listed currency records ItemsDiscovered usage for the item id. It does
			// not touch that currency's counter.
			if (_resGatherDataTable.TryGetValue(item.info.id, out statsName))
			{
				GameManagers.Awards.Collector[_inventoryOwner].AddGameplayStat(ItemsUsageStats.Create("ItemsDiscovered", item.info.id, quantity));
			}
		}

		protected override void _OnMatchEnd()
        {
            // remove frostbite on all heroes
            foreach (var p in PlayerEntity.allHeroPlayers)
            {
                p.AvatarState.ModifierStack.RemoveModifier(_frostbiteModifierId);
            }

            _frostbiteModifierRunning = false;
            GameManagers.Match.Timer.StopCountdown();
            GameManagers.Match.Timer.PauseStopwatch();

            _mapManager.attachment.Detach();

            GameManagers.Progression.Multiplayer.EndMatch();

            _itemDispatchListener.Clear();

            // Loot runs only when survival time strictly exceeds minLootSurvivalTime. With a
            // minimum of 60, ending at 75 s runs it, while ending at exactly 60 s does not.
            if (Time.time - _matchStartTime > ((SurvivalParameters)this.modeParameters).minLootSurvivalTime)
            {
                _lootPolicy.Run(_itemDispatcher);
            }

            // Transferable items are copied into the user's inventory only on a hero win. Each
            // item type whose copied quantity is positive is recorded as dispatched.
            if (transferableItems != null && Result == MatchResult.HERO_WIN)
            {
                foreach (ItemInfo itemInfo in transferableItems.itemInfoList)
                {
                    int qty = _matchInventory.CopyItemsToContainer(GameManagers.Inventory.GetUserItems(), itemInfo);
                    if (qty > 0)
                    {
                        _itemDispatchListener.AddDispatchedItem(new DispatchItem() { info = itemInfo, quantity = qty });
                    }
                }
            }

            // The save here happens only when nothing was dispatched and a new hint was cleared
            // during this match.
            if (_itemDispatchListener.GetItems().Count == 0 && _clearedHints)
            {
                GameManagers.Inventory.Save();
            }

            if (MonsterDirector.Instance)
            {
                // Resets the tier that _OnStopwatchTick raised during play.
                MonsterDirector.Instance.CurrentTier = 0;
            }


            // Reads Result and _matchStartTime, and runs before the end-game coroutine starts.
            _UpdatePersitentPlayerData();

            StartCoroutine(_EndGame());
        }

        /// <summary>
        /// Bumps the matches-played counter, bumps the win counter on a hero win, keeps the best
        /// time, gold and kills, and saves once. It returns without changes when there is no player
        /// character or no avatar card in the user's items.
        /// </summary>
        void _UpdatePersitentPlayerData()
        {
            // update persitent player data:
            // mSurv wSurv timeSurv killsSurv goldSurv

            var playChar = GameManagers.Characters.GetPlayerCharacter(_inventoryOwner);
            if (playChar == null)
                return;
            
            // get the card
            var card = GameManagers.Inventory.GetUserItems().GetItem(GameManagers.Inventory.Database.GetItemInfo(playChar.Parameters.itemInfoId)) as ItemAvatarCard;
            if (card == null)
                return;
            
            card.IncreasePersistentValue("mSurv", 1);

            if (Result == MatchResult.HERO_WIN)
            {
                card.IncreasePersistentValue("wSurv", 1);
                var keys = new List<string> { "wSurv" };
                // Announces the change and lists only the wSurv key as updated.
                GameManagers.Events.Trigger("ChrProgUpd", ItemDataUpdateEvent.Create(null, card, keys));
            }

            // max time
            var bestSurvTime = card.GetPersistentValue("timeSurv");
            
            // Truncated to whole seconds, so 125.8 s becomes 125. The record is replaced only if
            // it is strictly greater than the stored best.
            int survTime = (int)(Time.time - _matchStartTime);

            if (bestSurvTime < survTime)
                card.SetPersistentValue("timeSurv", survTime);
            
            // max gold
            var oldMaxGold = card.GetPersistentValue("goldSurv");
            
            // The gold record is skipped when the GoldGathered stat is missing or is not a
            // SpecialCounterStats.
            var goldAwards = GameManagers.Awards.Collector[_inventoryOwner].GetGameplayStat("GoldGathered") as SpecialCounterStats;
            if (goldAwards != null && oldMaxGold < goldAwards.amount)
                card.SetPersistentValue("goldSurv", (int)goldAwards.amount);
                       
            // max kills
            var oldMaxKills = card.GetPersistentValue("killsSurv");
            
            // Kills come from the trigger count of the MonstersKilled action stat, and this record
            // is skipped in the same way when the stat is missing or of another type.
            var killStat = GameManagers.Awards.Collector[_inventoryOwner].GetGameplayStat("MonstersKilled") as SpecialActionStats;
            if (killStat != null && oldMaxKills < killStat.triggerCount)
                card.SetPersistentValue("killsSurv", killStat.triggerCount);
            
            card.SavePersistentValue();
        }

        protected override void _OnMatchStart()
        {
            base._OnMatchStart();

            // starting fx
            Transform tr = _transformsCollection.GetTransform(entranceFxName);
            if (tr)
            {
                tr.gameObject.SetActive(true);
            }

            // Countdown of lifeDuration seconds. When it reads zero during PLAY, _OnTimerTick
            // applies frostbite.
            GameManagers.Match.Timer.RunCountdown(((SurvivalParameters)modeParameters).lifeDuration);

            // Fills _frostbiteModifierId through the out parameter, looked up by the frostbite
            // parameter's name.
            MatchMode.Parameters.GetModifier(((SurvivalParameters)modeParameters).frostbite.name,out _frostbiteModifierId);

            GameManagers.Match.Timer.ResetStopwatch();
            GameManagers.Match.Timer.StartStopwatch();

            // Survival time is measured from here, after the countdown and stopwatch have been
            // started.
            _matchStartTime = Time.time;
        }

        protected override IEnumerator _EndGame()
        {
            if (Menu<GameHUD>.IsOpen())
            {
                SimpleMenu<GameHUD>.Hide();
            }

            LoadingScreenContent _content = null;

            // A hero win shows the win content and cheers after winCheerDelay. A boss win shows
            // the lose content with no cheer. Any other result, such as NONE from RestartGame,
            // shows no content and cheers at once.
            switch (Result)
            {
                case MatchResult.HERO_WIN:
                    _content = _winContent;
                    StartCoroutine(_HeroCheerRoutine(SurvivalParameters.winCheerDelay));
                    break;
                case MatchResult.BOSS_WIN:
                    _content = _loseContent;
                    break;
                default:
                    _content = null;
                    StartCoroutine(_HeroCheerRoutine(0f));
                    break;
            }

            if (_content)
            {
                // A hero win waits the full endGamePreClearDelay and a boss win waits half of it
                // (2 s or 1 s for a 2 s delay). The loading screen then fades in over the full
                // delay.
                yield return new WaitForSeconds(Result == MatchResult.HERO_WIN ? endGamePreClearDelay : endGamePreClearDelay * 0.5f);
                VideoManager.Instance.LoadingScreenContent = Instantiate(_content);
                FadeMenu<LoadingScreenMenu>.FadeIn(endGamePreClearDelay, null,() => { });
            }
            else
            {
                VideoManager.Instance.LoadingScreenContent = null;
            }

            // Another quarter of the delay passes before the report menu opens, whatever the
            // result.
            yield return new WaitForSeconds(endGamePreClearDelay * 0.25f);

            SimpleMenu<SurvivalReportMenu>.Show(null);

            // The base end-game routine runs only after the player closes the survival report.
            yield return new WaitUntil(() => !Menu<SurvivalReportMenu>.IsOpen());

            yield return base._EndGame();
        }

        IEnumerator _HeroCheerRoutine(float delay)
        {
            yield return new WaitForSeconds(delay);

            // The hero whose room player is the protagonist greets. If no such hero is found,
            // nothing happens.
            var protagonistPlayer = PlayerEntity.allHeroPlayers.Find((PlayerEntity p) =>
            {
                return p.AvatarState.player.character.RoomPlayer == GetProtagonist();
            });

            if (protagonistPlayer != null)
            {
                protagonistPlayer.AvatarState.avatar.Geometry.AnimationEventHandler((int)HeroGeometry.AnimationEvent.Greet, null);
            }
        }


        protected override void _OnMatchWait()
        {
            base._OnMatchWait();

            Transform tr = _transformsCollection.GetTransform(entranceFxName);
            if (tr)
            {
                tr.gameObject.SetActive(false);
            }

            // Clears leftovers from the previous match between matches.
            foreach(string tag in clearableObjectsTags)
            {
                var list = GameObject.FindGameObjectsWithTag(tag);
                foreach(var g in list)
                {
                    Destroy(g.gameObject);
                }
            }
        }

        public override void EndMatch(MatchResult result)
        {
            base.EndMatch(result);

            // A hero win plays the match-end camera event only when a boss player exists. Every
            // other result focuses the camera on the protagonist hero, if one is found.
            switch(result)
            {
                case MatchResult.HERO_WIN:
                    if(PlayerEntity.bossPlayer != null)
                    {
                        GameCamera.instance?.PlayEvent(GameCamera.GameCameraEvent.IntroMatchEnd, null);
                    }
                    break;
                default:
                    var protagonistPlayer = PlayerEntity.allHeroPlayers.Find((PlayerEntity p) =>
                    {
                        return p.AvatarState.player.character.RoomPlayer == GetProtagonist();
                    });

                    if (protagonistPlayer != null)
                    {
                        GameCamera.instance?.PlayEvent(GameCamera.GameCameraEvent.FocusTargetGeneric, GameCamera.FocusTargetData.Create(protagonistPlayer.AvatarState.avatar.Geometry, false));
                    }
                    break;
            }
            
        }

        protected override void _OnTimerTick(float time)
        {
            base._OnTimerTick(time);

            // Uses an exact float comparison, so frostbite is applied only on a tick whose time is
            // exactly 0, and only during PLAY.
            if (time == 0f)
            {
                MatchManager.State matchState = _manager.GetState();

                if (matchState == MatchManager.State.PLAY)
                {
                    // deploy frostbite on all heroes
                    foreach (var p in PlayerEntity.allHeroPlayers)
                    {
                        // Each hero receives the modifier with its own player id.
                        p.AvatarState.ModifierStack.AddModifier(_frostbiteModifierId, p.Id);
                    }

                    _frostbiteModifierRunning = true;
                }
            }
            else
            {
                var matchState = _manager.GetState();

                if (matchState == MatchManager.State.PLAY)
                {
                    // A nonzero tick in PLAY does nothing unless frostbite is active; if it is
                    // active, the tick removes it from all heroes.
                    if (!_frostbiteModifierRunning)
                        return;

                    // remove frostbite on all heroes
                    foreach (var p in PlayerEntity.allHeroPlayers)
                    {
                        p.AvatarState.ModifierStack.RemoveModifier(_frostbiteModifierId);
                    }

                    _frostbiteModifierRunning = false;
                }
            }

        }

        protected override void _OnStopwatchTick(float time)
        {
            base._OnStopwatchTick(time);

            if (_manager.GetState() == MatchManager.State.PLAY)
            {
                float tierInterval = ((SurvivalParameters)this.modeParameters).tierChangeInterval;
                // An interval of zero turns tier changes off and also keeps the modulo below from
                // dividing by zero.
                if(tierInterval!=0f)
                {
                    // Only ticks that are exact multiples of the interval raise the tier, and time
                    // 0 is excluded. With an interval of 30, the ticks at 30, 60 and 90 each add
                    // one tier.
                    if (time > 0f && (time % tierInterval == 0f))
                    {
                        if(MonsterDirector.Instance)
                        {
                            MonsterDirector.Instance.CurrentTier+=1;
                        }
                    }
                }
            }
        }

        #region DEV CONSOLE STUFF
        [ConsoleCmd]
        public static void EndGame(bool win)
        {
            var survivalMode = GameManagers.Match.Mode as SurvivalMode;
            // Moving the start 3000 s into the past makes the survival time pass the loot
            // threshold whenever that threshold is below 3000.
            survivalMode._matchStartTime = Time.time - 3000;    // exceed the minimum loot survival time

            var mode = GameManagers.Match.Mode as ExplorationMode;
            mode.EndMatch(win ? MatchResult.HERO_WIN : MatchResult.BOSS_WIN);
        }

        [ConsoleCmd]
        public static void RestartGame()
        {
            var mode = GameManagers.Match.Mode as ExplorationMode;
            // A NONE result takes the default branches: no loading content, an immediate cheer and
            // a camera focus on the protagonist.
            mode.EndMatch(MatchResult.NONE);
        }

        [ConsoleCmd]
        public static void ResetTips()
        {
            var survivalMode = GameManagers.Match.Mode as SurvivalMode;
            var modeItem = survivalMode._modeItem;
            // Removes tips and saves only when at least one hint has been cleared.
            if (modeItem.GetClearedHintsCount() > 0)
            {
                modeItem.RemoveAllClearedTips();
                GameManagers.Inventory.Save();
            }
        }
        #endregion

        #region ISurvivalMode implementation
        public IGameRoomPlayer GetProtagonist()
        {
            // The inventory owner is the protagonist, so award stats, card records and camera
            // focus all refer to the same room player.
            return _inventoryOwner;   
        }

        public bool CanSkip()
        {
            MatchManager.State state = GameManagers.Match.GetState();

            // Skipping is allowed only while the match is in SETUP or PLAY.
            if (state == MatchManager.State.SETUP || state == MatchManager.State.PLAY)
            {
                return true;
            }

            return false;
        }

        public void ResetCampaign()
        {
            // Goes through RestartGame, which ends the match with NONE.
            RestartGame();
        }

        public bool IsHintCleared(int declaredHintId)
        {
            // Returns false when the user does not own the mode item.
            return (_modeItem != null) && _modeItem.IsTipCleared(declaredHintId);
        }

        public int GetClearedHintsCount()
        {
            return (_modeItem != null) ? _modeItem.GetClearedHintsCount() : 0;
        }

        public void ClearHint(int declaredHintId)
        {
            if (_modeItem != null)
            {
                // Only a hint that was not cleared before marks this match as needing a save.
                // AddClearedTip is still called for hints that are already cleared.
                if (!_modeItem.IsTipCleared(declaredHintId))
                {
                    _clearedHints = true;
                }

                _modeItem.AddClearedTip(declaredHintId);
            }
        }
        #endregion
    }
}
