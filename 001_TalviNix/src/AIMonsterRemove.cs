/*
 * Each Execute asks the minion's spawner to remove it; agents that are not monsters are ignored.
 */
namespace TalviNix
{
	public class AIMonsterRemove : AIAction
	{
		public override void Execute()
		{
			base.Execute();
			AIMonsterAgent monster = _agent as AIMonsterAgent;
			if(monster)
				monster.minion.spawner.RemoveMinion(monster.minion, 2f);
		}
	}
}
