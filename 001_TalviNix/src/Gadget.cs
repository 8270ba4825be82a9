/*
 * Base for avatar gadgets: holds a usability flag that subclasses may override. On Setup it
 * replaces the item's parameters with the hero gadget entry named by parameters.name, which is
 * where GadgetParams, GetColor and GetIcon get their data.
 */
using UnityEngine;

namespace TalviNix
{
	public abstract class Gadget : AvatarItem {
		
		public enum Actions { Use }

		public	int							gadgetId;

		protected	bool					canBeUsed				= true;

		// Var Access
		public GadgetParams					GadgetParams
		{
			get { return ( GadgetParams)_parameters; }
		}

		// Interface Properties
		public virtual bool CanBeUsed
		{
			get { return canBeUsed; }
			protected set { canBeUsed = value; }
		}

		// Setup
		public override void Setup( Avatar avatar)
		{
			base.Setup(avatar);

			// Set Gadget params here
			if (!string.IsNullOrEmpty(parameters.name))
			{
				_parameters = MatchMode.Parameters.GetHeroGadget(parameters.name);
			}
		}

		public virtual Color GetColor()
		{
			// Without parameters, the color is Color.clear and the icon is null.
			if (_parameters != null) return ((GadgetParams)_parameters).color;
			else return Color.clear;
		}

		public virtual Sprite GetIcon()
		{
			if (_parameters != null) return ((GadgetParams)_parameters).icon;
			else return null;
		}
	}
}
