/*
 * Monster category asset holding only an integer level.
 */
namespace TalviNix 
{
	using TalviNix.Assets;
	using UnityEngine;

	[CreateAssetMenu(fileName = "MonsterCategory", menuName = "TalviNix/Config/Monsters/Category")]
	public class MonsterCategory : ScriptableObject
	{
		public int level;
	}
}
