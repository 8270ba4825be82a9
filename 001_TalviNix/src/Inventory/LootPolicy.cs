/*
 * Runs the dispatcher once for each rule whose GetItemTable returns a table, in the order of
 * rules; a null dispatcher does nothing.
 */
using UnityEngine;

namespace TalviNix.Inventory
{
	public class LootPolicy : MonoBehaviour
	{
		public LootPolicyRule[] rules;
		
		public void Run(ItemDispatcher itemDispatcher)
		{
			if(itemDispatcher != null)
			{
				for(int i = 0; i < rules.Length; i++)
				{
					ItemDispatchTable table = rules[i].GetItemTable();
					if(table != null)
					{
						itemDispatcher.Run(table);
					}	
				}
			}
		}
	}
}
