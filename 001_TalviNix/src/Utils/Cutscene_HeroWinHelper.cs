/*
 * Resolves a hero avatar lobby configuration, name and color, and exposes them through a static
 * Instance. BackupHeroAvatar resolves the avatar lazily and caches it. It tries, in order, the
 * hero-faction player in the room, then a random playable ranged hero, then a random melee hero.
 * BackupHeroName and BackupHeroColor read from that same choice.
 */
using UnityEngine;

namespace TalviNix.Utils
{
    public class Cutscene_HeroWinHelper : MonoBehaviour
    {
        public static Cutscene_HeroWinHelper Instance;
        public GameObject folder;
        AvatarLobbyConfigurationHero _backupHero;

        /// <summary>
        /// Stays red unless a hero-faction player is found, in which case it takes that player's
        /// description color. BackupHeroAvatar must be read first for the color to be set.
        /// </summary>
        Color _backupHeroColor = Color.red;

        public GameObject OverridenGeometry
        {
            get; internal set;
        }
        public AvatarLobbyConfigurationHero BackupHeroAvatar
        {
            get
            {
                if (_backupHero != null)
                {
                    return _backupHero;
                }

                IGameRoomPlayer hero = GameManagers.Room.FindPlayer(p => p.Faction == PlayerFaction.HERO);

                if (hero != null)
                {
                    _backupHeroColor = hero.Description.color;

                    IPlayerCharacter playerCharacter = GameManagers.Characters.GetPlayerCharacter(hero);
                    // The cache is set from the 'as' cast, so a config of another type yields null
                    // and the lookup runs again on the next read.
                    return _backupHero = playerCharacter.LobbyConfiguration as AvatarLobbyConfigurationHero;
                }

                PlayableCharacterDescription[] heroes = GameManagers.Characters.GetAllPlayableCharacters(PlayerFaction.HERO, 0, d => (MatchMode.Parameters.GetPlayerParameters(PlayerFaction.HERO, d.characterDescription.avatarId) as HeroParameters).classType == HeroClassType.range);

                if (heroes != null && heroes.Length > 0)
                {
                    // Random.Range with integer arguments excludes its upper bound, so the index
                    // stays within 0 to Length-1.
                    return _backupHero = GameManagers.Avatars.GetLobbyConfig(PlayerFaction.HERO,
                        heroes[Random.Range(0, heroes.Length)].characterDescription.avatarId) as AvatarLobbyConfigurationHero;
                }

                heroes = GameManagers.Characters.GetAllPlayableCharacters(PlayerFaction.HERO, 0, d => (MatchMode.Parameters.GetPlayerParameters(PlayerFaction.HERO, d.characterDescription.avatarId) as HeroParameters).classType == HeroClassType.melee);

                return _backupHero = GameManagers.Avatars.GetLobbyConfig(PlayerFaction.HERO,
                        heroes[Random.Range(0, heroes.Length)].characterDescription.avatarId) as AvatarLobbyConfigurationHero;
            }
        }

        public string BackupHeroName
        {
            get
            {
                // Reading the name resolves the avatar first, so this read may trigger the random
                // pick.
                return (MatchMode.Parameters.GetPlayerParameters(PlayerFaction.HERO, BackupHeroAvatar.avatarType) as HeroParameters).heroName;
            }
        }

        public Color BackupHeroColor
        {
            get
            {
                return _backupHeroColor;
            }
        }

        private void Awake()
        {
            Instance = this;
        }

    }
}
