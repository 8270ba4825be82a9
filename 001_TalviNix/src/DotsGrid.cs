/*
 * UI effect that walks a square grid of cells cells per side, one step at a time, from the centre.
 * It drops a fading dot at each visited cell and turns sideways at edges or at random.
 */
using UnityEngine;

namespace TalviNix
{
	public class DotsGrid : MonoBehaviour 
	{
		public FadingDot dotPrefab;

		public int cells;
		
		public float spacing;

		public float step;

		public float dirChangePerc = 10f;

		public Color eventColor = Color.red;

		public struct Int2
		{
			public int x;
			public int y;

			public Int2(int x, int y)
			{
				this.x = x;
				this.y = y;
			}
		}

		/// <summary>
		/// Direction table indexed by _direction: 0 is left, 1 down, 2 right, 3 up.
		/// </summary>
		private Int2[] _movement = new Int2[] { new Int2(-1, 0), 
											  new Int2(0, -1), 
											  new Int2(1, 0), 
											  new Int2(0, 1) };

		/// <summary>
		/// Scratch buffer for up to two side-turn candidates, reused on each turn.
		/// </summary>
		private int[] _directionChange = new int[2];

		private RectTransform _transform;

		private float _time;

		private float _lastSpawnTime;

		private Int2 _currCell;

		private Vector2 _currPos;

		private Vector2 _startGrid;

		private int _direction;

		void Start() 
		{
			_transform = transform as RectTransform;
		
			_time = Time.time;

			_lastSpawnTime = 0f;

			// The grid is centred on the parent, so cell 0 lies half the grid width to the left
			// and below.
			_startGrid = new Vector2(-cells * spacing * 0.5f, -cells * spacing * 0.5f);

			_currCell = new Int2() { x = cells / 2, y = cells / 2 };

			_direction = Random.Range(0, 4);

			_currPos = new Vector2();
		}
		
		void _UpdatePos()
		{
			_currPos.x = _startGrid.x + _currCell.x * spacing;
			
			_currPos.y = _startGrid.y + _currCell.y * spacing;
		}
		
		void _Move()
		{
			var x = _currCell.x + _movement[_direction].x;
			var y = _currCell.y + _movement[_direction].y;

			// Turns when the next cell is off the grid or when an int roll of 0 to 99 is below
			// dirChangePerc.
			if (x < 0 || x >= cells || y < 0 || y >= cells
			    || Random.Range(0, 100) < dirChangePerc)
			{
				var idx = 0;
				
				// Starting at (_direction + 1) % 2 and stepping by 2 picks the two perpendicular
				// directions: moving right (2) gives 1 and 3, moving up (3) gives 0 and 2. Only
				// those whose next cell is inside the grid are kept.
				for (int i = (_direction + 1) % 2; i < 4; i += 2)
				{
					x = _currCell.x + _movement[i].x;
					y = _currCell.y + _movement[i].y;

					if (x >= 0 && x < cells && y >= 0 && y < cells)
					{
						_directionChange[idx++] = i;
					}
				}

				_direction = _directionChange[Random.Range(0, idx)];

				_currCell.x += _movement[_direction].x;
				
				_currCell.y += _movement[_direction].y;

				return;
			}
			
			_currCell.x = x;

			_currCell.y = y;
		}

		void _Move2()
		{
			var x = Random.Range(_currCell.x + 1, _currCell.x + cells) % cells;
			var y = Random.Range(_currCell.y + 1, _currCell.y + cells) % cells;

			_currCell.x = x;

			_currCell.y = y;
		}

		// Update is called once per frame
		void Update() 
		{
			var currTime = Time.time;

			if (currTime - _lastSpawnTime > step)
			{
				_lastSpawnTime = currTime;

				var dot = Instantiate(dotPrefab, _transform);

				_UpdatePos();

				(dot.transform as RectTransform).anchoredPosition = _currPos;

				// A fixed 10 percent of dots are marked as events here; dirChangePerc is used only
				// for turning.
				if (Random.Range(0, 100) < 10)
				{
					dot.color = eventColor;

					dot.transform.localScale = Vector3.one * 2f;

					dot.lifeTme = 2f;
				}
				
				// The move happens after the dot is placed, so each dot marks the cell the walk
				// was on before this step.
				_Move();
			}
		}
	}
}
