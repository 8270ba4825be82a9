using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// The id an effect prefab is registered and played by in GameFxManager.
	/// </summary>
	public class GameFxId : MonoBehaviour
	{
		public int id;
	}
}
