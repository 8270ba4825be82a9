/*
 * Shows how much of one currency item the user holds in a text label. The value is re-read from
 * the user inventory whenever that item changes and on each read of Amount.
 */
using TalviNix.Inventory;
using TMPro;
using UnityEngine;

namespace TalviNix
{
    public class CurrencyPanel : MonoBehaviour
    {
        public ItemInfo currencyItem;
        public TMP_Text textAmount;

        private int _amount;
        public int Amount
        {
            // Reading Amount also rewrites the label, because the value comes from Refresh and not
            // only from the cached field.
            get { Refresh(); return _amount; }
        }

        private void Awake()
        {
            // Callbacks are keyed by the runtime type of the currency info asset, and the same
            // handler fills both callback slots, so either kind of change triggers a refresh.
            GameManagers.Inventory.GetUserItems().AddItemCallbacks(currencyItem.GetType(), _OnItemAmountModified, _OnItemAmountModified);
        }

        private void OnDestroy()
        {
            // The removal is skipped when the inventory manager no longer exists.
            if(GameManagers.Inventory)
                GameManagers.Inventory.GetUserItems().RemoveItemCallbacks(currencyItem.GetType(), _OnItemAmountModified, _OnItemAmountModified);
        }

        public void Refresh()
        {
            _amount = 0;
            Item gems = GameManagers.Inventory.GetUserItems().GetItem(currencyItem);
            // If the user inventory has no stored item for this currency, the user holds none and
            // the label shows 0.
            if(gems != null)
            {
                _amount = gems.count;
            }
            textAmount.text = _amount.ToString();
        }

        private void _OnItemAmountModified(Item item, int quantity)
        {
            Refresh();
        }
    }
}
