/*
 * Blueprint asset for a cosmetic item tied to a provider, which may require a favor level or the
 * provider's maximum level. Usability is decided by the level rule alone, while the inherited
 * usability check stays reachable through CheckCost. The provider's favor config is looked up once
 * and cached to build a localized provider name.
 */
using UnityEngine;
using TalviNix.Progression;

namespace TalviNix.Inventory
{
    [CreateAssetMenu(fileName = "CosmeticItemBlueprintInfo", menuName = "TalviNix/Inventory/CosmeticItemBlueprintInfo")]
    public class CosmeticItemBlueprintInfo : BlueprintInfo
    {
        public TalviNix.Progression.ItemProvider provider;
        public int requiredLevel;
        public bool requiresMaxLevel;
        public bool displayOnlyWhenOwned;

        /// <summary>
        /// Filled on the first GetProviderLocalizedName call and reused after that.
        /// </summary>
        private GodFavorData _godFavorData;

        public bool canBeAquired = true;

        public override Item CreateItem()
        {
            return new BlueprintItemCosmetic(){info = this};
        }
        
        public override bool CanBeAcquired(IItemContainer container)
        {
            return (base.CanBeAcquired(container) && canBeAquired);
        }

        public string GetProviderLocalizedName()
        {
            if(_godFavorData == null)
            {
               _godFavorData = GameManagers.Progression.Gods.GetGodFavorConfig(provider);
            }
            
           return LocalizationManager.Instance.TryGetLocalizedText(_godFavorData.formalNameTag);
        }
        
        /// <summary>
        /// Replaces the inherited check, so Blueprint.Use on this asset tests only the level rule;
        /// the inherited check is still available through CheckCost.
        /// </summary>
        public override bool CanBeUsed(IItemContainer container)
        {
            return _IsLevelConditionFullfiled();
        }

        public bool CheckCost(IItemContainer container)
        {
            return base.CanBeUsed(container);
        }

        public string GetRequiredLevelText()
        {
            if(requiresMaxLevel)
            {
                return LocalizationManager.Instance.TryGetLocalizedText("menu_favor_max");
            }

            return requiredLevel.ToString();
        }

        private bool _IsLevelConditionFullfiled()
        {
            // When max level is required, totalElements counts the elements of the same provider
            // that do not themselves require max level, and the predicate accepts the unlocked
            // ones among them. The count is built inside the predicate and read only after the
            // call returns, so the comparison sees its final value: with 5 such elements, a
            // returned count of 5 passes and 4 fails.
            if(requiresMaxLevel)
            {
                int totalElements = 0;
                return ProgressionManager.GetCustomizationElementsCount(elementData => 
                {
                    if(provider == elementData.element.itemProvider && !elementData.blueprintInfo.requiresMaxLevel)
                    {
                        ++totalElements;

                        if(elementData.unlocked)
                            return true;
                    }

                    return false;

                }) >= totalElements;
            }
            
            return true;
        }
    }
}
