/*
 * Boss screen HUD that only declares Inspector references: a damage/heal vignette with fade time,
 * boss life and rage bars, rage screen texts and a life-pool counter.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	public class BossCanvas : HudManager
	{
		[Header("Vignette")]
		public Image vignetteImage;
		public Color vignetteDamageColor = Color.red.WithA(0.5f);
		public Color vignetteHealthColor = Color.green.WithA(0.5f);
		public float fadeTime = 0.4f;

		[Header("Lifebars")]
		public Lifebar bossLifebar;
		public Lifebar bossRagebar;

		[Space]
		public GameObject rageScreen;
		public Text rageText;

		[Space]
		public Text lifePoolCount;
	}
}
