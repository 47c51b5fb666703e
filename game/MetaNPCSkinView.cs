/*
 * Shows one NPC skin inside a skin collection: the locked or unlocked icon, and the selected or
 * deselected groups depending on whether the enclosing collection view highlights this skin.
 * Clicking an unlocked skin raises OnHighlighted for the collection view, while clicking a locked
 * one toggles a lock info timer. The collection view is found among the ancestors on initialize
 * and again on each object change.
 */
using System;
using System.Linq;
using AM.LazySystem;
using AM.MetaSystem;
using MetaModel;
using UnityEngine;
using UnityEngine.UI;
using Unity.Linq;

public class MetaNPCSkinView : MetaView<MetaNPCSkin>
{
    [Header("General")]
    [SerializeField] private GameObject[] m_selectedGroup;
    [SerializeField] private GameObject[] m_deselectedGroup;
    [SerializeField] private LazyImage m_icon;
    [SerializeField] private LazyImage m_iconLocked;
    [SerializeField] private Button m_selectionButton;
    [SerializeField] private Timer m_skinLockedInfoTimer;
    
    private MetaNPCSkinCollectionView m_skinCollectionView;

    public event Action<MetaNPCSkin> OnHighlighted;
    
    protected override void OnInitialize()
    {
        base.OnInitialize();

        if (m_selectionButton != null)
        {
            m_selectionButton.onClick.AddListener(OnInteract);
        }

        m_skinCollectionView = gameObject.Ancestors().OfComponent<MetaNPCSkinCollectionView>().FirstOrDefault();
    }

    protected override void OnChanged()
    {
        base.OnChanged();
        
        var skinGet = GetObject();
        
        if (skinGet == null)
        {
            return;
        }
        
        // Once the skin is unlocked, its collection state moves from Locked to CollectedSeen, so
        // this step runs only once per skin.
        if(!skinGet.Locked && skinGet.MyCollectionState == CollectionState.Locked)
        {
            skinGet.MyCollectionState = CollectionState.CollectedSeen;
        }

        Utils.Helpers.SetActive(m_icon.gameObject, !skinGet.Locked);
        Utils.Helpers.SetActive(m_iconLocked.gameObject, skinGet.Locked);
        UpdateView();
    }

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        if (m_selectionButton != null)
        {
            // Clearing runtime listeners before adding leaves exactly one OnInteract listener,
            // however many times the object changes.
            m_selectionButton.onClick.RemoveAllListeners();
            m_selectionButton.onClick.AddListener(OnInteract);
        }
        
        m_skinCollectionView = gameObject.Ancestors().OfComponent<MetaNPCSkinCollectionView>().FirstOrDefault();
    }

    private void OnInteract()
    {
        var skinGet = GetObject();
        
        if (skinGet == null)
        {
            return;
        }

        if (skinGet.Locked)
        {
            if (m_skinLockedInfoTimer != null)
            {
                // A second tap on a locked skin while its timer is running stops the timer.
                if (m_skinLockedInfoTimer.TimerWorking)
                {
                    m_skinLockedInfoTimer.StopTimer();
                }
                else
                {
                    // Otherwise every Timer under the parent is stopped, including those of
                    // sibling skin views, so only this skin's info timer runs.
                    var children = transform.parent.gameObject.GetComponentsInChildren<Timer>();

                    foreach (var child in children)
                    {
                        child.StopTimer();
                    }
                    
                    m_skinLockedInfoTimer.StartTimer();
                }
            }

            return;
        }
        
        OnHighlighted?.Invoke(skinGet);
    }
    
    public void UpdateView()
    {
        var skinGet = GetObject();
        
        if (skinGet == null)
        {
            return;
        }
        
        // This is a reference comparison with the collection's highlighted skin, so a collection
        // view must exist among the ancestors.
        bool isSelected = m_skinCollectionView.Highlighted == skinGet;
        Utils.Helpers.SetActive(m_selectedGroup, isSelected);
        Utils.Helpers.SetActive(m_deselectedGroup, !isSelected);
        
        // Only the icon for the current lock state is updated, and a missing sprite leaves the
        // previous one in place.
        if (skinGet.Locked)
        {
            if (m_iconLocked != null && skinGet.LockedIcon != null)
            {
                m_iconLocked.sprite = skinGet.LockedIcon;
            }
        }
        else
        {
            if (m_icon != null && skinGet.Icon != null)
            {
                m_icon.sprite = skinGet.Icon;
            }
        }
    }
}
