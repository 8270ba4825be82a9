/*
 * Shows one stat row: a localized name, a bar image and a number that count up together from zero
 * to the values in a PlayerScoreData over fillTime seconds, tinted with the data's color.
 */
using System.Collections;
using TalviNix.StatsAndAwards;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.Utils
{
    public class UILobbyDisplayStatsContent : MonoBehaviour , IColorable
    {

        private Color _color;
        
        [Header("Parameters")] 
        public float fillTickRate = 0.1f;
        public float fillTime = 0.8f;
        
        [Header("References")]
        public Image image;
        public LocalizedText nameText;
        public Text percentageText;
        public Color ColorableColor {
            get { return _color; }
            set {
                _color = value;
                nameText.SetColor(_color);
                image.color = _color;
            }
        }

        /// <summary>
        /// Resets the number and the bar to zero before the fill starts, so the row never shows the
        /// final values on its first frame.
        /// </summary>
        internal void SetContent(PlayerScoreData playerScoreData) {
            nameText.SetLocalizedId(playerScoreData.localizedName);
            _SetScoreNumber(playerScoreData.scoreType, 0);
            image.fillAmount = 0;
            this.ColorableColor = playerScoreData.color;

            StartCoroutine(_BarFillRoutine(playerScoreData));
        }

        /// <summary>
        /// The display updates only once more than fillTickRate seconds have built up. With
        /// fillTime 0.8, fillTickRate 0.1 and valueNumber 50, a tick at t = 0.4 shows 25. The exact
        /// final values are set after the loop.
        /// </summary>
        private IEnumerator _BarFillRoutine(PlayerScoreData playerScoreData) {
            float t = 0;
            float lastTick = 0;
            yield return null;
            while (t < fillTime) {
                if (lastTick > fillTickRate) {
                    _SetScoreNumber(playerScoreData.scoreType, playerScoreData.valueNumber * t / fillTime);
                    image.fillAmount = playerScoreData.valueBar * t / fillTime;
                    lastTick -= fillTickRate;
                }
                t += Time.deltaTime;
                lastTick += Time.deltaTime;
                yield return null;
            }
            _SetScoreNumber(playerScoreData.scoreType, playerScoreData.valueNumber);
            image.fillAmount = playerScoreData.valueBar;
        }

        /// <summary>
        /// Values round up: a percentage of 0.425 shows 43%, and an absolute 12.1 shows 13.
        /// </summary>
        private void _SetScoreNumber(ScoreType type, float value) {
            switch (type) {
                case ScoreType.percentage :
                    percentageText.text = $"{Mathf.CeilToInt(value * 100)}%";
                    break;
                case ScoreType.absolute :
                    percentageText.text = Mathf.CeilToInt(value).ToString();
                    break;
            }
        }
    }
}
