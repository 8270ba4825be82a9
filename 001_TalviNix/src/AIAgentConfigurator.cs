/*
 * Applies each child PlayerConfigurator to the agent's room player, then copies each configured
 * AIProperty value into the agent property named by targetProperty, skipping names the agent
 * lacks.
 */
using UnityEngine;
using System;

namespace TalviNix
{
    public class AIAgentConfigurator : MonoBehaviour
    {
        [Serializable]
        public class Property
        {
            public AIProperty value;
            public string targetProperty;
        }
        public Property[] properties;

        /// <summary>
        /// Requires agent.playerCharacter to be set, because its RoomPlayer is passed to every
        /// configurator.
        /// </summary>
        public void Configure(AIAgent agent)
        {
            PlayerConfigurator[] configurators = GetComponentsInChildren<PlayerConfigurator>();
            foreach (PlayerConfigurator configurator in configurators)
            {
                configurator.Apply(agent.playerCharacter.RoomPlayer);
            }

            for (int i = 0; i < properties.Length; i++)
            {
                IAIProperty property = agent.GetProperty(properties[i].targetProperty);
                if (property != null)
                {
                    properties[i].value.CopyTo(property);
                }
            }
        }
    }
}
