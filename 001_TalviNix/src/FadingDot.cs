/*
 * UI dot that fades its alpha and shrinks its scale linearly to zero over lifeTme seconds, and is
 * then destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	public class FadingDot : MonoBehaviour
	{
		public float lifeTme = 2f;
		
		public Color color = Color.white;

		private Image _image;

		private RectTransform _transform;

		private Vector3 _scale;

		private Color _color;
		
		private float _time;

		void Awake()
		{
			_image = GetComponent<Image>();

			_transform = GetComponent<RectTransform>();

			// Instantiate runs Awake before the spawner can change color; Update assigns color
			// again every frame, so later changes still show.
			_image.color = color;

			// The base scale is taken here, and every later size comes from it.
			_scale = _transform.localScale;
		}

		void Start()
		{
			// Start runs after the spawner's code following Instantiate, so a lifeTme changed
			// there already sets the destroy delay.
			Destroy(gameObject, lifeTme);

			_time = Time.time;
		}

		void Update()
		{
			var deltaTime = Time.time;

			// Fraction of life remaining: with lifeTme 2, after 0.5 s perc is 0.75, so alpha and
			// scale are both at 75 percent.
			var perc = 1f - Mathf.Clamp01((deltaTime - _time) / lifeTme);

			color.a = perc;

			_image.color = color;

			_transform.localScale = _scale * perc;
		}
	}
}
