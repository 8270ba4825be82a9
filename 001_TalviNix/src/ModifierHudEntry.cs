/*
 * Keeps a list of modifier icons cloned from a template that is hidden on Awake. AddIcon either
 * appends a new icon or, when merging, appends one icon that uses the first config this entry ever
 * received. It then animates every icon except index 0 toward index 0 and removes them from the
 * list, so only the first icon remains. The last icon to arrive reskins that survivor with the
 * newly added config. OnDestroy stops any merge still in flight.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class ModifierHudEntry : MonoBehaviour
    {
        [Header("Merge Settings")]
        public float mergeTime = 0.5f;

        public ModifierHudIcon iconTemplate;
        public RectTransform listParent;
        public AnimationCurve mergeCurve;

        private List<ModifierHudIcon> _icons = new List<ModifierHudIcon>();

        private ModifierHudIconConfiguration _initialIconConfig;

        private RectTransform _rect;
        public RectTransform Rect
        {
            get
            {
                if (_rect == null)
                {
                    _rect = GetComponent<RectTransform>();
                }
                return _rect;
            }
        }

        private void Awake()
        {
            iconTemplate.gameObject.SetActive(false);
        }


        private void OnDestroy()
        {
            StopAllCoroutines();
        }


        public void AddIcon(ModifierHudIconConfiguration iconConfig, bool mergeOthers)
        {
            if (_initialIconConfig == null)  // cache the config of the first icon in this hud list
            {
                _initialIconConfig = iconConfig;
            }

            if (mergeOthers) // merge all on the hud back to the zero index
            {
                _icons.Add(CreateIcon(_initialIconConfig));  // at least one of the intial icon type
                // The layout is rebuilt at once so the new icon has its final position before the
                // merge coroutines read positions.
                LayoutRebuilder.ForceRebuildLayoutImmediate(listParent);

                // The loop walks backwards so RemoveAt does not shift indices not yet visited. For
                // example, with four icons, indices 3, 2 and 1 animate and are removed, and only
                // index 3 carries the new config.
                for (int i = _icons.Count - 1; i >= 1; i--)
                {
                    StartCoroutine(MergeModifierIcon(_icons[i], i == _icons.Count - 1 ? iconConfig : null));
                    _icons.RemoveAt(i);
                }
                return;
            }
            _icons.Add(CreateIcon(iconConfig));
        }


        private IEnumerator MergeModifierIcon(ModifierHudIcon icon, ModifierHudIconConfiguration resultingIconConfig)
        {
            // Reparenting to listParent's parent lets the icon move on its own, apart from the
            // list, while it animates.
            icon.transform.SetParent(listParent.parent);
            Vector3 initialPos = icon.Rect.position;
            // The target is read once, at the start, from whichever icon is at index 0 at that
            // moment.
            Vector3 targetPos = _icons[0].Rect.position;
            var time = 0f;
            while (time < mergeTime)
            {
                var t = mergeCurve.Evaluate(time / mergeTime);
                icon.Rect.position = Vector3.Lerp(initialPos, targetPos, t);
                time += Time.deltaTime;
                yield return null;
            }

            icon.Rect.position = targetPos;

            Destroy(icon.gameObject);
            // Index 0 is reskinned only after the move ends, and only by the coroutine that was
            // given a config.
            if (resultingIconConfig != null)
            {
                _icons[0].Setup(resultingIconConfig);
            }
        }


        private ModifierHudIcon CreateIcon(ModifierHudIconConfiguration config)
        {
            var go = Instantiate(iconTemplate, iconTemplate.transform.parent);
            go.gameObject.SetActive(true);
            go.Setup(config);
            return go;
        }
    }
}
