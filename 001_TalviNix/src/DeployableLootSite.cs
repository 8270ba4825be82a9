/*
 * A pickup that is thrown along an arc to a point on the ground and then grants its item to the
 * interacting player. Throw clamps the target to the nav mesh and snaps it onto the floor. A
 * coroutine then moves the object along throwCurve while the pickup trigger is hidden. The trigger
 * comes back on landing, after the Setup activation delay, or in Start when debug items are used.
 * Consume adds the stored item and quantity to the interacting player's inventory and destroys the
 * object.
 */
using System.Collections;
using UnityEngine;
using TalviNix.Inventory;
using UnityEngine.AI;

public class DeployableLootSite : ItemPickup
{
    [Header("Deployable")]
    public SpriteRenderer[] sprites;
    public AnimationCurve throwCurve;
    public GameObject trigger;
    public Rigidbody rb;
    public PlayerInteractionTrigger interactionTrigger;
	public LayerMask floorMask;
    public ItemDeployableInfo itemDeployableInfo;
    public int quantity;

	[Header("Auto Activate")]
	public bool useDebugItems = true;

	ItemDeployableInfo _itemInfo;
    int _quantity;
    Coroutine _throwRoutine;

    protected override void Awake()
    {
        trigger.gameObject.SetActive(false);
    }

    void Start()
    {
        // With useDebugItems on, the inspector item and quantity are applied and the pickup is
        // usable at once.
        if (useDebugItems)
        {
            Setup(itemDeployableInfo, quantity);
            trigger.gameObject.SetActive(true);
        }
    }

    #region ItemPickup Overrides

    public override void Setup(DispatchItem item, float activationDelay)
    {
        StartCoroutine(_ActivateCollider(activationDelay));
        // item.info must be an ItemDeployableInfo, because Setup reads its icon for every sprite.
        Setup(item.info as ItemDeployableInfo, item.quantity);
    }

    #endregion

    public void Setup(ItemDeployableInfo itemDeployableInfo, int quantity)
    {
        _itemInfo = itemDeployableInfo;
        for (int i = sprites.Length - 1; i >= 0; i--)
        {
            sprites[i].sprite = _itemInfo.icon;
        }

        _quantity = quantity;
    }

    public void Throw(Vector3 from, Vector3 towards)
    {
        var dest = towards;

		// NavMesh.Raycast returns true when the straight path is blocked, so the target is pulled
		// back to where the path stops.
		if (NavMesh.Raycast(from, dest, out var outHit, NavMesh.AllAreas))
		{
			dest = outHit.position;
		}

        // A 10-unit vertical line centred on the target, tested against floorMask, puts the
        // landing point on the floor surface.
        if (Physics.Linecast(dest + Vector3.up * 5.0f, dest - Vector3.up * 5.0f, out var outHitPhys, floorMask))
		{
			dest = outHitPhys.point;
		}
        transform.position = from;

        // Any throw still in flight is stopped, so two routines never move the object at once.
        if (_throwRoutine != null)
        {
            StopCoroutine(_throwRoutine);
        }

		_throwRoutine = StartCoroutine(_MoveToPosition(dest));
	}

    public void Consume()
    {
        var user = interactionTrigger.GetInteractingPlayer();
        // Nothing is granted or destroyed unless a player is interacting.
        if (user == null) return;

        user.AvatarState.Inventory.AddItems(_itemInfo, _quantity);
        Destroy(gameObject);
    }

    IEnumerator _MoveToPosition(Vector3 pos)
    {
		trigger.gameObject.SetActive(false);
		var startPos = transform.position;
        var t = 0.0f;
        // Flight time is the last key's time. The curve's value at t is added as height above the
        // straight line from start to target.
        var totalTime = throwCurve[throwCurve.length - 1].time;
        while (t < totalTime)
        {
            var pct = t / totalTime;
            transform.position = Vector3.Lerp(startPos, pos, pct) + Vector3.up * throwCurve.Evaluate(t);
            t += Time.deltaTime;
            yield return null;
        }

        // The loop exits before pct reaches 1, so the final position is set exactly here.
        transform.position = pos;
        trigger.gameObject.SetActive(true);
    }

    protected override IEnumerator _ActivateCollider(float delay)
    {
        yield return new WaitForSeconds(delay);
        trigger.gameObject.SetActive(true);
    }
}
