/*
 * Holds one friend entry's widgets and reports its slot index through OnInvite when the invite
 * button is clicked; InviteMenu adds the page offset to that index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class FriendPanel : MonoBehaviour
    {
        public Image avatarImage;
        public TMPro.TMP_Text personaName;
        public TMPro.TMP_Text status;
        [HideInInspector]
        public int index = 0;
        public System.Action<int> OnInvite;

        public void InviteClicked()
        {
           OnInvite?.Invoke(index);
        }
    }
}
