/*
 * Begin and End only forward to ModifierEffect; the class adds nothing.
 */
using UnityEngine;

namespace TalviNix
{
	public class HeroModifierEffect_Silence : ModifierEffect
	{
		#region Methods

		protected override void Begin()
		{
			base.Begin();	
		}

		public override void End()
		{
			base.End();	
		}

		#endregion	
	}
}
