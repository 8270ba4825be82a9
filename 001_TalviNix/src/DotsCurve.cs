/*
 * UI effect that traces a closed parametric curve and drops a fading dot at each step, making some
 * dots larger and coloured as events.
 */
using UnityEngine;

namespace TalviNix
{
	public class DotsCurve : MonoBehaviour 
	{
		public RectTransform movingDot;

		public FadingDot dotPrefab;

		public float curveStep = 0.1f;

		public float width;

		public float height;
		
		public float step;

		public Color eventColor = Color.red;

		public float eventPercentage = 10f;

		private RectTransform _transform;

		private float _time;

		private float _lastSpawnTime;

		private float _t;

		// Use this for initialization
		void Start() 
		{
			_transform = transform as RectTransform;

			_time = Time.time;

			_lastSpawnTime = 0f;

			_t = 0f;
		}
		
		// Update is called once per frame
		void Update() 
		{
			var currTime = Time.time;

			// The curve only advances on frames that spawn a dot, at most once per step seconds.
			if (currTime - _lastSpawnTime > step)
			{
				// x = cos(3t)·cos(t)·width and y = cos(2t)·sin(4t)·height, so the figure fits
				// within ±width by ±height and repeats every 2π.
				var pos = new Vector2(Mathf.Cos(3f * _t) * Mathf.Cos(_t) * width,
				                      Mathf.Cos(2f * _t) * Mathf.Sin(4f * _t) * height);

				movingDot.anchoredPosition = pos;

				// Advance scales with frame time: with curveStep 0.1 and 0.016 s frames, t grows
				// by 0.0016 per dot.
				_t += curveStep * Time.deltaTime;

				if (_t > Mathf.PI * 2f) _t = 0f;

				_lastSpawnTime = currTime;

				var obj = Instantiate(dotPrefab, _transform);

				(obj.transform as RectTransform).anchoredPosition = pos;

				// Random.Range on ints gives 0 to 99, so eventPercentage 10 marks about one dot in
				// ten.
				if (Random.Range(0, 100) < eventPercentage)
				{
					obj.color = eventColor;

					obj.transform.localScale = Vector3.one * 2f;

					obj.lifeTme = 2f;
				}
			}
		}
	}
}
