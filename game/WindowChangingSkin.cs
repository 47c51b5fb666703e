/*
 * Swaps the look of a window between named skins. A ChangingSkinDefinition maps element ids to
 * sprites, prefabs and colors. WindowChangingSkin holds the skins, finds every skin element under
 * it, including inactive ones, and on Change passes the chosen definition to each element. Each
 * element looks up its own id and applies the result. An element enabled later pulls the current
 * skin from its nearest WindowChangingSkin ancestor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine.Events;

[System.Serializable]
public class ChangingSkinDefinition
{
    [System.Serializable]
    public class ElementDefinition
    {
        public string elementId;
    }

    [System.Serializable]
    public class SpriteDefinition : ElementDefinition
    {
        public Sprite image;
    }

    [System.Serializable]
    public class PrefabDefinition : ElementDefinition
    {
        public GameObject prefab;
    }

    [System.Serializable]
    public class ColorDefinition : ElementDefinition
    {
        public Color color;
    }

    public string id;

    public List<ColorDefinition> colors;

    public List<SpriteDefinition> images;

    public List<PrefabDefinition> prefabs;

    public Sprite GetSpriteById(string id)
    {
        // Returns the first entry with a matching id, or null when none matches.
        var result = images.Find(x => x.elementId == id);
        return result == null ? null : result.image;
    }

    public GameObject GetPrefabById(string id)
    {
        var result = prefabs.Find(x => x.elementId == id);
        return result == null ? null : result.prefab;
    }

    /// <summary>
    /// Unlike sprite and prefab lookups, a missing color id falls back to white, so color elements
    /// are always repainted.
    /// </summary>
    public Color GetColorById(string id)
    {
        var result = colors.Find(x => x.elementId == id);

        if (result != null)
        {
            return result.color;
        }
        else
        {
            return Color.white;
        }
    }
}

public class WindowChangingSkin : MonoBehaviour
{
    [SerializeField]
    private List<ChangingSkinDefinition> skins;

    /// <summary>
    /// Filled in Awake from all children, inactive ones included, and refilled by Refresh.
    /// </summary>
    private ChangingSkinElement[] elementsToChange;

    public string currentSkinName;

    public ChangingSkinDefinition currentSkin
    {
        get;
        private set;
    }

    [System.Serializable]
    public class SkinEvent : UnityEvent<ChangingSkinDefinition> { }

    public SkinEvent OnSkinChanged;

    /// <summary>
    /// Starts on the first skin, so the list needs at least one entry before Awake.
    /// </summary>
    private void Awake()
    {
        elementsToChange = GetComponentsInChildren<ChangingSkinElement>(true);

        currentSkin = skins[0];
        currentSkinName = skins[0].id;
    }

    /// <summary>
    /// An unknown skin name leaves the current skin and all elements unchanged.
    /// </summary>
    public void Change(string skinName)
    {
        var skin = skins.Find(x => x.id == skinName);
        if (skin == null)
        {
            return;
        }


        currentSkinName = skin.id;
        currentSkin = skin;

        foreach (var element in elementsToChange)
        {
            element.Change(currentSkin);
        }
    }

    /// <summary>
    /// Inspector button that re-collects the elements and reapplies the current skin, picking up
    /// elements added since Awake.
    /// </summary>
    [Button("Refresh current skin view")]
    private void Refresh()
    {
        elementsToChange = GetComponentsInChildren<ChangingSkinElement>(true);
        Change(currentSkinName);
    }
}

public abstract class ChangingSkinElement : MonoBehaviour
{
    public string elementId;

    public abstract void Change(ChangingSkinDefinition skin);

    /// <summary>
    /// Applies the current skin when enabled, so elements that were inactive during a skin change
    /// catch up.
    /// </summary>
    private void OnEnable()
    {
        var skinRoot = GetComponentInParent<WindowChangingSkin>();
        if (skinRoot != null && skinRoot.currentSkin != null)
        {
            Change(skinRoot.currentSkin);
        }
    }
}

[RequireComponent(typeof(Image))]
public class ChangingSkinImage : ChangingSkinElement
{
    private Image image;

    private void Awake()
    {
        image = GetComponent<Image>();
    }

    /// <summary>
    /// Fetches the Image lazily, since Change can run from OnEnable before this component's Awake.
    /// </summary>
    public override void Change(ChangingSkinDefinition skin)
    {
        if (image == null)
        {
            image = GetComponent<Image>();
        }

        // A missing sprite id keeps the current sprite.
        var newSprite = skin.GetSpriteById(elementId);

        if (newSprite != null)
        {
            image.sprite = newSprite;
        }
    }
}

/// <summary>
/// Replaces a child object with the skin's prefab, keeping its placement.
/// </summary>
public class ChangingSkinPrefab : ChangingSkinElement
{
    [SerializeField]
    private Transform changingElement;

    public override void Change(ChangingSkinDefinition skin)
    {
        var parent = changingElement.parent;

        var position = changingElement.transform.position;
        var rotation = changingElement.transform.rotation;
        var scale = changingElement.transform.localScale;

        // World position, rotation, local scale and sibling index are captured before destruction
        // and restored on the new instance, so the layout order is kept.
        var siblingIndex = changingElement.GetSiblingIndex();

        var newPrefab = skin.GetPrefabById(elementId);
        if (newPrefab != null)
        {
            // Destroyed immediately so the old object is gone before its replacement takes its
            // sibling slot.
            DestroyImmediate(changingElement.gameObject);

            var go = Instantiate(newPrefab, parent);
            go.transform.position = position;
            go.transform.rotation = rotation;
            go.transform.localScale = scale;

            go.transform.SetSiblingIndex(siblingIndex);

            // The new instance becomes the element to replace on the next skin change.
            this.changingElement = go.transform;
        }
    }
}

/// <summary>
/// Sets a color on a sibling component found by reflection, so any component with a writable color
/// property works.
/// </summary>
public class ChangingSkinColor : ChangingSkinElement
{
    private delegate void SetColorDelegate(Color c);

    /// <summary>
    /// Returns a setter for the first component on this object, other than this one, that has a
    /// writable public color property.
    /// </summary>
    private SetColorDelegate FindColor()
    {
        var components = GetComponents<MonoBehaviour>();
        foreach (var component in components)
        {
            if (component == null || component == this)
            {
                continue;
            }

            var type = component.GetType();
            var colorProperty = type.GetProperty("color");

            if (colorProperty != null && colorProperty.CanWrite)
            {
                return c => colorProperty.SetValue(component, c, null);
            }
        }

        return null;
    }

    private SetColorDelegate changeColor;

    /// <summary>
    /// The setter is looked up on first use and then reused.
    /// </summary>
    public override void Change(ChangingSkinDefinition skin)
    {
        if (changeColor == null)
        {
            changeColor = FindColor();
        }

        var color = skin.GetColorById(elementId);

        changeColor(color);
    }
}
