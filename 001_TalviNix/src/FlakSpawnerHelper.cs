using UnityEngine;
using TalviNix.Progression;

//This components does nothing, it's just here for identification
[RequireComponent(typeof(DamageTrigger))]
public class FlakSpawnerHelper : MonoBehaviour
{

}
