/*
 * A player description that also holds that player's Bolt connection.
 */
using UnityEngine;

namespace TalviNix
{
    public class PhotonPlayerDescription : PlayerDescription
    {
        public BoltConnection connection;
    }
}
