using System.Collections.Generic;

namespace TalviNix.Render
{
	/// <summary>
	/// The decals that are enabled now, for DeferredDecalRenderer to draw.
	/// </summary>
	public class DeferredDecalSystem
	{
		private static DeferredDecalSystem s_instance;

		public static DeferredDecalSystem instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new DeferredDecalSystem();
				}
				return s_instance;
			}
		}

		public HashSet<Decal> m_DecalsDiffuse = new HashSet<Decal>();

		public void AddDecal(Decal decal)
		{
			m_DecalsDiffuse.Add(decal);
		}

		public void RemoveDecal(Decal decal)
		{
			m_DecalsDiffuse.Remove(decal);
		}
	}
}
