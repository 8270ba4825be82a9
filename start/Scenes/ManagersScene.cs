using System.Collections.Generic;
using System.Linq;
using TalviNix.AnalyticsManager;
using TalviNix.Inventory;
using TalviNix.Progression;
using TalviNix.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TalviNix.Start
{
    /// <summary>
    /// The scene GameStateBoot loads first: the game's managers, each keeping itself across scene loads, with the
    /// data they read (from components.json and the asset files). The platform comes first, as the managers reach it
    /// when they wake.
    /// </summary>
    public static class ManagersScene
    {
        public const string Name = "Managers";

        public static SceneContent Create()
        {
            var scene = new SceneContent(Name);
            scene.Add("PlatformManager", typeof(PlatformManager), typeof(PlatformAPI), typeof(PlatformNetwork),
                typeof(PlatformUsers), typeof(PlatformStorage), typeof(PlatformAchievements));
            scene.Add("Rewired Input Manager", typeof(Rewired.InputManager), typeof(Utils.RewiredUserData_PlatformStorage))
                .GetComponent<Rewired.InputManager>().userData = RewiredData.Create();
            scene.Add("InputManager", typeof(InputManager));
            InputScreens.AddSystemMenus(scene);
            scene.Add("GlyphTableManager", typeof(GlyphTableManager));

            // The UI camera and the event system live under the video manager, which keeps them across scene loads.
            GameObject video = scene.Add("VideoManager", typeof(VideoManager));
            SceneContent.Child(video, "UICamera", typeof(Camera), typeof(UICamera));
            SceneContent.Child(video, "EventSystem", typeof(EventSystem));
            scene.Add("LocalizationManager", typeof(LocalizationManager));
            scene.Add("LoadingScreen", typeof(Image), typeof(CanvasGroup), typeof(LoadingScreen));

            scene.Add("AnalyticsManager", typeof(AnalyticsManager.AnalyticsManager));
            GameObject inventory = scene.Add("ItemInventory", typeof(ItemInfoDatabase), typeof(TransformsCollection), typeof(ItemPreviewFactory), typeof(ItemInventory));
            inventory.GetComponent<ItemInfoDatabase>().itemInfoList = GameData.All<ItemInfoList>().SelectMany(l => l.itemInfoList).ToArray();
            // Items every player owns (a data file's "Preowned_" tables), given once the inventory has loaded.
            foreach (LootItemListForced table in GameData.All<LootItemListForced>().Where(t => t.name.StartsWith("Preowned_")))
                SceneContent.Child(inventory, table.name, typeof(ItemDispatcher), typeof(ItemPreownedAddon)).GetComponent<ItemDispatcher>().table = table;
            // The seed a cleared inventory gets (ItemInventory.Seed): the "Blueprints" and "IntroSkip" dispatchers of its
            // collection, their tables from data ("Seed_" tables).
            inventory.GetComponent<TransformsCollection>().taggedTransforms = new[] { "Blueprints", "IntroSkip" }.Select(key =>
            {
                GameObject seed = SceneContent.Child(inventory, key, typeof(ItemDispatcher));
                seed.GetComponent<ItemDispatcher>().table = GameData.Asset<ItemDispatchTable>("Seed_" + key);
                return new TransformsCollection.TaggedTransform { key = key, transform = seed.transform };
            }).ToArray();
            var gods = scene.Add("ProgressionManager", typeof(ProgressionManager), typeof(ProgressionGods), typeof(ProgressionCampaign),
                typeof(ProgressionMultiplayer)).GetComponent<ProgressionGods>();
            gods.levelUpItem = Campaign.LevelUpItem();
            // A god's level-up context: it gives the god's entry items (its favour data's table) as the level's reward.
            gods.defaultContext = SceneContent.Child(gods.gameObject, "LevelUpContext", typeof(ItemDispatcher), typeof(SimpleGodInteractionContext)).GetComponent<SimpleGodInteractionContext>();
            gods.defaultContext.dispatcher = gods.defaultContext.GetComponent<ItemDispatcher>();
            scene.Add("AvatarsDatabase", typeof(AvatarsDatabase));
            scene.Add("GameModeManager", typeof(GameModeManager));
            GameObject sound = scene.Add("SoundManager", typeof(SoundManager));
            sound.GetComponent<SoundManager>().announcerSource = SceneContent.Child(sound, "AnnouncerSource", typeof(AudioSource)).GetComponent<AudioSource>();
            sound.GetComponent<SoundManager>().musicSource = SceneContent.Child(sound, "MusicSource", typeof(AudioSource)).GetComponent<AudioSource>();
            scene.Add("MimicsManager", typeof(Mimics.MimicsManager));
            // The remote loot's helper, which the PlayFab manager takes when it wakes, and the loot cutscene it plays.
            scene.Add("PlayFabManager", typeof(StandaloneLootHelper), typeof(PlayFabManager));
            // It signs in with a session ticket of the stand-in Steam user, to the backend that holds the title's news
            // and tournament (data/services.json).
            Steamworks.Hosting.StandInSteamUser.SteamId = (ulong)GameData.Data("StandInSteamUser")["m_SteamID"];
            PlayFab.Hosting.TitleData.News = new List<PlayFab.ClientModels.TitleNewsItem> { GameData.Data("TitleNews").ToObject<PlayFab.ClientModels.TitleNewsItem>() };
            PlayFab.Hosting.TitleData.Tournament = GameData.Tournament("TitleTournament");
            Loot.Register();
            // The stats database's url and key are kept packed against the build description, which the manager
            // unpacks them with.
            var database = scene.Add("DatabaseManager", typeof(DatabaseManager)).GetComponent<DatabaseManager>();
            string build = scene.Objects[0].GetComponent<PlatformManager>().GetBuildDescription();
            database.url = Translator.Pack(database.url, build);
            database.key = Translator.Pack(database.key, build);
            scene.Add("TwitchClient", typeof(Network.TwitchClient));
            scene.Add("PhotonConnectionManager", typeof(PhotonConnectionManager));
            return scene;
        }
    }
}
