using UnityEngine;

using System.Collections.Generic;

using System;
using System.Collections;
using System.Linq;
using TalviNix.UI;

#if !BUILD_BOX && NETWORKING_ENABLED
using Bolt;
#else
using BoltInternal;
#endif
using TalviNix.DevCon;
using TalviNix.Inventory;

namespace TalviNix.Progression
{
    public class ProgressionManager : MonoBehaviour
    {
        public static ProgressionManager Instance { get; protected set; }

        public static PlayerProgressionData PlayerProgressionData
        {
            get
            {
                if (_curProgData)
                {
                    return _curProgData;
                }
                _curProgData = ScriptableObject.CreateInstance(typeof(PlayerProgressionData)) as PlayerProgressionData;
                return _curProgData;
            }
            set
            {
                _curProgData = value;
            }
        }

        // Dependencies
        public ProgressionCampaign Campaign
        {
            get
            {
                if (_campaign == null)
                {
                    _campaign = GetComponent<ProgressionCampaign>();
                }
                return _campaign;
            }
        }

        public ProgressionGods Gods
        {
            get
            {
                if (_gods == null)
                {
                    _gods = GetComponent<ProgressionGods>();
                }
                return _gods;
            }
        }

        public ProgressionMultiplayer Multiplayer
        {
            get
            {
                if (_multiplayer == null)
                {
                    _multiplayer = GetComponent<ProgressionMultiplayer>();
                }
                return _multiplayer;
            }
        }

        [SerializeField]
        [Header("Customization Slots")]
        List<VikingProgressionProfile> completeVikingProgression;
        [SerializeField]
        List<BossProgressionProfile> completeBossProgression;
        [Header("Other items and categories")]
        [SerializeField]
        List<CustomizationCategory> specialCategories;

        #region Data
        static PlayerProgressionData _curProgData;
        private ProgressionCampaign _campaign;
        private ProgressionGods _gods;
        private ProgressionMultiplayer _multiplayer;

        readonly List<CustomizationUnlockData> _bossUnlocks = new List<CustomizationUnlockData>();
        readonly List<CustomizationUnlockData> _vikingUnlocks = new List<CustomizationUnlockData>();
        readonly Dictionary<int, CustomizationElementData> _customizationElementsMap = new Dictionary<int, CustomizationElementData>();
        public class CustomizationElementData { public CustomizationElement element; public CustomizationCategory category; public CharacterProgressionProfile profile; public bool unlocked; public CosmeticItemBlueprintInfo blueprintInfo;}
        #endregion

        public static List<VikingProgressionProfile> VikingCustomizations { get { return Instance.completeVikingProgression; } }
        public static List<BossProgressionProfile> BossCustomizations { get { return Instance.completeBossProgression; } }

        public static PlayerFaction CurrentFaction
        {
            get
            {
                return PlayerProgressionData.selectedFaction;
            }
            set
            {
                PlayerProgressionData.selectedFaction = value;
            }
        }

        static TravelDestinations _travelDestination;
        public static TravelDestinations CurrentLocation { get { return _travelDestination; } }

        public static event Action<PlayerFaction, int, CustomizationElement> OnItemUnlocked;
        public static event Action<PlayerFaction, int, List<int>> OnCustomizationUpdate;
        public static event Action<PlayerFaction, int> OnCharacterChange;


        public static int CurrentAvatarType
        {
            get
            {
                if (PlayerProgressionData.selectedFaction == PlayerFaction.BOSS)
                {
                    if (PlayerProgressionData.selectedBossAvatarType == 0)
                    {
                        PlayerProgressionData.selectedBossAvatarType = Instance.completeBossProgression[UnityEngine.Random.Range(0, Instance.completeBossProgression.Count)].AvatarType;
                    }
                    return PlayerProgressionData.selectedBossAvatarType;
                }
                else if (PlayerProgressionData.selectedFaction == PlayerFaction.HERO)
                {
                    if (PlayerProgressionData.selectedVikAvatarType == 0)
                    {
                        PlayerProgressionData.selectedVikAvatarType = Instance.completeVikingProgression[UnityEngine.Random.Range(0, Instance.completeVikingProgression.Count)].AvatarType;
                    }
                    return PlayerProgressionData.selectedVikAvatarType;
                }
                return 0;
            }
        }



