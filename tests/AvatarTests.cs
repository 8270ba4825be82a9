using System.Linq;
using TalviNix.Game;
using TalviNix.Start;
using TalviNix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>What the avatars hold and what the HUDs and awards make of it, played on typed lines as the start plays them.</summary>
    public class AvatarTests : GameAtMenu
    {
        private static bool _Shows(Component root, string text)
            => root.GetComponentsInChildren<TMP_Text>().Any(t => t.text == text);

        [Fact]
        public void AHumanBossUsesItsGadgetAndAHeroEvadesAndUsesItsRage()
        {
            // A human boss in Boss vs Vikings (the keyboard's player, readied by its panel's button): its enrage gadget,
            // once its first cooldown has passed, fills its rage.
            _Play("@Play", "@BossVsVikings");
            Assert.True(Host.RunUntil(() => GameState<GameStateLobby>.IsActive && Menu<LobbyMenu>.IsOpen(), 600));
            _Play("!JoinBoss", "@Bots", "@AddVikingBot", "@Apply", "@BossReady", "", "!UIPlayerUp");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            Assert.True(BossPlayer.instance.character.RoomPlayer.IsHuman());
            Host.RunSeconds(21f);
            _Play("BossMidRage", "!BossPrimaryGadget");
            Assert.Equal(BossPlayer.instance.AvatarState.maxRagePoints, BossPlayer.instance.AvatarState.RagePoints);
            _Play("!UIGlobalBack", "@MainMenu");
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 3600));

            // The survival hero dashes away and, its rage full, spends it on its rage attack.
            _PlaySurvival();
            Host.RunSeconds(3f);
            Transform hero = Object.FindObjectOfType<HeroInput3RDPerson>().transform;
            Vector3 start = hero.position;
            _Play("!VikingEvade3RDP");
            Assert.True(Vector3.Distance(start, hero.position) > 2f);
            _Play("EnrageViking 0", "!VikingRageAttack3RDP");
            Assert.Equal(0f, _HumanHero.AvatarState.RagePoints);
            Assert.Empty(_exceptions);
            _LeaveSurvival();
        }

        [Fact]
        public void TheHuntersUndergroundEvadeHoldsItsMovementWhileItBurrowsThenGivesItBack()
        {
            // The lobby's next hero is the Hunter, whose evade burrows: rooted for its grounding time, then slowed.
            _PlaySurvival("!UIPlayerRight");
            Assert.IsType<HeroBehaviour_EvadeUnderground>(Object.FindObjectOfType<HeroBehaviour_Evade>());
            HeroController hero = HeroController.instance;
            Program.LineHandler("!VikingEvade3RDP");
            Assert.True(Host.RunUntil(() => hero.MovementDisablingFlags > 0, 15));
            _Play("", "");
            Assert.Equal(0, hero.MovementDisablingFlags);
            Assert.Empty(_exceptions);
            _LeaveSurvival();
        }

        [Fact]
        public void AHeavyAttackStartedDuringALightOneStopsTheLightOne()
        {
            // The survival hero's bow: a heavy attack pressed while the light attack's clip plays takes its place.
            _PlaySurvival();
            Host.RunSeconds(3f);
            var weapon = (HeroWeapon)_HumanHero.AvatarState.avatar.Weapon;
            Program.LineHandler("!VikingAttack3RDP");
            Host.RunSeconds(0.1f);
            Assert.True(weapon.IsActionPlaying((int)HeroWeapon.WeaponAction.Attack));
            Program.LineHandler("!VikingHeavyAttack3RDP");
            Host.RunSeconds(0.1f);
            Assert.True(weapon.IsActionPlaying((int)HeroWeapon.WeaponAction.HeavyAttack));
            Assert.False(weapon.IsActionPlaying((int)HeroWeapon.WeaponAction.Attack));
            Assert.True(weapon.GetActiveDamage(out DamageType damage));
            Assert.Equal(DamageType.SecondaryAttack, damage);
            Assert.Empty(_exceptions);
            _LeaveSurvival();
        }

        [Fact]
        public void ALevelUpShowsInTheHudAndTheSurvivalReport()
        {
            _PlaySurvival();
            Host.RunSeconds(3f);
            _Play("AddLevelUpTicks 0 3");
            var hud = Menu<GameHUD>.Instance;
            Assert.True(_Shows(hud.GetComponentInChildren<WidgetLevelUpHUD>(), "2"));
            Assert.True(_Shows(hud.GetComponentInChildren<WidgetLevelUpFeed>(), "[level_up_hero]"));
            _LeaveSurvival(report => Assert.Equal("2", report.levelUpIcons[0].extraIcon.extraNumber.text));
        }

        [Fact]
        public void AwardsDifferWithWhatThePlayersDid()
        {
            _Play("@Play", "@BossVsVikings");
            Assert.True(Host.RunUntil(() => GameState<GameStateLobby>.IsActive && Menu<LobbyMenu>.IsOpen(), 600));
            _Play("!JoinHero", "@Bots", "@AddBossBot", "@Apply");
            Assert.Equal("award_hero_rooted", _MatchAward());
            Assert.Equal("award_hero_dodger", _MatchAward("!VikingEvade", "", "!VikingEvade", "", "!VikingEvade"));
        }

        /// <summary>A match from the lobby in which the player does these lines, ended: the title the awards give the player.</summary>
        private string _MatchAward(params string[] lines)
        {
            _Play("!UIPlayerSubmit", "", "!UIPlayerUp");
            Assert.True(Host.RunUntil(() => _State == MatchManager.State.PLAY, 60 * 60));
            _Play(lines);
            _Play("EndGame 0");
            TMP_Text title = null;
            Assert.True(Host.RunUntil(() => Menu<AwardsMenu>.IsOpen() && (title = Menu<AwardsMenu>.Instance.GetComponentsInChildren<AwardHeroPlayerSlot>()
                .FirstOrDefault(s => s.Player != null && s.Player.IsHuman())?.DisplayPanel.GetComponentsInChildren<TMP_Text>()
                .FirstOrDefault(t => t.name == "_selectionTitleTPro")) != null && title.text != "", 60 * 60));
            string award = title.text;
            _Play("@Skip");
            Assert.True(Host.RunUntil(() => Menu<LobbyMenu>.Instance.IsActive, 60 * 3));
            return award;
        }
    }
}
