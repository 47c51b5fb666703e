/*
 * Shows a looping loading animation on a purchase button while a purchase of one of the configured
 * products is in progress. On initialize it subscribes to the ProductsController purchase stream,
 * keeps only messages for the products behind m_iaps, and turns the animation on when a message's
 * state is Performed and off for any other state. While the animation is on, the listed buttons
 * cannot be pressed, the hide group is hidden and the loading text reveals its characters one by
 * one in a loop. The subscription ends with this view, and the tween is killed on finalize.
 */
using AM.MetaSystem;
using DG.Tweening;
using System.Linq;
using UniRx;
using UnityEngine;
using Utils;

public class MetaIAPPurchaseButtonHandlerView : MetaView
{
    [SerializeField] private LazyMetaObject[] m_iaps;
    [SerializeField] private float m_animationInterval = 0.5f;
    [SerializeField] private TMPro.TextMeshProUGUI m_buttonLoadingText;
    [SerializeField] private GameObject[] m_hideGroup;

    [SerializeField] private UnityEngine.UI.Button[] m_disableButtonGroup;

    private Sequence m_buttonAnimation;

    public override bool AcceptsObject(AM.MetaSystem.MetaObject value)
    {
        return true;
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();

        m_buttonLoadingText.SetActiveGameObject(false);

        // This is a lazy query, so MetaObject is read again each time a message is filtered; any
        // entry whose object is not a MetaIAPProduct becomes null.
        var products = m_iaps.Select(iap => iap.MetaObject as MetaModel.MetaIAPProduct);

        AM.Singleton<ProductsController>.Instance.OnPurchaseAsObservable()
            .Where(msg => products.Contains(msg.Product))
            .Subscribe(msg =>
            {
                SetLoadingAnimation(msg.State == PurchaseMessage.PurchaseState.Performed);
            })
            .AddTo(this);
    }

    private void SetLoadingAnimation(bool value)
    {
        if (m_buttonLoadingText == null)
            return;

        // Killing the running sequence first keeps repeated Performed messages from stacking
        // parallel loops.
        m_buttonAnimation?.Kill();

        if (value)
        {
            SetButtonsInteractable(false);

            m_hideGroup.SetActive(false);

            m_buttonLoadingText.SetActiveGameObject(true);

            // SetLoops(-1) repeats forever. For example, with the text "Loading" and a 0.5
            // interval, one more character appears every 0.5 s up to 7, and after 3.5 s the count
            // restarts at 1.
            m_buttonAnimation = DOTween.Sequence().SetLoops(-1);

            for (int i = 1; i <= m_buttonLoadingText.text.Length; i++)
            {
                // Each callback needs its own copy of the loop variable so it captures its own
                // count.
                var visibleCharacters = i;

                m_buttonAnimation.AppendInterval(m_animationInterval).AppendCallback(() =>
                {
                    m_buttonLoadingText.maxVisibleCharacters = visibleCharacters;
                });
            }
        }
        else
        {
            SetButtonsInteractable(true);

            m_hideGroup.SetActive(true);
            m_buttonLoadingText.SetActiveGameObject(false);
        }
    }

    private void SetButtonsInteractable(bool interactable)
    {
        foreach (var button in m_disableButtonGroup)
        {
            button.SetInteractable(interactable);
        }
    }

    protected override void OnFinalize()
    {
        m_buttonAnimation?.Kill();

        base.OnFinalize();
    }
}
