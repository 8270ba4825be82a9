/*
 * Plays the inherited tweens whenever the required SelectableEvents component reports the
 * configured state; on disable it stops and restores every target to its defaults.
 */
using UnityEngine;

namespace TalviNix.UI
{
[RequireComponent(typeof(SelectableEvents))]
public class TweenSelectableAnimator : TweenAnimator
{
    public SelectableState triggerState;

    SelectableEvents _eventsRelay;

    protected override void Awake()
    {
        base.Awake();

        _eventsRelay = GetComponent<SelectableEvents>();
        _eventsRelay.OnStateChanged += _OnStateChanged;
    }

    void _OnStateChanged(SelectableState state)
    {
        if(state == triggerState)
        {
            Play();
        }
    }

    void OnDisable()
    {
        Stop();
        RestoreDefaults();
    }
}
}
