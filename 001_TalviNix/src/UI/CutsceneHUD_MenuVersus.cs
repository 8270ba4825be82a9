/*
 * Drives the end-of-match versus screen. Awake hides every winner slot, shows the selected mode's
 * localized name and makes the canvas transparent, and OnUpdate then fades it in along
 * fadeInCurve. Callers announce a winning team with SetTeamWinner and fill the winner slots one
 * call at a time with SetPlayerWinner, which advances a shared slot index. Each filled slot gets a
 * name, a score with a localized kills label and the player's color.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TalviNix.UI
{
    public class CutsceneHUD_MenuVersus : SimpleMenu<CutsceneHUD_MenuVersus>
    {
        [System.Serializable]
        public struct WinnersWinDisplay
        {
            public GameObject parent;
            public Text nameText;
            public TextMeshProUGUI nameTextTPro;
            public Text scoreText;
        }

        public GameObject teamBanner;
        public LocalizedText modeName;
        public TMP_Text versusWinText;
        public string killsTextTag = "playerscore_kills";
        public string versusWinTag = "endgameversus_teamwin";
        public string redTeamTag = "endgameversus_redteam";
        public string blueTeamTag = "endgameversus_blueteam";
        public WinnersWinDisplay[] winnersWinDisplays;
        public AnimationCurve fadeInCurve;
        public CanvasGroup cvsGroup;

        /// <summary>
        /// Next free slot in winnersWinDisplays; it grows by one per shown winner and nothing in
        /// this class resets it.
        /// </summary>
        private int _winIdx = 0;
        /// <summary>
        /// Seconds since the menu started updating, used as the x value of fadeInCurve.
        /// </summary>
        private float _spawnTime;

        protected override void Awake()
        {
            base.Awake();

            for (int i = 0; i < winnersWinDisplays.Length; ++i)
                winnersWinDisplays[i].parent.SetActive(false);

            modeName.SetLocalizedId(GameManagers.ModeManager.GetSelectedModeInfo().localizedName);

            cvsGroup.alpha = 0;
        }

        public void SetTeamWinner(int teamId)
        {
            switch (teamId)
            {
                // Team 1 is blue and team 2 is red; any other id leaves the banner and text as
                // they were. The color tag is not closed, so it tints the whole localized team
                // name.
                case 1:
                    teamBanner.SetActive(true);
                    versusWinText.text = string.Format("<color=blue>{0}", LocalizationManager.Instance.TryGetLocalizedText(blueTeamTag));
                    break;
                case 2:
                    teamBanner.SetActive(true);
                    versusWinText.text = string.Format("<color=red>{0}", LocalizationManager.Instance.TryGetLocalizedText(redTeamTag));
                    break;
            }
        }

        public void SetPlayerWinner(IGameRoomPlayer player)
        {
            // Once every slot is used, further winners are dropped without a message.
            if (_winIdx >= winnersWinDisplays.Length)
                return;

            var character = GameManagers.Characters.GetPlayerCharacter(player);
            if (character == null)
                return;

            // Scores come from the current match mode, so a mode without per-player scores shows
            // no winner at all.
            var scoreableMatch = GameManagers.Match.Mode as IMatchWithPlayerScore;
            if (scoreableMatch == null)
                return;

            // Copying the struct is enough because its fields reference scene objects, and writes
            // through them reach the real slot.
            var data = winnersWinDisplays[_winIdx];

            // Without a player-given name, the slot shows the character's boss or hero name as a
            // localization id. A set name is shown as typed.
            if (string.IsNullOrEmpty(player.Description.name))
            {
                var pData = MatchMode.Parameters.GetPlayerParameters(character.RoomPlayer.Faction,
                    character.Description.avatarId);

                switch (pData.Faction)
                {
                    case PlayerFaction.BOSS:
                        var bData = pData as BossParameters;
                        SetText(bData.nameTextId, data.nameTextTPro, true);
                        break;
                    case PlayerFaction.HERO:
                        var hData = pData as HeroParameters;
                        SetText(hData.heroName, data.nameTextTPro, true);
                        break;
                }
            }
            else
            {
                SetText(player.Description.name, data.nameTextTPro, false);
            }

            // A score of 3 reads as "3 " followed by the localized text for killsTextTag, in the
            // player's color.
            data.scoreText.text = string.Format("{0} {1}", scoreableMatch.GetPlayerScore(player).ToString(), LocalizationManager.Instance.TryGetLocalizedText(killsTextTag));
            data.scoreText.color = player.Description.color;
            data.parent.SetActive(true);

            _winIdx++;
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            // Scaled time, so a timeScale of zero also holds the fade.
            _spawnTime += Time.deltaTime;
            cvsGroup.alpha = fadeInCurve.Evaluate(_spawnTime);
        }

        /// <summary>
        /// Returns early with no label. An empty string clears the label, then still falls through.
        /// When localising, the LocalizedText is looked up on the label each call, and the raw
        /// string is shown if none is found.
        /// </summary>
        private void SetText(string textString, TextMeshProUGUI text, bool tryToLocalise)
        {
            if (text == null)
                return;

            if (string.IsNullOrEmpty(textString))
            {
                text.text = string.Empty;
            }

            if (tryToLocalise)
            {
                var locText = text.GetComponent<LocalizedText>();

                if (locText == null)
                {
                    text.text = textString;
                    return;
                }

                locText.localizedStringID = textString;
                locText.Localize();
            }
            else
            {
                text.text = textString;
            }
        }
    }
}
