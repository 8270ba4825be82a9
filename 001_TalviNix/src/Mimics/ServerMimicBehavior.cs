/*
 * Holds editor-set configuration in a ScriptableObject asset: a hosting name, a game mode item,
 * player count bounds, a list of player behaviour assets, and server and couch tuning values. It
 * has no logic of its own.
 */
using System.Collections.Generic;
using TalviNix.Inventory;
using UnityEngine;

namespace TalviNix.Mimics
{
  [CreateAssetMenu(fileName = "ServerMimincBehavior", menuName = "TalviNix/Config/Game/Mimics/ServerMimic")]
  public class ServerMimicBehavior : ScriptableObject
  {
    public string               hostingName;
    public ItemInfo             gameMode;
    public int                  minPlayerCount;
    public int                  maxPlayerCount;

    [Header ("Player behaviour")]
    public List<PlayerMimicBehaviorBase> playerBehaviors;

    [Header ("Server behavior")]
    [Range(0f, 1f)]
    public float                spawnChance                       = 0.5f;
    public float                refreshAfterSeconds               = 10;
    public int                  aiLevel = 3;

    [Header ("Couch behavior")]
    public int                  maxNumberOfCustomizationItems     = 3;
    [Range(0f, 1f)]
    public float                customizationSpawnChance          = 0.5f;
    public float                customizationSpawnChanceDiminisher = 0.5f;
  }
}
