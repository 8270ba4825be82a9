/*
 * Asset describing a playable game mode: its mode assets, online, custom and multiplayer flags and
 * room slot layout; it creates ItemGameMode items.
 */
using UnityEngine;

namespace TalviNix.Inventory
{
    [CreateAssetMenu(fileName = "GameModeInfo", menuName = "TalviNix/Inventory/GameModeInfo")]
    public class GameModeInfo : ItemInfo
    {
        public GameModeAssets mode;

        public bool online;

        public bool custom;
        
        public bool multiplayer;

        public GameRoom.RoomSlotInfo[] roomSlotInfos;

        public override Item CreateItem()
        {
            return new ItemGameMode() { info = this };
        }
    }
}
