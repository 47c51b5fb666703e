/*
 * Shows an NPC dragon's skins in a container and tracks which one is highlighted, starting from
 * the dragon's selected skin. A skin view's highlight event sets the highlighted skin, refreshes
 * every skin view and raises OnSkinHighlighted. When the dragon changes, the container is emptied
 * and refilled.
 */
using System;
using System.Collections.Generic;
using AM.MetaSystem;
using AM.SaveSystem;
using MetaModel;
using UnityEngine;
using Unity.Linq;
using Sirenix.Utilities;

public class MetaNPCSkinCollectionView : MetaView<MetaNPCDragon>
{
    [Header("Meta Skin")]
    [SerializeField] private MetaContainer m_skinCollectionContainer;
    private MetaNPCSkin m_highlighted;
    public MetaNPCSkin Highlighted
    {
        get { return m_highlighted; }
        set { m_highlighted = value; }
    }
    
    public event Action OnSkinHighlighted;

    protected override void OnInitialize()
    {
        base.OnInitialize();
        AcquireSkins();
    }

    void AcquireSkins()
    {
        if (m_skinCollectionContainer != null && GetObject() != null)
        {
            m_skinCollectionContainer.Add(GetObject().Skins);

            m_skinCollectionContainer.gameObject
                .DescendantsAndSelf()
                .OfComponent<MetaNPCSkinView>()
                .ForEach(t => t.OnHighlighted += SkinHighlighted);
            // The highlight is set after the skin views exist, so their refreshes compare against
            // the dragon's selected skin.
            SetHighlight();
        }
    }

    void ReleaseSkins()
    {
        m_skinCollectionContainer.Clear();
    }

    void SkinHighlighted(MetaNPCSkin skin)
    {
        Highlighted = skin;
        (m_skinCollectionContainer.Contents as List<MetaContext>).ForEach(t=>t.GetView<MetaNPCSkinView>().UpdateView());
        OnSkinHighlighted?.Invoke();
    }
    protected override void OnObjectChanged()
    {   
        base.OnObjectChanged();
        // The container is emptied first, so the new dragon's skins replace the old ones instead
        // of being appended to them.
        ReleaseSkins();
        AcquireSkins();
        OnSkinHighlighted?.Invoke();
    }

    public void SetHighlight()
    {
        Highlighted = GetObject().SelectedSkin;
    }
}
