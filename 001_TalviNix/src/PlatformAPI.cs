using System;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    ///     Platform specific system services: start-up, system language and the on-screen keyboard.
    ///     The base class is the game without a platform client.
    /// </summary>
    public class PlatformAPI : MonoBehaviour
    {
        public enum KeyboardTextType
        {
            Normal,
            Numeric
        } // KeyboardTextType

        public enum KeyboardLineMode
        {
            Single
        } // KeyboardLineMode

        /// <summary>
        /// False in the base class: there is no platform client to start.
        /// </summary>
        virtual public bool Initialize()
        {
            return false;
        } // Initialize

        /// <summary>
        ///     Gets the system language, as a lowercase English name such as "english".
        /// </summary>
        virtual public string GetSystemLanguage()
        {
            return Application.systemLanguage.ToString().ToLowerInvariant();
        } // GetSystemLanguage

        /// <summary>
        /// Opens the platform keyboard; editEndedCallback gets whether the text was submitted, and
        /// the text. False means there is no platform keyboard and the caller uses its own field.
        /// </summary>
        virtual public bool ShowOnScreenKeyboard(KeyboardTextType textType, KeyboardLineMode mode, string desc, int maxCharacters, string existingText, Action<bool, string> editEndedCallback)
        {
            return false;
        } // ShowOnScreenKeyboard
    } // PlatformAPI
}
