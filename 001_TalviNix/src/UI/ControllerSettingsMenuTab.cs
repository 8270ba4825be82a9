/*
 * Settings tab adding nothing beyond what CustomGameMenuTab provides.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

namespace TalviNix.UI
{
	public class ControllerSettingsMenuTab : CustomGameMenuTab
	{
		    
	}
}
