/*
 * One selectable variant entry that shows the variant's name, icon, and a cost label or an
 * already-bought label. A click raises OnSelected with the variant, and the parent list decides
 * the highlight through SetHighlight. The entry only accepts variants from the Default collection.
 */
using System;
using AM.LazySystem;
using AM.MetaSystem;
using MetaModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class MetaVariantSelectionView : MetaView<MetaDecorationVariant>
{
    [Serializable]
    public class UnityEventMetaVariant : UnityEngine.Events.UnityEvent<MetaDecorationVariant>
    {
    }

    [Header("General")]
    [SerializeField] private GameObject[] m_highlight;
    
    [SerializeField] private LazyImage m_icon;
    [SerializeField] private Button m_selectionButton;

    [Header("Price Cloud")] [SerializeField]
    private GameObject m_priceCloud;
    
    [SerializeField] private TextMeshProUGUI m_variantName;
    
    [SerializeField] private TextMeshProUGUI m_costLabel;
    [SerializeField] private TextMeshProUGUI m_alreadyBoughtLabel;

    public override bool AcceptsObject(MetaObject value)
    {
        // Winter variants are rejected here; the winter subclass accepts only those.
        return value is MetaDecorationVariant variant && variant.Collection == MetaCollection.CollectionType.Default;
    }

    public UnityEventMetaVariant OnSelected;

    protected override void OnInitialize()
    {
        base.OnInitialize();

        Helpers.SetActive(m_highlight, false);
        Helpers.SetActive(m_priceCloud, false);
        
        m_selectionButton?.onClick.AddListener(OnInteract);
    }

    protected override void OnChanged()
    {
        base.OnChanged();

        if (GetObject() == null)
            return;

        UpdateView();
    }

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();
        
        // Clearing before adding keeps OnInteract registered once, even though OnInitialize also
        // added it. This also removes any other onClick listeners.
        m_selectionButton?.onClick.RemoveAllListeners();
        m_selectionButton?.onClick.AddListener(OnInteract);
        
        UpdateView();
    }

    public void SetHighlight(bool on, bool firstTimeSelecting)
    {
        Helpers.SetActive(m_highlight, on);
        // The price cloud shows only on the highlighted entry, and only once some variant has been
        // bought.
        Helpers.SetActive(m_priceCloud, !firstTimeSelecting & on);
    }

    private void OnInteract()
    {
        OnSelected?.Invoke(GetObject());
    }

    private void UpdateView()
    {
        var variant = GetObject();
        if (variant == null)
            return;

        // The cost label is shown until the variant has ever been purchased, and then the
        // already-bought label replaces it.
        Helpers.SetActive(m_costLabel?.gameObject, !variant.EverPurchased);
        Helpers.SetActive(m_alreadyBoughtLabel.gameObject, variant.EverPurchased);
        
        Helpers.SetText(m_variantName, variant.DisplayName);
        m_icon.sprite = variant.Icon;
    }
}
