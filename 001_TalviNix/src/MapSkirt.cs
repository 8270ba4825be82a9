/*
 * Wires each listed trigger relay's enter and exit events, once in Awake, to the render settings
 * trigger and particle field controller on this same object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class MapSkirt : MonoBehaviour
    {
        public List<TriggerRelay> triggers; 

        void Awake()
        {
            Render.RenderSettingsTrigger rst = GetComponent<Render.RenderSettingsTrigger>();
            ParticleFieldController fieldController = GetComponent<ParticleFieldController>();
            // Expects both components on this object; each relay gets both handlers, so one relay
            // event drives render settings and particles together.
            for (int i = 0; i < triggers.Count; ++i)
            {
                triggers[i].OnTriggerEnterCallback += rst.OnTriggerEnter;
                triggers[i].OnTriggerExitCallback += rst.OnTriggerExit;
                triggers[i].OnTriggerEnterCallback += fieldController.OnTriggerEnter;
                triggers[i].OnTriggerExitCallback += fieldController.OnTriggerExit;
            }
        }
    }
}
