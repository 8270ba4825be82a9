/*
 * Holds a wheel Animator reference and exposes a public event carrying one int argument.
 */
using Rewired;
using TalviNix.UI;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TalviNix
{
    public class PanelWheel : MonoBehaviour
    {        
        [Header("References")]
        public Animator wheelAnim;

        public event Action<int> OnMouseSelectCallback;
    }
}
