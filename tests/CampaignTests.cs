using TalviNix.Inventory;
using TalviNix.Progression;
using TalviNix.Start;
using TalviNix.UI;
using UnityEngine.Hosting;
using Xunit;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace TalviNix.Tests
{
    /// <summary>The campaign hub entered from the main menu, as the start's typed lines play it.</summary>
    public class CampaignTests : GameAtMenu
    {
        private static bool _In(string scene) => SceneManager.GetActiveScene().name == scene;

        /// <summary>The hero has arrived in that scene, its loading screen gone.</summary>
        private static void _Arrive(string scene)
            => Assert.True(Host.RunUntil(() => _In(scene) && !CampaignLoadingScreenMenu.IsOpen(), 3600));

        /// <summary>The main menu's Valhalla button, then the interact press at Freyja's door, where the hero stands.</summary>
        private void _EnterFreyjaBlessing()
        {
            _Play("@Valhalla");
            Assert.True(CampaignLoadingScreenMenu.IsOpen());
            _Arrive(Campaign.Valhalla);
            _Play("!VikingInteract3RDP");
            Assert.True(Host.RunUntil(() => ReceiveGodFavorMenu.IsOpen(), 3600));
            Assert.True(_In("Freyja"));
        }

        [Fact]
        public void AGodsBlessingSpendsShardsForHerFavorBySliderStepsOrInFullUpToHerNextLevelWhichGivesHerReward()
        {
            _Play("GiveItem Shards 40");
            _EnterFreyjaBlessing();

            // Freyja's levels start at 10, 30 and 60 favour, one shard a favour point: the slider's band is her level 0..10.
            _Play("@FavorSlider=0.5", "@BuyFavor");
            Assert.Equal(5, GameManagers.Progression.Gods.GetGodFavor(ItemProvider.Freyja, out _));
            Assert.Equal(35, _Shards());

            // The steps stop at the next level. The archer, the hero a new player has, has every god: her first level
            // gives her reward (her entry items), its item shown a while, the favour panel hidden.
            _Play("@MoreFavor", "@MoreFavor", "@BuyFavor", "", "");
            Assert.Equal(10, GameManagers.Progression.Gods.GetGodFavor(ItemProvider.Freyja, out _));
            Assert.Equal(30, _Shards());
            Assert.Contains("Analytics event: god_level_up god_id=1 god_favor=10 shards_delta=5", _log);
            ItemInfo cape = GameManagers.Inventory.Database.GetItemInfo("Item_RedCape");
            Assert.Equal(1, GameManagers.Inventory.GetUserItems().GetItem(cape)?.count ?? 0);

            // In full: up to the next level (30), then what the shards left pay.
            _Play("@FullFavor", "@BuyFavor", "", "", "@FullFavor", "@BuyFavor");
            Assert.Equal(40, GameManagers.Progression.Gods.GetGodFavor(ItemProvider.Freyja, out _));
            Assert.Equal(0, _Shards());
        }

        [Fact]
        public void TheHallsScreenStaysOnBackAndJotunheimPausesResumesAndLeavesForTheMenu()
        {
            _Play("@Valhalla");
            _Arrive(Campaign.Valhalla);
            _Play("!UIGlobalBack", "@Pause");
            Assert.True(HallsOfGodsPauseMenu.IsOpen());
            _Play("@BackToMainMenu");
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 3600));

            // The boss's blessing shows the gods' items a while after arriving: paused before, it waits.
            _Play("@CustomizeBoss", "@Jotunheim", "", "", "", "@Pause");
            Assert.True(HallsOfGodsPauseMenu.IsOpen());
            Assert.Equal(0f, UnityEngine.Time.timeScale);
            _Play("", "");
            Assert.False(InventoryMenu.IsOpen());
            _Play("@Resume");
            Assert.Equal(1f, UnityEngine.Time.timeScale);
            Assert.True(Host.RunUntil(() => InventoryMenu.IsOpen(), 3600));
            // Leaving the gods' items sends the boss back to the menu.
            _Play("!UIGlobalBack");
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 3600));
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void TheHeroTravelsBackToValhallaReadsTheLoreAndLeavesForTheMenu()
        {
            _EnterFreyjaBlessing();
            _Play("@LeaveBlessing");
            _Arrive(Campaign.Valhalla);

            // Back from Freyja the hero stands at the lore totem beside her door.
            _Play("!VikingInteract3RDP");
            Assert.True(LoreMenu.IsOpen());
            _Play("@CloseLore", "@Pause", "@BackToMainMenu");
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 3600));
        }

        [Fact]
        public void FreyjasDoorIsRefusedToAHeroWithoutAccess()
        {
            // The hero played last is the player's hero: the hunter, chosen in survival's lobby (the start builds no
            // customization character page).
            _PlaySurvival("!UIPlayerRight");
            _Play("!UIGlobalBack", "@MainMenu");
            Assert.True(Host.RunUntil(() => GameHost.AtMenu, 3600));
            Assert.Empty(PlayerEntity.allHeroPlayers);
            // Its match signed in to PlayFab: the welcome screen opens over the menu when the title has news not yet seen.
            _Play("");
            if (Menu<WelcomeMenu>.IsOpen()) _Play("@Back");
            // The hunter's context (data) opens Thor alone: Freyja's door, where the hero stands, is refused.
            _Play("@Valhalla");
            _Arrive(Campaign.Valhalla);
            _Play("!VikingInteract3RDP", "", "", "");
            Assert.True(_In(Campaign.Valhalla));
            Assert.False(GameManagers.Progression.Gods.HasAccess(ItemProvider.Freyja));
            Assert.Equal(10, GameManagers.Progression.Gods.GetGodFavor(ItemProvider.Thor, out _));
        }

        [Fact]
        public void TheHubCameraTurnsByAOneAxisLookAndHoldsItsYawWhileTheHeroStrafesInsideItsDeadzone()
        {
            _Play("@Valhalla");
            _Arrive(Campaign.Valhalla);
            var rig = HallsOfFavorCamera.Instance.transform;

            // A short strafe keeps the hero within the profile's 30° deadzone: the camera keeps its yaw.
            float yaw = rig.eulerAngles.y;
            _Play("!VikingHorizontal3RDP=1");
            _Play("!VikingHorizontal3RDP=0", "");
            Assert.InRange(UnityEngine.Mathf.Abs(UnityEngine.Mathf.DeltaAngle(yaw, rig.eulerAngles.y)), 0f, 1f);

            // A purely horizontal look turns it.
            yaw = rig.eulerAngles.y;
            _Play("!VikingLookHorizontal3RDP=1");
            _Play("!VikingLookHorizontal3RDP=0");
            Assert.True(UnityEngine.Mathf.Abs(UnityEngine.Mathf.DeltaAngle(yaw, rig.eulerAngles.y)) > 10f);
        }

        [Fact]
        public void AHubZoneThatOnlyTurnsTheLookKeepsTheDefaultProfilesCameraDistance()
        {
            _Play("@Valhalla");
            _Arrive(Campaign.Valhalla);
            var camera = HallsOfFavorCamera.Instance;
            var zone = new UnityEngine.GameObject("LookZone").AddComponent<CameraProfileOverride>();
            zone.lookRotationOverride = new UnityEngine.GameObject("LookAt").transform;

            camera.AddOverride(zone);
            _Play("!VikingLookHorizontal3RDP=1", "!VikingLookHorizontal3RDP=0");
            Assert.Equal(camera.defaultProfile.cameraParameters.camDistance, camera.myCam.transform.localPosition.magnitude, 2);
        }

        [Fact]
        public void ValhallasBossgardGateLeadsToBossgardAndItsGateBack()
        {
            _Play("@Valhalla");
            _Arrive(Campaign.Valhalla);
            Assert.True(UnityEngine.Object.FindObjectOfType<ValhallaManager>().bossgardGate.activeInHierarchy);

            // The gate stands behind the hero: a step back, then the interact press.
            _Play("!VikingVeritcal3RDP=-1", "!VikingVeritcal3RDP=0", "!VikingInteract3RDP");
            _Arrive(Campaign.Bossgard);
            Assert.Equal(TravelDestinations.BOSSGARD, ProgressionManager.CurrentLocation);

            _Play("!VikingInteract3RDP");
            _Arrive(Campaign.Valhalla);
        }
    }
}
