/*
 * Declares a receiver for a two-dimensional pointer drag input.
 */
using UnityEngine;

namespace TalviNix.Utils
{
	public interface IPointerDragUser
	{
		void SetDragInput(Vector2 drag);
	}
}
