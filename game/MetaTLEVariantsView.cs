/*
 * Builds the winter event reward list. The container gets one linked element per stage reward
 * except the final stage, which is bound to a fixed bonus context placed first. All elements, plus
 * that context's variant and skin views, share one selection subject. Init must set the subject
 * before OnInitialize runs, because the subject is handed to every element there. OnFinalize
 * disposes it.
 */
using System.Collections.Generic;
using System.Linq;
using AM.MetaSystem;
using AM.Utils;
using MetaModel;
using Sirenix.OdinInspector;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

public class MetaTLEVariantsView : MetaView<MetaTLEWinterEvent>
{
    private const string DecorationTutorialButton = "WinterEventDecorationTutorialButton";

    [SerializeField]
    private MetaContainer m_container;

    [SerializeField]
    private ScrollRect m_scrollRect;

    [Required]
    [SerializeField]
    private MetaContext m_decorationWithBonus;

    private List<MetaDecorationVariantInteractView> m_views;

    private Subject<MetaWindow_TLEWinterEvent.SelectionCtx> m_onVariantInteraction;

    public void Init(Subject<MetaWindow_TLEWinterEvent.SelectionCtx> onVariantInteraction)
    {
        m_onVariantInteraction = onVariantInteraction;
    }

    protected override void OnInitialize()
    {
        var tle = GetObject<MetaTLEWinterEvent>();

        if (tle == null)
            return;

        // The final pair is handled separately below. For example, 5 rewards and 5 end values give
        // 4 list links for indices 0 to 3, and index 4 goes to the bonus context.
        int count = Mathf.Min(tle.StageRewards.Length, tle.ProgressStageEndValues.Length) - 1;

        var level_lines = new MetaLink[count];

        for (int i = 0; i < count; i++)
        {
            var item = tle.StageRewards[i];
            var stage_value = tle.ProgressStageEndValues[i];

            // Each link ties a reward to the LevelsWonInSeries value needed to reach that stage.
            var link = MetaLinkHelpers.CreateSingleMetaLink(item, MetaProperties.LevelsWonInSeries, stage_value);

            level_lines[i] = link;
        }

        // Each array's own last element is used here, not the pair at index count.
        var singleVariantLastStage = tle.StageRewards.Last();
        var singleVariantLastStageValue = tle.ProgressStageEndValues.Last();

        var link2 = MetaLinkHelpers.CreateSingleMetaLink(
            singleVariantLastStage,
            MetaProperties.LevelsWonInSeries,
            singleVariantLastStageValue);
        m_decorationWithBonus.SetLink(link2, false);
        m_decorationWithBonus.transform.SetAsFirstSibling();
        var decorationWithBonus = m_decorationWithBonus.GetComponent<MetaSkinBonusInteractView>();
        // The bonus context carries both a variant view and a skin view; both are initialized with
        // the same subject below.
        var decorationWithBonusView = m_decorationWithBonus.GetComponent<MetaDecorationVariantInteractView>();


        m_container.Add(level_lines);

        m_views = m_container
            .Contents
            .Select(ctx => ctx.gameObject.GetComponent<MetaDecorationVariantInteractView>()).ToList();
        // The bonus view is appended after the container contents, so the tutorial target below is
        // the first container element whenever one exists.
        m_views.Add(decorationWithBonusView);
        
        if (!tle.IsTutorialFinished)
        {
            var variantToRotate = m_views.FirstOrDefault();
            // Unity's bool conversion also guards against a missing component returned by
            // GetComponent.
            if (variantToRotate)
            {
                // The global name lets the tutorial locate this button; it is added only until the
                // tutorial is finished.
                variantToRotate.gameObject.AddComponent<NamedObject>().GlobalName = DecorationTutorialButton;
            }
        }

        foreach (var variantScreenView in m_views)
        {
            variantScreenView.Init(m_onVariantInteraction, m_scrollRect);
        }
        
        decorationWithBonus.Init(m_onVariantInteraction, m_scrollRect);

        if (m_scrollRect != null)
        {
            // Publishing an empty selection clears all highlights and tooltips. Because its
            // Variant is null, no element cancels a decoration's selection.
            m_scrollRect.OnBeginDragAsObservable().Subscribe(_ =>
            {
                // reset highlighting status when dragging

                m_onVariantInteraction.OnNext(new MetaWindow_TLEWinterEvent.SelectionCtx(null, null, false, false));
            }).AddTo(this);
        }
    }

    protected override void OnFinalize()
    {
        // Disposing ends every element's subscription; the null check covers Init never having
        // been called.
        m_onVariantInteraction?.Dispose();
    }
}
