/*
 * Spawns one minion at this object's transform with fixed parameters and AI behaviour configs,
 * following the same setup steps as PopulationSpawner's _Spawn but without groups or respawning.
 */
using UnityEngine;
using TalviNix.Parameters;

namespace TalviNix {
	public class TestSpawner : BaseMinionSpawner {
		public GameObject prefab;
		public ParameterObject[] parameters;
		public AIModuleBehaviourConfig[] agentConfigs;

		public void Spawn () {
			var minion = AddMinion (prefab, transform.position, transform.rotation, 
				obj => {
					if (obj != null) {
						var actor = obj.GetComponent<BaseMinion>();
						if (actor != null && parameters != null) {
							for (int i = 0; i < parameters.Length; i++) {
								actor.ParameterContainer.AddParameter(parameters[i]);
							}
						}
					}
				});
			if (minion != null) {
				var aiAgent = minion.GetComponent<AIAgent>();
				// Initialize runs only after every configured behaviour has been activated.
				if (aiAgent != null) {
					if (agentConfigs != null && agentConfigs.Length > 0) {
						for (int i = 0; i < agentConfigs.Length; i++) {
							aiAgent.ActivateBehaviour (agentConfigs [i]);
						}
					}
					aiAgent.Initialize();
				}
			}
		}
	}
}
