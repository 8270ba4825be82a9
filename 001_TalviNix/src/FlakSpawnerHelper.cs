using UnityEngine;
using TalviNix.Progression;
using TalviNix;

//This components does nothing, it's just here for identification
[RequireComponent(typeof(DamageTrigger))]
public class FlakSpawnerHelper : MonoBehaviour
{

}
