using System;
using System.Collections.Generic;
using AM.MetaSystem;
using AM.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Utils
{
    /// <summary>
    /// Small UI and GameObject helpers shared by the views, windows and screens. Each setter leaves
    /// a missing (null) target alone, so optional inspector references need no check at the caller.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Opening tag of TextMesh Pro rich text in this colour, for example "&lt;color=#FF0000FF&gt;".
        /// </summary>
        public static string ColorTag(this Color color)
        {
            return "<color=#" + ColorUtility.ToHtmlStringRGBA(color) + ">";
        }

        /// <summary>
        /// True for an empty string or one made only of white space.
        /// </summary>
        public static bool IsEmptyOrWhitespace(this string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }

        /// <summary>
        /// Runs the action once for every element, in order.
        /// </summary>
        public static void Apply<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        public static void SetActive(GameObject gameObject, bool active)
        {
            if (gameObject != null)
            {
                gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Sets every object of the group; missing entries are skipped.
        /// </summary>
        public static void SetActive(this GameObject[] gameObjects, bool active)
        {
            if (gameObjects == null)
            {
                return;
            }

            foreach (var gameObject in gameObjects)
            {
                SetActive(gameObject, active);
            }
        }

        /// <summary>
        /// Activates or deactivates the GameObject that holds the component.
        /// </summary>
        public static void SetActiveGameObject(this Component component, bool active)
        {
            if (component != null)
            {
                component.gameObject.SetActive(active);
            }
        }

        public static void SetSpriteColor(this SpriteRenderer renderer, Color color)
        {
            if (renderer != null)
            {
                renderer.color = color;
            }
        }

        public static void SetEnabled(this Behaviour behaviour, bool enabled)
        {
            if (behaviour != null)
            {
                behaviour.enabled = enabled;
            }
        }

        public static void SetText(TMP_Text label, string text)
        {
            if (label != null)
            {
                label.text = text;
            }
        }

        public static void SetText(InputField inputField, string text)
        {
            if (inputField != null)
            {
                inputField.text = text;
            }
        }

        public static void SetImage(Image image, Sprite sprite)
        {
            if (image != null)
            {
                image.sprite = sprite;
            }
        }

        /// <summary>
        /// Sets the fill amount of a filled image, 0 to 1.
        /// </summary>
        public static void SetImageFill(Image image, float fill)
        {
            if (image != null)
            {
                image.fillAmount = fill;
            }
        }

        /// <summary>
        /// Sets whether the button takes clicks. With greyout the button's Greyout component, if it
        /// has one, shows it greyed out while it is not interactable.
        /// </summary>
        public static void SetInteractable(this Button button, bool interactable, bool greyout = true)
        {
            if (button == null)
            {
                return;
            }

            button.interactable = interactable;

            if (greyout)
            {
                var greyoutComponent = button.GetComponent<Greyout>();
                if (greyoutComponent != null)
                {
                    greyoutComponent.GreyedOut = !interactable;
                }
            }
        }

        /// <summary>
        /// Sets the toggle without calling its onValueChanged listeners, so a refresh from code is
        /// not taken for a tap of the player.
        /// </summary>
        public static void SetValue(this Toggle toggle, bool value)
        {
            if (toggle != null)
            {
                toggle.SetIsOnWithoutNotify(value);
            }
        }

        public static void AddListenerOnClick(this Button button, UnityAction action)
        {
            if (button != null)
            {
                button.onClick.AddListener(action);
            }
        }

        public static void SetMetaViewObject(MetaView view, MetaObject metaObject)
        {
            if (view != null)
            {
                view.SetMetaViewObject(metaObject);
            }
        }
    }
}
