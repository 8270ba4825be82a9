/*
 * Drives a spinning gun through a SimpleRotate component. The component is disabled in Awake.
 * Setting GunSpinning stores the flag and enables or disables the rotation to match, when one is
 * assigned.
 */
using UnityEngine;
using TalviNix;

public class GatlingGunGeometry : MonoBehaviour
{
    [Header("References")]
    public Transform firePoint;
    public SimpleRotate simpleRotate;

    private bool _gunSpinning;

    private void Awake()
    {
        if (simpleRotate)
            simpleRotate.enabled = false;
    }


    public bool GunSpinning
    {
        get { return _gunSpinning; }
        set
        {
            _gunSpinning = value;
            if (simpleRotate)
                simpleRotate.enabled = value;
        }
    }
}
