/*
 * Lists the dragons allowed in the dragon selector, in collection order, with a progress bar,
 * arrow-driven horizontal scrolling and a staggered pop-in. Opening first waits until MetaManager
 * is initialized. OnWindowOpening then fills the container, wires the arrows, sets the progress,
 * scrolls to the left end and animates the container's children. The animation runs last so it
 * finds the items created by Assign.
 */
using System;
using System.Collections;
using System.Linq;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using DG.Tweening;
using Sirenix.Utilities;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Unity.Linq;
using Utils;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Story/MetaWindow_DragonsCollection.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Story/MetaWindow_DragonsCollection.unity")]
public partial class MetaWindow_DragonsCollection : LandaBexWindow
{
    [SerializeField] private MetaContainer m_dragonsContainer;

    [Header("Scroll Animation setup")]
    [SerializeField] private float m_scrollDuration = .8f;
    [SerializeField] private float m_scrollByArrowDuration = .4f;
    [SerializeField] private Ease m_scrollEase = Ease.Linear;
    [SerializeField, Range(0, .5f)] private float m_scrollArrowsHideOffset = 0.1f;

    [SerializeField] private RectTransform m_scrollContent;
    [SerializeField] private ScrollRect m_scrollRect;
    	
    [SerializeField] private Image m_leftScrollArrow;
    [SerializeField] private Image m_rightScrollArrow;
    [SerializeField] private Button m_leftArrowButton;
    [SerializeField] private Button m_rightArrowButton;
    
    [SerializeField] private SimpleProgressBar m_progressBar;

    [Header("Animation")]
    [SerializeField] private float m_showAnimInterval = 0.05f;
    [SerializeField] private float m_singleItemAnimDuration = 0.2f;
    [SerializeField] private Ease m_ease = Ease.OutBack;
    [SerializeField] private float m_scrollDelay;
    

    public override IEnumerator WindowBeforeOpen()
    {
        yield return base.WindowBeforeOpen();
        // The window does not continue opening until MetaManager reports that it is initialized.
        yield return Singleton<MetaManager>.WaitUntilInitialized();
    }

    public override void OnWindowOpening()
    {
        base.OnWindowOpening();
        
        RefreshDragonList();
        InitScrollArrows();
        InitCollectionProgressBar();
		
        // Every open resets the scroll to the left end, animated over m_scrollByArrowDuration.
        ScrollTo(0f);
        PlayShowAnimation();
    }

    private void RefreshDragonList()
    {
        // OrderBy is stable, so dragons with equal OrderInCollection keep their order from
        // DragonSelector.
        var npcs = DragonSelector.Instance.Dragons.Where(npc => npc.AllowedInDragonSelector)
            .OrderBy(npc => npc.OrderInCollection);

        m_dragonsContainer.Assign(npcs.ToList());
    }

    private void InitCollectionProgressBar()
    {
        m_progressBar.SetProgress(DragonSelector.Instance.GetDragonsCollectionProgress());
    }

    private void ScrollTo(float normPosition)
    {
        // DOComplete finishes any running tween on the scroll rect, so a new scroll does not fight
        // an older one.
        m_scrollRect.DOComplete();
        m_scrollRect.DOHorizontalNormalizedPos(normPosition, m_scrollByArrowDuration).SetEase(m_scrollEase);
    }

    /// <summary>
    /// The arrow buttons scroll to either end; each arrow shows only while the scroll position is
    /// more than m_scrollArrowsHideOffset away from its own end. Safe to call again: the listeners
    /// are replaced, not added twice.
    /// </summary>
    private void InitScrollArrows()
    {
        m_leftArrowButton.onClick.RemoveAllListeners();
        m_leftArrowButton.onClick.AddListener(() => ScrollTo(0f));
        m_rightArrowButton.onClick.RemoveAllListeners();
        m_rightArrowButton.onClick.AddListener(() => ScrollTo(1f));

        m_scrollRect.onValueChanged.RemoveListener(RefreshScrollArrows);
        m_scrollRect.onValueChanged.AddListener(RefreshScrollArrows);
        // onValueChanged fires only on changes, so the arrows are set once here for the current
        // position; the y value is ignored.
        RefreshScrollArrows(new Vector2(m_scrollRect.horizontalNormalizedPosition, 0f));
    }

    private void RefreshScrollArrows(Vector2 normalizedPosition)
    {
        // With offset 0.1, x = 0.05 hides the left arrow and shows the right one, and x = 0.95
        // shows the left arrow and hides the right one.
        Helpers.SetActiveGameObject(m_leftScrollArrow, normalizedPosition.x > m_scrollArrowsHideOffset);
        Helpers.SetActiveGameObject(m_rightScrollArrow, normalizedPosition.x < 1f - m_scrollArrowsHideOffset);
    }

    private Sequence PlayShowAnimation()
    {
        if (m_dragonsContainer == null)
        {
            return null;
        }
        
        var seq = DOTween.Sequence();
        float time = 0;
		
        var children = m_dragonsContainer.gameObject.Children().ToList();
        
        for (var i = 0; i < children.Count; i++)
        {
            // The time advances only on even indices, so items appear in pairs: with interval
            // 0.05, items 0 and 1 start at 0.05, and items 2 and 3 start at 0.1.
            if (i % 2 == 0)
            {
                time += m_showAnimInterval;
            }

            // From() makes each item grow from scale 0 to its current scale.
            seq.Insert(time, children[i].transform.DOScale(0, m_singleItemAnimDuration).From().SetEase(m_ease));

            var canvasGroup = children[i].GetComponent<CanvasGroup>();

            if (canvasGroup)
            {
                // Join puts the fade at the same start time as this item's scale tween, so both
                // run together.
                seq.Join(canvasGroup.DOFade(0, m_singleItemAnimDuration).From());
            }
        }

        return seq.Play();
    }
}
