using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// This is a base class to provide custom modifications to the avatar while keeping these parameters
	/// consistent in the asset itself (e.g. for animation BlendTrees)
	/// </summary>
	[CreateAssetMenu(fileName = "PlayerParametersModifier", menuName = "TalviNix/Config/ParamModifiers/PlayerParameterModifiers")]
	public class PlayerParametersModifier : ScriptableObject
	{
		// The actual modifications
		public float hitPoints;

		/// <summary>
		/// Applies the configured effects to the given avatar device
		/// </summary>
		/// <param name="avatarState">Avatar state.</param>
		public virtual void Apply(AvatarState avatarState)
		{
			// Set the effects
			avatarState.MaxHitPoints = hitPoints;

			// Also refill the avatar's hitpoints
			avatarState.HitPoints = hitPoints;
		}
	}
}
