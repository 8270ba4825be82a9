/*
 * Splits a lifebar percentage across the main fill image and the extra images as equal segments,
 * filling the earlier ones first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	public class SegmentedLifebar : Lifebar
	{
		public Image[] extraLifebars;


		protected override void SetUIValue(float percentage)
        {
			int numBars = extraLifebars.Length + 1;
			float segmentPerc = 1.0f / numBars;

			// With 2 extra bars, each segment is 1/3; 0.5 gives index 1, so bar 0 is full, bar 1
			// is (0.5 − 0.333)/0.333 = 0.5, and bar 2 is empty.
			int targetIndex = (int)(percentage / segmentPerc);
			for (int i = 0; i < numBars; ++i)
            {
				Image current;
				if( i == 0)
					current = lifeBar;
				else
                {
					current = extraLifebars[i - 1];
				}
				
				if (i < targetIndex)
				{
					current.fillAmount = 1;
				}
				else if (i == targetIndex)
				{
					current.fillAmount = (percentage - i * segmentPerc) / segmentPerc;
				}
				else
				{
					current.fillAmount = 0;
				}
			}

        }
	}
}
