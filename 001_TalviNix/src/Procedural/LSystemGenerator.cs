using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace TalviNix.Procedural
{
	/// <summary>
	/// Lindermayer system generator used for posterity.
	/// </summary>
	public class LSystemGenerator : MonoBehaviour
	{
		/// <summary>
		/// A pose saved at '[' and restored when the matching ']' closes the branch.
		/// </summary>
		public class IterationTransform
		{
			public Vector3			position;
			public Quaternion		rotation;
		}

		// Editor members
		public	GameObject		root;
		public	GameObject		branch;
		public	GameObject		leaf;

		public string 			axiom 		= "x";
		public	int				iterations;
		public	float			angle;
		public	float			width;
		public	float			variance 	= 0.0f;

		public	bool			dirty;

		// Defines the initial simulation range till the randomness is set
		public	Vector2			branchRange;
		public	Vector2			leafRange;
		
		// Internal variables
		private string 							_currentRuleIteration = "";
		private Dictionary<char, string> 		_rules;
		private Stack<IterationTransform>   	_transforms;
		private Vector3 						_currPosition;
		private	float[]							_randomRotations;
		private	List<GameObject>				_pieces = new List<GameObject>();

		/// <summary>
		/// Start is called on the frame when a script is enabled just before any of the Update methods is called the first time.
		/// </summary>
		private void Start()
		{
			// Precompute random rotation factors
			_randomRotations = new float[1000];

			// The values are drawn once, so the jitter for a given symbol index stays the same
			// across repeated Generate calls.
			for (int i = 0; i < _randomRotations.Length; i++)
			{
				_randomRotations[i] = Random.Range(-1f, 1f);
			}

			// Set up the ruleset
			_rules 			= new Dictionary<char, string>();
			_transforms 	= new Stack<IterationTransform>();

			// Base rule
			_rules.Add('x', "f[+fx][*fx][fx][-fx][/fx]");
			_rules.Add('f', "ff");
		}

		/// <summary>
		/// Update is called every frame, if the MonoBehaviour is enabled.
		/// </summary>
		private void Update()
		{
			if (dirty)
			{
				Generate();
				dirty = false;
			}
		}

		/// <summary>
		/// Generates the rule iteration.
		/// </summary>
		public void Generate()
		{
			_currentRuleIteration = axiom;

			// Every symbol is rewritten in the same pass, and symbols without a rule are copied
			// unchanged. Axiom "x" with one iteration already gives 25 characters.
			for (int i = 0; i < iterations; i++)
			{
				var b = new StringBuilder();
				var chars = _currentRuleIteration.ToCharArray();

				for (int j = 0; j < chars.Length; j++)
				{
					var c = chars[j];
					b.Append(_rules.ContainsKey(c) ? _rules[c] : c.ToString());
				}

				_currentRuleIteration = b.ToString();
			}

			Debug.Log(_currentRuleIteration.ToString());

			// Generate the mesh using the processed iteration
			foreach (var piece in _pieces)
			{
				Destroy(piece);
			}
			_pieces.Clear();

			var startPosition = transform.position;
			var startRotation = transform.rotation;

			for (int i = 0; i < _currentRuleIteration.Length; i ++)
			{
				char c = _currentRuleIteration[i];

				switch (c)
				{
					case 'f':
					{
						// Intrusive update since this is such a minor task that performance doesn't matter too much
						// Determine if we need to build a branch or leaf
						var prefab = branch;

						// An 'f' directly before an 'x' is a branch tip and gets the leaf prefab;
						// the index wraps at the end of the string.
						if (_currentRuleIteration[(i+1) % _currentRuleIteration.Length] == 'x')
						{
							prefab = leaf;
						}

						// This object's own transform is the turtle: pieces spawn at its pose and
						// are parented under root.
						var obj = Instantiate(prefab, transform.position, transform.rotation, root.transform);
						_pieces.Add(obj);

						// The segment length is random within branchRange; the piece is stretched
						// on Y and the turtle moves the same distance, so the next piece starts at
						// its end.
						var factor = Random.Range(branchRange.x, branchRange.y);
						obj.transform.localScale = new Vector3(1f, factor, 1f);
						transform.Translate(Vector3.up * factor);
						break;
					}
                    
					case '-':
					{
						// variance is a percentage: an angle of 30 with variance 10 turns between
						// 27 and 33 degrees.
						transform.Rotate(Vector3.forward * angle * (1f + variance / 100f * _randomRotations[i%_randomRotations.Length]));
						break;
					}
                    
					case '+':
					{
						transform.Rotate(Vector3.back * angle * (1f + variance / 100f * _randomRotations[i%_randomRotations.Length]));
						break;
					}
                    
					case '*':
					{
						transform.Rotate(Vector3.right * angle * (1f + variance / 100f * _randomRotations[i%_randomRotations.Length]));
						break;
					}
                    
					case '/':
					{
						transform.Rotate(Vector3.left * angle * (1f + variance / 100f * _randomRotations[i%_randomRotations.Length]));
						break;
					}

					case '[':
					{
						// '[' saves the pose and the matching ']' restores it, so every group in
						// brackets grows from the same point; a ']' with nothing saved throws on
						// the empty stack.
						_transforms.Push(new IterationTransform()
						{
							position = transform.position,
							rotation = transform.rotation
						});
						break;
					}
					
					case ']':
					{
						var iterTransform = _transforms.Pop();
						transform.position = iterTransform.position;
						transform.rotation = iterTransform.rotation;
						break;
					}
				}
			}

			transform.position = startPosition;
			transform.rotation = startRotation;
		}
	}
}