        #region Console Commands
        [ConsoleCmd]
        public static void SetHeroItems(int avatar, string itemList)
        {
            var list = new List<int>();
            list = itemList.Split(',').Select(s => { int parsedResult; return int.TryParse(s, out parsedResult) ? parsedResult : 0; }).ToList();
            SetCurrentAvatarCustomization(PlayerFaction.HERO, avatar, list);
        }


        [ConsoleCmd]
        public static void GiveGodFavor(int god, int favor)
        {
            if (Instance == null)
            {
                return;
            }
            if (Instance.Gods.AddFavor((ItemProvider)god, favor))
            {
                Debug.Log("New favor: " + Instance.Gods.GetGodProgress(god).favor);
            }
        }

        [ConsoleCmd]
        public static void SetBossItems(int avatar, string itemList)
        {
            var list = new List<int>();
            list = itemList.Split(',').Select(s => { int parsedResult; return int.TryParse(s, out parsedResult) ? parsedResult : 0; }).ToList();
            SetCurrentAvatarCustomization(PlayerFaction.BOSS, avatar, list);
        }

        [ConsoleCmd]
        public static void ProgressionClear()
        {
            if (Instance == null)
            {
                return;
            }
            PlayerProgressionData.ClearAll();
            PlatformManager.Instance.Storage.SaveProgression();
        }
        
        [ConsoleCmd]
        public static void ResetCampaign(int idx)
        {
            if (Instance == null)
            {
                return;
            }

            Instance.Campaign.CurrentChapter = idx;
        }
        #endregion

        void Awake()
        {
            if (Instance)
            {
                Destroy(this);
                return;
            }
            DontDestroyOnLoad(gameObject);
            Instance = this;
            GameManagers.Progression = this;
        }

        void Start()
        {
            for (int i = 0; i < completeBossProgression.Count; i++)
            {
                var profile = completeBossProgression[i];
                for (int j = 0; j < profile.customizationCategories.Count; j++)
                {
                    var category = profile.customizationCategories[j];
                    for (int k = 0; k < category.elements.Count; k++)
                    {
                        var element = category.elements[k];
                        _customizationElementsMap.Add(element.ElementId, new CustomizationElementData() { element = element, category = category, profile = profile, blueprintInfo = GameManagers.Inventory.Database.GetItemInfo<CosmeticItemBlueprintInfo>(element.blueprintInfoId) });
                    }
                }
            }
            for (int i = 0; i < completeVikingProgression.Count; i++)
            {
                var profile = completeVikingProgression[i];
                for (int j = 0; j < profile.customizationCategories.Count; j++)
                {
                    var category = profile.customizationCategories[j];
                    for (int k = 0; k < category.elements.Count; k++)
                    {
                        var element = category.elements[k];
                        _customizationElementsMap.Add(element.ElementId, new CustomizationElementData() { element = element, category = category, profile = profile, blueprintInfo = GameManagers.Inventory.Database.GetItemInfo<CosmeticItemBlueprintInfo>(element.blueprintInfoId) });
                    }
                }
            }
            for (int i = specialCategories.Count - 1; i >= 0; i--)
            {
                var category = specialCategories[i];
                for (int j = category.elements.Count - 1; j >= 0; j--)
                {
                    var element = specialCategories[i].elements[j];
                    _customizationElementsMap.Add(element.ElementId, new CustomizationElementData() { element = element, category = category });
                }
            }
            GameManagers.Inventory.GetUserItems().AddItemCallbacks<AvatarCardInfo>(_OnAvatarAdded, null);
            StartCoroutine(ConsoleRoutine());
            StartCoroutine(_Load());
        }

