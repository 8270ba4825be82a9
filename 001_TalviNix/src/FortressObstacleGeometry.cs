/*
 * Shows a fortress obstacle on screen. Spawn turns off every variant, picks one at random, plays
 * the spawn effect and scales the root from zero to one. Die either swaps in debris with an
 * explosion effect and shrinks it after a random delay, or simply shrinks. IsVisible is set in
 * Spawn and cleared only when a hide animation finishes, and the actor checks it to know when it
 * can be reused. A single coroutine handle means each new animation cancels the one before it.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class FortressObstacleGeometry : ActorGeometry
    {
        [Header("Components")]
        public GameObject[] geometries;
        public Lifebar lifebar;

        [Header("Scale Anim")]
        public float showTime = 0.5f, hideTime = 1.0f, debrisDisappearTime = 1.0f;
        public AnimationCurve showScaleCurve, hideScaleCurve, debrisDisappearScaleCurve;

        [Header("Spawn")]
        public GameFxAssetReference spawn;

        [Header("Death")]
        public GameFxAssetReference destroy;
        public GameObject destroyedGeometry;

        [Space]
        public float scaleAnimTimeVariation = 0.2f;

        [Space]
        public float destroyGeometryMinWaitTime = 3.0f;
        public float destroyGeometryMaxWaitTime = 5.0f;

        /// <summary>
        /// The variant picked for this spawn; it stays null if that array slot is empty.
        /// </summary>
        GameObject _geometry;
        Coroutine _scaleRoutine;

        bool _visible;
        public bool IsVisible { get => _visible; set => _visible = value; }

        public void Spawn()
        {
            IsVisible = true;

            // All variants are turned off first, so only the newly picked one shows.
            foreach (var g in geometries)
                g.SetActive(false);

            // Integer Random.Range excludes its upper bound, so each index from 0 to Length-1 is
            // equally likely.
            _geometry = geometries[UnityEngine.Random.Range(0,geometries.Length)];
            destroyedGeometry.SetActive(false);

            if (_geometry != null) 
                _geometry.SetActive(true);

            if (_scaleRoutine != null)
                StopCoroutine(_scaleRoutine);

            _scaleRoutine = StartCoroutine(ScaleAnim(true, showScaleCurve, showTime));

            // Tells the boss geometry about each spawn whenever a boss avatar exists.
            if (BossAvatar.instance)
                (BossAvatar.instance.Geometry as BossGeometry_Fortress).ObstacleSpawned();
        }

        public void OnHitpointsChanged(float hitpoints, float maxHitpoints)
        {
            if(lifebar)
                lifebar.UpdateLevel(hitpoints / maxHitpoints);
        }

        public void Die(bool explode, bool destroyOnEnd, bool deparentGeometry=true)
        {
            if (explode)
            {
                // The explosion effect plays at the obstacle's position, with up as its direction.
                GameManagers.Fx.Play(FxTarget.Local, (int)destroy, new GameFxManager.PlayFxData(_targetObject.Id, new Vector3[] { transform.position, Vector3.up }), out int _);
                if (_geometry != null)
                    _geometry.SetActive(false);
                destroyedGeometry.SetActive(true);

                if (_scaleRoutine != null)
                    StopCoroutine(_scaleRoutine);

                // The debris stays at full size for the random wait, then shrinks along the debris
                // curve.
                _scaleRoutine = StartCoroutine(ScaleAnim(false, debrisDisappearScaleCurve, debrisDisappearTime, UnityEngine.Random.Range(destroyGeometryMinWaitTime, destroyGeometryMaxWaitTime)));
            }
            else
            {
                if (_scaleRoutine != null)
                    StopCoroutine(_scaleRoutine);

                _scaleRoutine = StartCoroutine(ScaleAnim(false, hideScaleCurve, hideTime));
            }
        }

        IEnumerator ScaleAnim(bool active, AnimationCurve scaleCurve, float scaleTime, float delay = 0.0f, bool destroyOnEnd = true)
        {
            var tr = transform;

            if(active)
            {
                // Showing resets the scale to zero and plays the spawn effect before any delay.
                tr.localScale = Vector3.zero;
                GameManagers.Fx.Play(FxTarget.Local, (int)spawn, new GameFxManager.PlayFxData(_targetObject.Id, new Vector3[] { transform.position, Vector3.up }), out int _);
            }

            // A hide starts from the current scale, so interrupting a show shrinks from its
            // partial size.
            var initialScale = tr.localScale;
            var targetScale = active ? Vector3.one : Vector3.zero;

            if (delay > 0) yield return new WaitForSeconds(delay);

            // If the variation exceeds scaleTime, this can be zero or less; the loop is skipped
            // and the scale snaps to its target.
            var lerpTime = scaleTime + UnityEngine.Random.Range(-scaleAnimTimeVariation,scaleAnimTimeVariation);
            float time = 0.0f;
            while(time < lerpTime)
            {
                var ratio = scaleCurve.Evaluate(time / lerpTime);
                tr.localScale = initialScale + (targetScale - initialScale) * ratio;

                time += Time.deltaTime;
                yield return null;
            }

            tr.localScale = targetScale;

            // Only hides reset the pooled pieces and clear IsVisible, which lets the actor's wait
            // end.
            if (!active && destroyOnEnd) // if the scaling has finished and we are hidding the actor
            {
                //reset pooled geometries
                foreach (var g in geometries)
                    g.SetActive(false);

                destroyedGeometry.SetActive(false);

                IsVisible = false;
            }
        }
    }
}
