/*
 * Base parameter asset holding the lookup key and how its value combines.
 */
using UnityEngine;

namespace TalviNix.Parameters
{
	public class ParameterObject : ScriptableObject
	{
		public 	string								key;
		public	ParameterContainer.Operation		operation;
	}
}