        IEnumerator _Load()
        {
            yield return new WaitUntil(() => {
                return GameManagers.Platform.Storage.IsReady();
            });
            GameManagers.Platform.Storage.LoadProgression();
        }

        IEnumerator ConsoleRoutine()
        {
            yield return new WaitUntil(() =>
            {
                return DevConsole.Instance != null;
            });

            DevConsole.Instance.RegisterProvider(this);
        }

        public static void SelectCharacter(PlayerFaction playerFaction, int avatarType, bool saveSelection = true)
        {
            PlayerProgressionData.selectedFaction = playerFaction;
            if (playerFaction == PlayerFaction.BOSS)
            {
                PlayerProgressionData.selectedBossAvatarType = avatarType;
            }
            else if (playerFaction == PlayerFaction.HERO)
            {
                PlayerProgressionData.selectedVikAvatarType = avatarType;
            }
            if (OnCharacterChange != null)
            {
                OnCharacterChange(playerFaction, avatarType);
            }
            if (saveSelection)
            {
                PlatformManager.Instance.Storage.SaveProgression();
            }
        }

        public static void SelectCampaign(int campaignId)
        {
            if (Instance == null || PlayerProgressionData == null)
            {
                return;
            }
            if (PlayerProgressionData.campaignId != campaignId)
            {
                PlayerProgressionData.campaignId = campaignId;
                PlatformManager.Instance.Storage.SaveProgression();
            }
        }

        public static void SetCurrentLocation(TravelDestinations travelDestination)
        {
            _travelDestination = travelDestination;
        }

        public static void SaveProgressionData()
        {
            if (Instance == null || PlayerProgressionData == null)
            {
                return;
            }

            PlayerProgressionData.version = 1;

            PlatformManager.Instance.Storage.SaveProgression();
        }

        // Return list of bosses customizations
        public static BlessingsContainer GetJotunheimBlessings(int avatarType, ItemProvider itemProvider)
        {
            if (Instance == null || Instance.completeBossProgression == null) { return new BlessingsContainer(); }
            BossProgressionProfile avatarProfile = BossCustomizations.Find(p => p.AvatarType == avatarType);
            return new BlessingsContainer(avatarProfile, itemProvider);
        }

        // Return list of vikings customizations
        public static BlessingsContainer GetValhallaBlessings(int avatarType, ItemProvider itemProvider)
        {
            if (Instance == null || Instance.completeVikingProgression == null) { return new BlessingsContainer(); }
            VikingProgressionProfile avatarProfile = VikingCustomizations.Find(p => p.AvatarType == avatarType);
            return new BlessingsContainer(avatarProfile, itemProvider);
        }

        public static List<CustomizationCategory> GetCustomizationCategories(PlayerFaction faction, int avatarId)
        {
            if (Instance == null) { return null; }

            if (faction == PlayerFaction.BOSS)
            {
                if (Instance.completeBossProgression == null) { return null; }
                var profile = Instance.completeBossProgression.Find(p => p.AvatarType == avatarId);
                if (profile)
                {
                    return profile.customizationCategories;
                }
            }
            else
            {
                if (Instance.completeVikingProgression == null) { return null; }
                var profile = Instance.completeVikingProgression.Find(p => p.AvatarType == avatarId);
                if (profile)
                {
                    return profile.customizationCategories;
                }
            }
            return null;
        }

        public static void UnlockCosmeticElement(int elementId)
        {
            if (PlayerProgressionData == null)
            {
                return;
            }

            var elementData = GetCustomizationElementData(elementId);
            if (elementData == null)
            {
                return;
            }

            elementData.unlocked = true;

            if (elementData.profile.Faction == PlayerFaction.BOSS)
            {
                Instance._ConfigureUnlockData(Instance._bossUnlocks, elementData);
            }
            else
            {
                Instance._ConfigureUnlockData(Instance._vikingUnlocks, elementData);
            }

            
        }

