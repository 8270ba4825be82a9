/*
 * Base of the AI properties: it holds the agent and a float normal value that subclasses keep in
 * step with their typed value. Unless overridden, copying and comparing report false and Reset
 * does nothing.
 */
using UnityEngine;

namespace TalviNix
{
	public class AIProperty : MonoBehaviour, IAIProperty 
	{
		protected float		normalValue;
		protected AIAgent	_agent;

		public float NormalValue {
			get {
				return normalValue;
			}
		}

		public virtual bool CopyTo (IAIProperty target)
		{
			return false;
		}

		public virtual void Reset ()
		{
		}

		public virtual bool EqualValue (AIProperty other)
		{
			return false;
		}

		public virtual void Initialize (AIAgent agent)
		{
			_agent = agent;
		}
	}
}
