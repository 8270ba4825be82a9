using System;
using System.Collections;
using TalviNix;
using TalviNix.Progression;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One god's favour bar in the lobby: RaiseToRatio fills it from one ratio of a level to
/// another over a time. A ratio above 1 runs past a full bar, which counts as a level gained:
/// OnLevelUp is raised and the bar starts again from empty.
/// </summary>
public class FavorMeter : MonoBehaviour {
    public ItemProvider god;
    public Image fillImage;

    public event Action<ItemProvider> OnLevelUp;

    private Coroutine _raiseRoutine;

    public void RaiseToRatio(float startRatio, float endRatio, float time, int startingLevel, int avatarId, PlayerFaction faction) {
        if ( _raiseRoutine != null ) {
            StopCoroutine(_raiseRoutine);
        }
        _raiseRoutine = StartCoroutine(_Raise(startRatio, endRatio, time));
    }

    private IEnumerator _Raise(float startRatio, float endRatio, float time) {
        // Whole levels are counted from the start, so a bar that starts full gains none.
        int levelsGained = Mathf.FloorToInt(startRatio);
        for ( float t = 0.0f; t < time; t += Time.deltaTime ) {
            levelsGained = _Show(Mathf.Lerp(startRatio, endRatio, t / time), levelsGained);
            yield return null;
        }
        _Show(endRatio, levelsGained);
        _raiseRoutine = null;
    }

    /// <summary>
    /// Shows the ratio's part of a bar and raises OnLevelUp for each whole level passed; returns
    /// the whole levels passed so far.
    /// </summary>
    private int _Show(float ratio, int levelsGained) {
        int wholeLevels = Mathf.FloorToInt(ratio);
        while ( levelsGained < wholeLevels ) {
            levelsGained++;
            OnLevelUp?.Invoke(god);
        }

        if ( fillImage ) {
            fillImage.fillAmount = ratio >= 1.0f && ratio == wholeLevels ? 1.0f : ratio - wholeLevels;
        }
        return levelsGained;
    }
}