        void _ConfigureUnlockData(List<CustomizationUnlockData> list, CustomizationElementData elementData)
        {
            if (elementData == null || list == null)
            {
                return;
            }
            int categoryId = elementData.category.CategoryId;
            PlayerFaction faction = elementData.profile.Faction;
            int avatarType = elementData.profile.AvatarType;

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].avatarType == avatarType)
                {
                    for (int c = 0; c < list[i].unlockCategories.Count; c++)
                    {
                        if (categoryId == list[i].unlockCategories[c].categoryId)
                        {
                            if (!list[i].unlockCategories[c].elementIds.Contains(elementData.element.ElementId))
                            {
                                list[i].unlockCategories[c].elementIds.Add(elementData.element.ElementId);
                            }
                            if (OnItemUnlocked != null)
                            {
                                OnItemUnlocked(faction, avatarType, elementData.element);
                            }
                            return;
                        }
                    }
                    // Create category and add item
                    UnlockCategory category = new UnlockCategory() { categoryId = categoryId, elementIds = new List<int>() { elementData.element.ElementId } };
                    list[i].unlockCategories.Add(category);
                    if (OnItemUnlocked != null)
                    {
                        OnItemUnlocked(faction, avatarType, elementData.element);
                    }
                    return;
                }
            }
            // Create new unlocked data container and category container
            CustomizationUnlockData data = new CustomizationUnlockData() { avatarType = avatarType, unlockCategories = new List<UnlockCategory>(), newItems = new List<int>() };
            UnlockCategory cat = new UnlockCategory() { categoryId = categoryId, elementIds = new List<int>() };
            cat.elementIds.Add(elementData.element.ElementId);
            data.unlockCategories.Add(cat);
            list.Add(data);
            if (OnItemUnlocked != null)
            {
                OnItemUnlocked(faction, avatarType, elementData.element);
            }
        }

        public static bool GetUnlockData(PlayerFaction faction, int avatarId, out CustomizationUnlockData unlockData)
        {
            unlockData = new CustomizationUnlockData();
            if (Instance == null)
            {
                return false;
            }
            if (faction == PlayerFaction.BOSS)
            {
                int index = Instance._bossUnlocks.FindIndex(u => u.avatarType == avatarId);
                if (index != -1)
                {
                    unlockData = Instance._bossUnlocks[index];
                    return true;
                }
                return false;
            }
            else if (faction == PlayerFaction.HERO)
            {
                int index = Instance._vikingUnlocks.FindIndex(u => u.avatarType == avatarId);
                if (index != -1)
                {
                    unlockData = Instance._vikingUnlocks[index];
                    return true;
                }
                return false;
            }
            return false;
        }

        public static void SetNewElementStatus(int elementId, bool newAdditionStatus)
        {
            if (PlayerProgressionData == null)
            {
                return;
            }
            PlayerFaction faction = PlayerFaction.NONE;
            int avatarId = 0;
            var elementData = GetCustomizationElementData(elementId);
            if (elementData == null)
            {
                return;
            }
            if (elementData.profile != null)
            {
                faction = elementData.profile.Faction;
                avatarId = elementData.profile.AvatarType;
            }
            if (faction == PlayerFaction.HERO)
            {
                for (int i = 0; i < Instance._vikingUnlocks.Count; i++)
                {
                    if (Instance._vikingUnlocks[i].avatarType == avatarId)
                    {
                        if (Instance._vikingUnlocks[i].newItems == null)
                        {
                            Debug.LogWarning("Invalid progression database, newItems list not initialised");
                            return;
                        }
                        if (newAdditionStatus)
                        {
                            if (!Instance._vikingUnlocks[i].newItems.Contains(elementId))
                            {
                                Instance._vikingUnlocks[i].newItems.Add(elementId);
                                PlatformManager.Instance.Storage.SaveProgression();
                            }
                        }
                        else
                        {
                            if (Instance._vikingUnlocks[i].newItems.Contains(elementId))
                            {
                                Instance._vikingUnlocks[i].newItems.Remove(elementId);
                                PlatformManager.Instance.Storage.SaveProgression();
                            }
                        }
                        return;
                    }
                }
            }
            else if (faction == PlayerFaction.BOSS)
            {
                for (int i = 0; i < Instance._bossUnlocks.Count; i++)
                {
                    if (Instance._bossUnlocks[i].avatarType == avatarId)
                    {
                        if (Instance._bossUnlocks[i].newItems == null)
                        {
                            Debug.LogWarning("Invalid progression database, newItems list not initialised");
                            return;
                        }
                        if (newAdditionStatus)
                        {
                            if (!Instance._bossUnlocks[i].newItems.Contains(elementId))
                            {
                                Instance._bossUnlocks[i].newItems.Add(elementId);
                            }
                        }
                        else
                        {
                            if (Instance._bossUnlocks[i].newItems.Contains(elementId))
                            {
                                Instance._bossUnlocks[i].newItems.Remove(elementId);
                            }
                        }
                        return;
                    }
                }
            }
        }   
        //return ids of new items that were added and were unlocked.
        public static List<int> GetAllPotentialNewElements(PlayerFaction faction, int avatarType)
        {
            List<int> newElements = new List<int>();
            if (PlayerProgressionData == null || Instance == null)
            {
                return newElements;
            }
            var unlockedElements = GetAllUnlockedElements(faction, avatarType);
            var godsConfig = Instance.Gods.godsConfig;
            if (faction == PlayerFaction.HERO)
            {
                for (int i = godsConfig.gods.Count - 1; i >= 0; i--)
                {
                    var blessings = GetValhallaBlessings(avatarType, godsConfig.gods[i].itemProvider);
                    var favorData = Instance.Gods.GetGodFavorConfig(godsConfig.gods[i].itemProvider);
                    var godProgress = Instance.Gods.GetGodProgress((int)godsConfig.gods[i].itemProvider);
                    newElements.AddRange(
                        blessings.GetAvailableElements(favorData.FindCurrentLevel(godProgress.favor),
                        unlockedElements));
                }
            }
            else if (faction == PlayerFaction.BOSS)
            {
                for (int i = godsConfig.gods.Count - 1; i >= 0; i--)
                {
                    var blessings = GetJotunheimBlessings(avatarType, godsConfig.gods[i].itemProvider);
                    var favorData = Instance.Gods.GetBossXpConfig(avatarType);
                    var godProgress = Instance.Gods.GetGodProgress((int)godsConfig.gods[i].itemProvider);
                    newElements.AddRange(
                        blessings.GetAvailableElements(favorData.FindCurrentLevel(godProgress.favor),
                        unlockedElements));
                }
            }
            return newElements;
        }
        // Return list of ids of cosmetic elements, which are unlocked and not a new addition
        public static List<int> GetAllUnlockedElements(PlayerFaction faction, int avatarType)
        {
            List<int> list = new List<int>();
            if (PlayerProgressionData == null)
            {
                return list;
            }
            if (faction == PlayerFaction.HERO)
            {
                for (int i = 0; i < Instance._vikingUnlocks.Count; i++)
                {
                    if (Instance._vikingUnlocks[i].avatarType == avatarType)
                    {
                        for (int c = 0; c < Instance._vikingUnlocks[i].unlockCategories.Count; c++)
                        {
                            list.AddRange(Instance._vikingUnlocks[i].unlockCategories[c].elementIds);
                        }
                    }
                }
            }
            else if (faction == PlayerFaction.BOSS)
            {
                for (int i = 0; i < Instance._bossUnlocks.Count; i++)
                {
                    if (Instance._bossUnlocks[i].avatarType == avatarType)
                    {
                        for (int c = 0; c < Instance._bossUnlocks[i].unlockCategories.Count; c++)
                        {
                            list.AddRange(Instance._bossUnlocks[i].unlockCategories[c].elementIds);
                        }
                    }
                }
            }
            return list;
        }
        // Return list of ids of cosmetic elements currently considered as new addition
        public static List<int> GetAllUnlockedElements(PlayerFaction faction, int avatarType, bool onlyNewItems)
        {
            List<int> list = new List<int>();
            if (PlayerProgressionData == null)
            {
                return list;
            }
            if (faction == PlayerFaction.HERO)
            {
                for (int i = 0; i < Instance._vikingUnlocks.Count; i++)
                {
                    list.AddRange(Instance._vikingUnlocks[i].newItems);
                }
            }
            else if (faction == PlayerFaction.BOSS)
            {
                for (int i = 0; i < Instance._bossUnlocks.Count; i++)
                {
                    list.AddRange(Instance._bossUnlocks[i].newItems);
                }
            }
            if(onlyNewItems)
            {
                return list;
            }
            list.AddRange(GetAllUnlockedElements(faction, avatarType));
            return list;
        }
        // Get all unlocked items per category
        public static UnlockCategory GetUnlockCategory(PlayerFaction faction, int avatarType, int categoryId)
        {
            UnlockCategory category = new UnlockCategory() { categoryId = categoryId, elementIds = new List<int>() };
            if (faction == PlayerFaction.BOSS)
            {
                for (int i = 0; i < Instance._bossUnlocks.Count; i++)
                {
                    if (avatarType == Instance._bossUnlocks[i].avatarType)
                    {
                        for (int c = 0; c < Instance._bossUnlocks[i].unlockCategories.Count; c++)
                        {
                            if (Instance._bossUnlocks[i].unlockCategories[c].categoryId == category.categoryId)
                            {
                                category.elementIds.AddRange(Instance._bossUnlocks[i].unlockCategories[c].elementIds);
                                break;
                            }
                        }
                        break;
                    }
                }
            }
            else if (faction == PlayerFaction.HERO)
            {
                for (int i = 0; i < Instance._vikingUnlocks.Count; i++)
                {
                    if (avatarType == Instance._vikingUnlocks[i].avatarType)
                    {
                        for (int c = 0; c < Instance._vikingUnlocks[i].unlockCategories.Count; c++)
                        {
                            if (Instance._vikingUnlocks[i].unlockCategories[c].categoryId == category.categoryId)
                            {
                                category.elementIds.AddRange(Instance._vikingUnlocks[i].unlockCategories[c].elementIds);
                                break;
                            }
                        }
                        break;
                    }
                }
            }
            return category;
        }
        // Return profile category which is collection of available elements
        public static CustomizationCategory GetCustomizationCategory(PlayerFaction faction, int avatarType, int categoryId)
        {
            if (Instance == null)
            {
                return null;
            }

            if (faction == PlayerFaction.BOSS)
            {
                for (int i = 0; i < Instance.completeBossProgression.Count; i++)
                {
                    if (avatarType == Instance.completeBossProgression[i].AvatarType)
                    {
                        return Instance.completeBossProgression[i].GetCategoryById(categoryId);
                    }
                }                
            }
            if (faction == PlayerFaction.HERO)
            {
                for (int i = 0; i < Instance.completeVikingProgression.Count; i++)
                {
                    if (avatarType == Instance.completeVikingProgression[i].AvatarType)
                    {
                        return Instance.completeVikingProgression[i].GetCategoryById(categoryId);
                    }
                }
            }
            return null;
        }
        
        public static CustomizationConfig GetCurrentConfig(PlayerFaction faction, int avatarType)
        {
            if (PlayerProgressionData == null)
            {
                return new CustomizationConfig();
            }
            if (faction == PlayerFaction.BOSS)
            {
                for (int i = 0; i < PlayerProgressionData.bossConfigs.Count; i++)
                {
                    if (avatarType == PlayerProgressionData.bossConfigs[i].avatarType)
                    {
                        return PlayerProgressionData.bossConfigs[i].Config;
                    }
                }
            }
            else if (faction == PlayerFaction.HERO)
            {
                for (int i = 0; i < PlayerProgressionData.vikingConfigs.Count; i++)
                {
                    if (avatarType == PlayerProgressionData.vikingConfigs[i].avatarType)
                    {
                        return PlayerProgressionData.vikingConfigs[i].Config;
                    }
                }
            }
            return new CustomizationConfig();
        }
        
        public static void SetCurrentAvatarCustomization(PlayerFaction faction, int avatarType, List<int> items)
        {
            PlatformManager.Instance.Storage.SaveProgression();
            if (OnCustomizationUpdate != null)
            {
                OnCustomizationUpdate(faction, avatarType, items);
            }
            if (faction == PlayerFaction.BOSS)
            {
                for (int i = 0; i < PlayerProgressionData.bossConfigs.Count; i++)
                {
                    if (avatarType == PlayerProgressionData.bossConfigs[i].avatarType)
                    {
                        PlayerProgressionData.bossConfigs[i] = (new CurrentCustomizationConfig() { avatarType = avatarType, Config = new CustomizationConfig() { elementIds = items.ToArray() } });
                        return;
                    }
                }
                PlayerProgressionData.bossConfigs.Add((new CurrentCustomizationConfig() { avatarType = avatarType, Config = new CustomizationConfig() { elementIds = items.ToArray() } }));
            }
            else if (faction == PlayerFaction.HERO)
            {
                for (int i = 0; i < PlayerProgressionData.vikingConfigs.Count; i++)
                {
                    if (avatarType == PlayerProgressionData.vikingConfigs[i].avatarType)
                    {
                        PlayerProgressionData.vikingConfigs[i] = (new CurrentCustomizationConfig() { avatarType = avatarType, Config = new CustomizationConfig() { elementIds = items.ToArray() } });
                        return;
                    }
                }
                PlayerProgressionData.vikingConfigs.Add((new CurrentCustomizationConfig() { avatarType = avatarType, Config = new CustomizationConfig() { elementIds = items.ToArray() } }));
            }
        }

        public static CustomizationElementData GetCustomizationElementData(int elementId)
        {
            if(Instance == null)
            {
                return null;
            }

            CustomizationElementData data = null;
            Instance._customizationElementsMap.TryGetValue(elementId, out data);
            return data;
        }

        public static int GetCustomizationElementsCount(Predicate<CustomizationElementData> predicate)
        {
            if (Instance == null)
            {
                return 0;
            }

            int count = 0;
            foreach (var item in Instance._customizationElementsMap)
            {
                if (predicate(item.Value))
                {
                    count++;
                }
            }
            return count;
        }

        public static CustomizationElementData FindCustomizationElement(Predicate<CustomizationElementData> predicate)
        {
            foreach (var item in Instance._customizationElementsMap)
            {
                if (predicate(item.Value))
                {
                    return item.Value;
                }
            }
            return null;
        }

        public static bool BuyCosmeticItem(int elementId)
        {
            if (Instance == null)
            {
                return false;
            }

            var elementData = GetCustomizationElementData(elementId);
            if (elementData == null || elementData.blueprintInfo == null)
            {
                return false;
            }

            IItemContainer userItems = GameManagers.Inventory.GetUserItems();

            if (elementData.blueprintInfo.CanBeUsed(userItems))
            {
                var item = elementData.blueprintInfo.CreateItem() as BlueprintItemCosmetic;

                item.container = userItems;
                GameManagers.Analytics.SendItemCosmeticPurchaseEvent(elementId, elementData.blueprintInfo.GetCostQuantity(userItems), Menu<InventoryMenu>.Instance.currencyPanel.Amount);
                item.Use(null);
                if (OnItemUnlocked != null)
                {
                    OnItemUnlocked(elementData.profile.Faction, elementData.profile.AvatarType, elementData.element);
                }
                return true;
            }

            return false;
        }

        void _OnAvatarAdded(Item avatarItem, int quantity)
        {
            if(PlayerProgressionData.selectedFaction == PlayerFaction.NONE)
            {
                (avatarItem.info as AvatarCardInfo).avatar.Select();
            }
        }
    }
}
