/*
 * When the GameSequence on this object plays, this waits until the hero-win cutscene helper exists
 * and then sets its overriding geometry to the configured prefab.
 */
using TalviNix.Utils;
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class IntroBossCutsceneOverride : MonoBehaviour
    {
        public GameObject endGameCutscenePrefab;

        private void Awake()
        {
            GetComponent<GameSequence>().OnPlay += _OnSequencePlay;
        }

        private void _OnSequencePlay()
        {
            StartCoroutine(_CutsceneWaitRoutine());
        }

        private IEnumerator _CutsceneWaitRoutine()
        {
            // This condition is polled every frame and never times out.
            yield return new WaitUntil(() => Cutscene_HeroWinHelper.Instance != null);

            Cutscene_HeroWinHelper.Instance.OverridenGeometry = endGameCutscenePrefab;
        }
    }
}
