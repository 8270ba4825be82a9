/*
 * Animates a beam material each frame by scrolling its main texture and its "_NoiseTex" texture
 * along X and tiling both in proportion to the beam length. Start must run before Update, which
 * writes to the material that Start caches.
 */
using UnityEngine;

namespace BlackTheFall
{
    public class LaserBeam : MonoBehaviour
    {
        public float scrollSpeed = 0.5F;
        public float noiseSize = 1.0f;
        public float size = 10.0f;
        public float width = 0.5f;

        [HideInInspector]
        public float widthScale = 1.0f;
        private float _aniDir = 1.0f;

        private Renderer _renderer;
        private Material _material;

        private Vector2 _mainOffsetVec;
        private Vector2 _noiseOffsetVec;
        private Vector2 _scaleVec;

        void Start()
        {
            _renderer = GetComponent<Renderer>();
            // Reading renderer.material gives this renderer its own material instance, so the
            // offsets and scales set in Update affect only this beam.
            _material = _renderer.material;

            _mainOffsetVec = new Vector2();
            _noiseOffsetVec = new Vector2();
            _scaleVec = new Vector2();

            _aniDir = Random.Range(0.5f, 1.5f) * 0.1f;
        }

        private System.Collections.IEnumerator ChoseNewAnimationTargetCoroutine()
        {
            while (true)
            {
                _aniDir *= 0.9f;
                yield return new WaitForSeconds(1.0f + Random.value * 2.0f);
            }
        }

        void Update()
        {
            float scrollV = (Time.deltaTime * scrollSpeed);
            _mainOffsetVec.x += scrollV;
            // Subtracting 1 keeps the accumulated offset near the 0 to 1 range instead of letting
            // it grow every frame.
            if (_mainOffsetVec.x > 1f)
                _mainOffsetVec.x -= 1.0f;
            _material.mainTextureOffset = _mainOffsetVec;
            scrollV = -Time.time * scrollSpeed;
            // Keeps only the fractional part, so the noise offset stays in [0, 1) while moving
            // opposite to the main texture; time 3 and speed 0.5 give -1.5, then -1.5 - (-2) =
            // 0.5.
            scrollV = scrollV - Mathf.Floor(scrollV);
            _noiseOffsetVec.x = scrollV;
            _material.SetTextureOffset("_NoiseTex", _noiseOffsetVec);

            _scaleVec.x = 0.1f * size; // texture X axis is long, we need to multiply by the beam length
            _scaleVec.y = 1.0f;
            // With the default size 10 the main texture is tiled once along X; size 20 tiles it
            // twice.
            _material.mainTextureScale = _scaleVec;

            _scaleVec.x = 0.1f * size * noiseSize; // texture X axis is long, we need to multiply by the beam length
            _scaleVec.y = noiseSize;
            _material.SetTextureScale("_NoiseTex", _scaleVec);
        }
    }
}
