/*
 * Pairs an avatar type with its chosen customization config, creating an empty config on demand
 * when none is held.
 */
using System;
using UnityEngine;

namespace TalviNix.Progression
{
    [Serializable]
    public struct CurrentCustomizationConfig
    {
        public CurrentCustomizationConfig(Int32 avatarType)
        {
            this.avatarType = avatarType;
            _config = new CustomizationConfig();
        }

        public Int32 avatarType;
        [SerializeField]CustomizationConfig _config;

        public CustomizationConfig Config
        {
            get
            {
                // A default struct has a null config; the getter fills in only the copy it runs
                // on.
                if (_config == null)
                {
                    _config = new CustomizationConfig();
                }
                return _config;
            }
            set => _config = value;
        }
    }
}
