/*
 * Each frame, reads the colour of the target graphic's CanvasRenderer and copies it onto this
 * object's CanvasRenderer whenever it differs from the last colour copied.
 */
using UnityEngine.UI;
using UnityEngine;

namespace TalviNix.UI
{

    public class ColorTracker : MonoBehaviour
    {
        public Graphic target;
        private CanvasRenderer _target;
        private CanvasRenderer _renderer;

        /// <summary>
        /// Starting at black means a target that is black from the start is not copied until its
        /// colour changes.
        /// </summary>
        private Color _lastColor = Color.black;

        void Awake()
        {
            _target = target.GetComponent<CanvasRenderer>();
            _renderer = GetComponent<CanvasRenderer>();
        }

        void Update()
        {
            var newColor = _target.GetColor();
            if (newColor != _lastColor)
            {
                _lastColor = newColor;
                _renderer.SetColor(_lastColor);
            }
        }
    }
}
