using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TalviNix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Hosting;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TalviNix.Start
{
    /// <summary>
    /// The parts of the screens' prefabs (lobby, HUD, end of match and pause screens; see LobbyScreens.cs, Hud.cs and
    /// PauseMenus.cs): a screen or widget holds, under it, one object for each object field its code references (a
    /// child named after the field, holding the field's component: a text, an image, an animator, a camera, a
    /// widget's own parts in turn), and its buttons are children named as the player calls them, wired to the
    /// component's handler. Art (sprites, materials) stays blank.
    /// </summary>
    public static class Screens
    {
        private const BindingFlags c_fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// A prefab holding a menu of that type on a canvas (a fading menu's canvas group), its referenced parts filled
        /// (unless the caller makes them).
        /// </summary>
        public static T Menu<T>(string name = null, bool fill = true) where T : Component
        {
            GameObject prefab = SceneContent.Prefab(name ?? typeof(T).Name, typeof(Canvas), typeof(CanvasGroup), typeof(T));
            // A fading menu fades its own canvas group.
            if (typeof(T).GetField("canvasGroup") is FieldInfo fade && fade.FieldType == typeof(CanvasGroup))
                fade.SetValue(prefab.GetComponent<T>(), prefab.GetComponent<CanvasGroup>());
            return fill ? Fill(prefab.GetComponent<T>()) : prefab.GetComponent<T>();
        }

        /// <summary>A menu's prefab (as Menu) whose parts the caller makes, under the prefab's object.</summary>
        public static T Menu<T>(out GameObject prefab) where T : Component
        {
            T menu = Menu<T>(fill: false);
            prefab = menu.gameObject;
            return menu;
        }

        /// <summary>
        /// Gives each object field of the component that the prefab leaves empty a child object named after the field
        /// (with the field's component, whose own parts are filled in turn); collections left empty are empty.
        /// </summary>
        public static T Fill<T>(T component, int depth = 0) where T : Component
        {
            for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(c_fields))
                {
                    if (field.IsStatic || field.IsInitOnly || field.IsNotSerialized || field.IsDefined(typeof(HideInInspector), false)) continue;
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) continue;
                    Type type = field.FieldType;
                    object value = field.GetValue(component);
                    if (value is Object unityObject ? unityObject != null : value != null) continue;
                    if (type.IsArray) field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) field.SetValue(component, Activator.CreateInstance(type));
                    else if (type == typeof(AnimationCurve)) field.SetValue(component, AnimationCurve.Linear(0f, 0f, 1f, 1f));
                    else if (type == typeof(GameObject)) field.SetValue(component, SceneContent.Child(component.gameObject, field.Name));
                    else if (type == typeof(Transform) || type == typeof(RectTransform)) field.SetValue(component, SceneContent.Child(component.gameObject, field.Name).transform);
                    else if (typeof(Component).IsAssignableFrom(type) && !typeof(Menu).IsAssignableFrom(type) && _Concrete(type) != null)
                    {
                        // An animator's events reach the code through the receiver beside it.
                        // A localized text localizes the text beside it.
                        Type[] parts = type == typeof(Animator) ? new[] { type, typeof(AnimatorEventReceiver) }
                            : type == typeof(LocalizedText) ? new[] { typeof(TextMeshProUGUI), type } : new[] { _Concrete(type) };
                        Component part = SceneContent.Child(component.gameObject, field.Name, parts).GetComponent(_Concrete(type));
                        field.SetValue(component, part);
                        if (depth < 2 && part is MonoBehaviour && part.GetType().Namespace != null && part.GetType().Namespace.StartsWith("TalviNix")) Fill(part, depth + 1);
                    }
                }
            }
            return component;
        }

        /// <summary>The component type a field of that type holds in the prefab (a TMP text is a UI text).</summary>
        private static Type _Concrete(Type type)
        {
            if (type == typeof(TMP_Text)) return typeof(TextMeshProUGUI);
            if (type == typeof(Graphic) || type == typeof(MaskableGraphic)) return typeof(Image);
            if (type == typeof(Selectable)) return typeof(Button);
            return type.IsAbstract || type.IsInterface ? null : type;
        }

        /// <summary>
        /// A button of the screen, named as the player calls it, its click wired (as a prefab wires it: a persistent
        /// listener, which copies of the prefab keep) to the handler, a public method of a component of the prefab.
        /// </summary>
        public static Button Button(GameObject parent, string name, UnityAction handler)
        {
            var button = SceneContent.Child(parent, name, typeof(Image), typeof(Button)).GetComponent<Button>();
            UnityEventTools.AddPersistentListener(button.onClick, handler);
            return button;
        }

        /// <summary>A button wired to a handler taking an int, with that argument.</summary>
        public static Button Button(GameObject parent, string name, UnityAction<int> handler, int argument)
        {
            var button = SceneContent.Child(parent, name, typeof(Image), typeof(Button)).GetComponent<Button>();
            UnityEventTools.AddIntPersistentListener(button.onClick, handler, argument);
            return button;
        }

        /// <summary>The menu's back button (Back unless the screen names it otherwise), wired to the menu's back handler.</summary>
        public static Button Back(Menu menu, string name = "Back", GameObject parent = null)
            => Button(parent ?? menu.gameObject, name, menu.OnBackPressed);

        /// <summary>The button pressed by the system player's action too (the game's UIButton on it).</summary>
        public static UIButton SystemPress(Button button, string action)
        {
            var press = button.gameObject.AddComponent<UIButton>();
            press.submitAction = action;
            press.systemPlayer = true;
            return press;
        }

        /// <summary>A button the screen's own code wires (in its Awake or Start).</summary>
        public static Button Button(GameObject parent, string name)
            => SceneContent.Child(parent, name, typeof(Image), typeof(Button)).GetComponent<Button>();

        public static TextMeshProUGUI Text(GameObject parent, string name)
            => SceneContent.Child(parent, name, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();

        /// <summary>Art is blank: a 1x1 sprite where the game shows one.</summary>
        public static Sprite BlankSprite()
            => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

        /// <summary>A field the prefab holds that the component keeps private (serialized).</summary>
        public static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, c_fields);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
