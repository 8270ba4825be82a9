/*
 * Switches a bag between small and big. Setting BigBagEnabled stores the flag, passes it to the
 * animator's "BagIsBig" bool when an animator is assigned, and shows or hides both small bomb
 * objects to match.
 */
using UnityEngine;

public class BigBagGeometry : MonoBehaviour
{
    [Header("References")]
    public GameObject smallBombL;
    public GameObject smallBombR;
    
    private bool _bigBagEnabled;
    public bool BigBagEnabled
    {
        get { return _bigBagEnabled; }
        set
        {
            _bigBagEnabled = value;
            
            if (animator != null)
            {
                animator.SetBool("BagIsBig", value);
            }
            smallBombL.SetActive(value);
            smallBombR.SetActive(value);
        }
    }

    public Animator animator;
}
