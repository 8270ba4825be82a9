/*
 * For the local player, sends the cursor's ground position to the effect side as a spawn request
 * when the gadget is usable.
 */
using UnityEngine;

namespace TalviNix
{
    public class BossGadget_HealTotem : BossGadget_Base
    {
        BossController _controller;
        /// <summary>
        /// One reused payload that carries the cursor's x and z; the height is not sent.
        /// </summary>
        AvatarItem.EffectParamsEventData _totemSpawnReqData = new AvatarItem.EffectParamsEventData(0, 2);

        public override void Setup(Avatar avatar)
        {
            base.Setup(avatar);
            _controller = BossController.instance;
        }
        public override void PlayAction(int actionId)
        {
            // This does not call the base PlayAction, so no start command is sent; the request
            // with command id 0 is the only one.
            if (!_avatar.IsLocalPlayer)
            {
                return;
            }
            if (CanBeUsed)
            {
                Vector3 position = _controller.Cursor.GetPosition();
                _totemSpawnReqData.data[0] = position.x;
                _totemSpawnReqData.data[1] = position.z;
                _totemSpawnReqData.commandId = 0;
                _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandId, id, _totemSpawnReqData);
            }
        }
    }
}
