/*
 * Empty asset whose identity marks a module behaviour; agents activate it and spawners compare it
 * by reference.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "AI Module Config", menuName = "TalviNix/Config/AI/Module Behaviour Config")]
    public class AIModuleBehaviourConfig : ScriptableObject
    {
        
    }
}
