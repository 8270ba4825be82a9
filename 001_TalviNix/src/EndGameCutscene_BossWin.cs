/*
 * Boss-victory cutscene. Presetup spawns the winning boss model and a dying model for each hero
 * character, then shows the cutscene HUD with the boss's name. The boss comes from the room's
 * boss-faction player when that player has a character, and otherwise from the helper's configured
 * avatar. Heroes fill heroesPositions in room order, each with a random yaw. PlayRoutine hides the
 * HUD after the base routine ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TalviNix.Progression;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix
{
    public class EndGameCutscene_BossWin : EndGameCutscene 
    {
        public Transform[] heroesPositions;
        public float groundOffset = -0.05f;
        public LayerMask groundMask;

        List<GameObject> _heroGeos;
        GameObject _bossGeo;
        
        protected override void Presetup()
        {
            base.Presetup();

            _heroGeos = new List<GameObject>();

            // The helper's folder is activated only when the helper exists.
            if (Utils.Cutscene_BossWinHelper.Instance != null)
                Utils.Cutscene_BossWinHelper.Instance.folder.SetActive(true);

            bool isUpgraded = (GameManagers.Match.Mode as IMatchVersusBoss).UpgradedBoss;
            IGameRoomPlayer bossPlayer = GameManagers.Room.FindPlayer(p => p.Faction == PlayerFaction.BOSS);
            IPlayerCharacter bossCharacter = null;
            if (bossPlayer != null)
            {
                bossCharacter = GameManagers.Characters.GetPlayerCharacter(bossPlayer);
            }

            if (bossCharacter != null)
            {
                _bossGeo = GetBossAvatar(bossCharacter.GameConfiguration as BossAvatarConfiguration, true, isUpgraded);
            }
            else
            {
                // Without a boss character, the model comes from the helper's configuration.
                _bossGeo = GetBossAvatar(Utils.Cutscene_BossWinHelper.Instance.BossAvatarConfig,true, isUpgraded);
            }
            
            // Customization is applied only to a human boss player; a bot or config-only boss
            // keeps the prefab's look.
            if (bossCharacter != null && bossPlayer != null && !bossPlayer.IsBot())
            {
                var bossGeometry = _bossGeo.GetComponent<GeometryCustomizationHelper>();
                if(bossGeometry != null)
                    bossGeometry.RefreshLook(bossCharacter.Customization);
            }
            _bossGeo.transform.SetParent(transform);
            _bossGeo.transform.Defaults();
            
            //get heroes
            int heroesArrayPos = 0;
            // Loops over GetPlayerCount(true) indices and skips null players and heroes without a
            // character.
            for (int i = 0; i < GameManagers.Room.GetPlayerCount(true); i++)
            {
                IGameRoomPlayer roomPlayer = GameManagers.Room.GetPlayer(i);
                if(roomPlayer == null)
                    continue;
                
                if (roomPlayer.Faction == PlayerFaction.HERO)
                {
                    IPlayerCharacter heroCharacter = GameManagers.Characters.GetPlayerCharacter(roomPlayer);
                    if(heroCharacter == null)
                        continue;

                    var heroGeo = heroCharacter.LobbyConfiguration.GetGeometry((int)AvatarLobbyConfigurationHero.HeroGeometryType.Simple);
                    if (heroGeo != null)
                    {
                        // Random.Range with ints returns 0 to 359 here, and only the yaw of the
                        // slot changes.
                        heroesPositions[heroesArrayPos].rotation = Quaternion.Euler(heroesPositions[heroesArrayPos].rotation.eulerAngles.WithY(UnityEngine.Random.Range(0,360)));
                        
                        
                        heroGeo = Instantiate(heroGeo);
                        heroGeo.transform.SetParent(heroesPositions[heroesArrayPos]);
                        heroGeo.transform.Defaults();
                        heroGeo.GetComponentInChildren<Animator>().SetTrigger("Die");

                        // The index stops at the last slot, so extra heroes share it; for example,
                        // 3 positions and 4 heroes use slots 0, 1, 2 and 2.
                        heroesArrayPos = Mathf.Min(heroesPositions.Length - 1, heroesArrayPos + 1 );

                        if (!roomPlayer.IsBot())
                        {
                            var heroGeometry = heroGeo.GetComponent<GeometryCustomizationHelper>();
                            if(heroGeometry != null)
                                heroGeometry.RefreshLook(heroCharacter.Customization);
                        }
                        
                        _heroGeos.Add(heroGeo);
                    }
                }
            }
            
            SimpleMenu<CutsceneHUD_Menu>.Show();
          
            // The name shown depends on the boss source. The helper config's name text id is used
            // without a live boss, and the avatar's name text id is used when the player's name is
            // empty. Otherwise the player's name is shown with the last Setup argument false.
            if (bossPlayer == null || bossCharacter == null)
            {
                //advance boss config
                BossParameters bossAvatarData =
                    GameManagers.Avatars.GetParameters(PlayerFaction.BOSS,
                        Utils.Cutscene_BossWinHelper.Instance.BossAvatarConfig.avatarType) as BossParameters;
                SimpleMenu<CutsceneHUD_Menu>.Instance.Setup(PlayerFaction.BOSS, bossAvatarData.nameTextId, Color.white, true);
            }
            else
            {
                if (string.IsNullOrEmpty(bossPlayer.Description.name))
                {
                    BossParameters bossAvatarData =
                        GameManagers.Avatars.GetParameters(PlayerFaction.BOSS,
                            bossCharacter.Description.avatarId) as BossParameters;
                    SimpleMenu<CutsceneHUD_Menu>.Instance.Setup(PlayerFaction.BOSS, bossAvatarData.nameTextId, Color.white, true);
                }
                else
                {
                    SimpleMenu<CutsceneHUD_Menu>.Instance.Setup(PlayerFaction.BOSS, bossPlayer.Description.name, Color.white, false);

                }
            }
            
        }

        protected override IEnumerator CourtainRoutine()
        {
            yield return base.CourtainRoutine();
        }
        protected override IEnumerator PlayRoutine()
        {
            // The HUD shown in Presetup is hidden only after the whole base sequence, including
            // OnFinished, has completed.
            yield return base.PlayRoutine();

            SimpleMenu<CutsceneHUD_Menu>.Hide();
        }

        protected override void PlayTime(float time, float totalTime, float t)
        {
            base.PlayTime(time, totalTime, t);
        }
    }
}
