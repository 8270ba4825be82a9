/*
 * Hooks the local match HUD up for the intro mode. Apply grabs the HUD and starts a routine. The
 * routine waits for the first hero player and feeds its hit points into the vikings lifebar. It
 * then waits for the first minion, feeds its HP ratio into the boss lifebar, and swaps in the
 * override boss portrait.
 */
using UnityEngine;
using System.Collections;
using TalviNix.UI;
using TalviNix;
using TalviNix.Utils;

public class IntroModeHudFilter : HudFilter
{
    MatchHudLocal _hud;
    public Sprite bossOverridePortrait;

    public override void Apply()
    {
        base.Apply();
        
        // The as cast yields null unless the current GameHUD is a MatchHudLocal; both handlers
        // rely on this field.
        _hud = (TalviNix.UI.Menu<GameHUD>.Instance as MatchHudLocal);
        
        StartCoroutine(_HudAttachementRoutine());
    }

    void OnResourceChangedViking(AvatarState a, AvatarState.Resource r, float previousValue, float currentValue, float maxValue)
    {
        if (r == AvatarState.Resource.HitPoints)
        {
            // The lifebar takes a ratio; for example, 30 of 120 hit points gives 0.25.
            _hud.vikingsLifebar.UpdateLevel(currentValue / maxValue);
        }
    }

    void OnHpChangedMinion(float ratio)
    {
        _hud.bossLifebar.UpdateLevel(ratio);
    }

    IEnumerator _HudAttachementRoutine()
    {
        yield return new WaitUntil(() => { return PlayerEntity.allHeroPlayers.Count > 0; });
        PlayerEntity.allHeroPlayers[0].AvatarState.OnResourceChanged += OnResourceChangedViking;
        
        yield return new WaitUntil(() => { return BaseMinion.allMinions.Count > 0; });
        // Only the first minion in the list is treated as the boss.
        var bossMinion = BaseMinion.allMinions[0] as IBosslikeMinion;
        bossMinion.OnHpRatioChanged += OnHpChangedMinion;

        (TalviNix.UI.Menu<GameHUD>.Instance as MatchHudLocal).bossIcon.sprite = bossOverridePortrait;
    }
}
