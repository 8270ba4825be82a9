/*
 * Builds one prize row of a tournament: a place label and one icon per prize item. Each icon is
 * cloned from a hidden template and then filled from the inventory database. Each Setup call adds
 * icons without removing earlier ones.
 */
using TalviNix.Inventory;
using TalviNix.StatsAndAwards;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static TalviNix.StatsAndAwards.TournamentRulesDataToken;

namespace TalviNix.UI
{
    public class TournamentPrizeEntry : MonoBehaviour
    {
        [Header("References")]
        public TMP_Text placeText;
        public HudExtraIcon iconPrefab;
        public Color prizeQuantityColor;

        private int _firstPlace = -1;
        private int _lastPlace = -1;

        private void Awake()
        {
            // The template only serves as a source for clones, so it is hidden and only copies
            // show.
            iconPrefab.gameObject.SetActive(false);
        }

        public void Setup(PrizeLevel prizeLevel)
        {
            // Goes on only while each stored place bound is unset (-1) or equal to the level's
            // bound.
            if (_firstPlace == -1 || _firstPlace == prizeLevel.firstPlace)
            {
                if (_lastPlace == -1 || _lastPlace == prizeLevel.lastPlace)
                {
                    if (prizeLevel.firstPlace != prizeLevel.lastPlace)
                    {
                        // A range of places shows as, for example, "(4-10)". A single place gets
                        // an ordinal label instead.
                        placeText.text = $"({prizeLevel.firstPlace}-{prizeLevel.lastPlace})";
                    }
                    else
                    {
                        placeText.text = string.Format(_GetOrderNumeralTextFormat(prizeLevel.firstPlace), prizeLevel.firstPlace);
                    }

                    for (int i = 0; i < prizeLevel.prizes.Count; i++)
                    {
                        PrizeData prize = prizeLevel.prizes[i];

                        var prizeItemInfo = GameManagers.Inventory.Database.GetItemInfo(prize.itemId);
                        // Prizes whose item id is not found in the database are skipped without an
                        // icon.
                        if (prizeItemInfo != null)
                        {
                            var createdIcon =
                                Instantiate(iconPrefab, iconPrefab.transform.parent);

                            createdIcon.Setup(prizeItemInfo.icon, prizeQuantityColor, prize.itemId,
                                $"x{prize.quantity}");

                            if (prize.quantity == 1)
                            {
                                // A quantity of 1 hides the whole quantity badge, the parent of
                                // extraNumber, instead of showing "x1".
                                createdIcon.extraNumber.transform.parent.gameObject.SetActive(false);
                            }
                            createdIcon.gameObject.SetActive(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a format string with a {0} slot for the place number, e.g. 2 gives "2nd place:
        /// ". Every place above 3 uses "th".
        /// </summary>
        private string _GetOrderNumeralTextFormat(int place)
        {
            switch (place)
            {
                case 1:
                    return $"{{0}}st place: ";
                case 2:
                    return $"{{0}}nd place: ";
                case 3:
                    return $"{{0}}rd place: ";
                default:
                    return $"{{0}}th place: ";
            }
        }

        /// <summary>
        /// Unlike the leaderboard row, zero is shown as a number here, and time is not zero-padded,
        /// so 65 seconds gives "1:5".
        /// </summary>
        private string _GetScoreDisplay(int scoreValue, ScoreDisplayType scoreDisplayType)
        {
            string ret = scoreValue.ToString();

            switch (scoreDisplayType)
            {
                case ScoreDisplayType.Time:
                    ret = $"{scoreValue / 60}:{scoreValue % 60}";
                    break;
                case ScoreDisplayType.KD_Ratio:
                    ret = ((float)scoreValue / 100).ToString("0.00");
                    break;
                case ScoreDisplayType.Kills_RatioPercent:
                    ret = ((float)scoreValue / 100).ToString("0.00");
                    break;
            }

            return ret;
        }
    }
}
