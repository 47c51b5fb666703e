/*
 * Lets the player pick, buy or reselect a variant of one decoration while the camera is held on
 * it. WindowBeforeOpen finds the meta camera, takes the decoration's position from the camera's
 * decoration view as the camera target, and binds the selection view to the context decoration.
 * The opening animation pins the camera to that target and zooms and moves to it unless the window
 * came from the metamap. Highlighting a variant refreshes the confirm button and plays the pick
 * sound. Confirm or discard then act on the view's object and close the window, and closing lifts
 * the camera restriction.
 */
using System;
using System.Collections;
using System.Linq;
using AM;
using AM.AudioSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using DG.Tweening;
using MetaModel;
using Sirenix.OdinInspector;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using Unity.Linq;
using Utils;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Story/MetaWindow_DecorationSelection.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Story/MetaWindow_DecorationSelection.unity")]
public class MetaWindow_DecorationSelection : LandaBexWindow
{
    [Header("Decoration selection properties")] 
    
    [SerializeField] private Button m_confirmationButton;
    [SerializeField] private Button m_discardButton;
    [SerializeField] private AudioSample m_pickSound;
        
    [SerializeField, Required, InlineEditor(InlineEditorObjectFieldModes.Hidden)]
    private MetaCameraProfile m_cameraProfile;

    private MetaDecorationWithVariantsSelectionView m_decorationView;
    private MetaCamera m_camera;
    private MetaCameraController m_cameraController;
    private Vector3 m_cameraTarget;
    

    public override IEnumerator WindowBeforeOpen()
    {
        // FirstOrDefault yields null when no MetaCamera exists; the target is then not set and
        // keeps whatever value the field already holds, which is zero on the first open.
        m_camera = Singleton<MetaManager>.EarlyInstance.FindObjects<MetaCamera>().FirstOrDefault();
        m_cameraController = MetaCameraController.Instance;

        // The context decoration keys both the camera's position lookup and the selection view, so
        // both show the same object.
        if (context is DecorationSelectionContext ctx)
        {
            if (m_camera != null)
            {
                m_cameraTarget = m_camera.DecorationsView[ctx.Decoration];
            }

            m_decorationView = gameObject.Descendants().OfComponent<MetaDecorationWithVariantsSelectionView>()
                .FirstOrDefault();

            m_decorationView.SetObject(ctx.Decoration, false);
            // Each highlight change calls OnDecorationViewChanged, which toggles the confirm
            // button and plays the pick sound.
            m_decorationView.OnVariantHighlighted.AddListener(OnDecorationViewChanged);
        }
        
        yield break;
    }
    
    public override IEnumerator WindowOpeningAnim()
    {
        return UniTask.ToCoroutine(async () =>
        {
            // A zero-size Bounds at the target confines the camera to that single point until
            // OnWindowClosed calls StopRestrictingMovement.
            m_cameraController.RestrictMovement(new Bounds(m_cameraTarget, Vector3.zero));

            // The slide objects are hidden first, so the base opening animation starts from a
            // hidden state.
            foreach (var obj in SlideAnimationObjects)
            {
                obj.SetVisible(false, false);
            }
            
            
            // From the metamap only the base animation runs; otherwise the zoom and move run
            // alongside it, and the coroutine ends when all three have finished.
            if (context is DecorationSelectionContext ctx1 && ctx1.OpenedFromMetamap)
            {
                await base.WindowOpeningAnim();
            }
            else
            {
                await UniTask.WhenAll(base.WindowOpeningAnim().ToUniTask(),
                    m_cameraController.ZoomTo(m_cameraProfile.ZoomProfile),
                    m_cameraController.MoveTo(m_cameraTarget, m_cameraProfile.MoveProfile));
            }
        });
    }

    public override void OnWindowOpening()
    {
        base.OnWindowOpening();

        // The null-conditional operator skips a button that is not assigned in the prefab.
        m_confirmationButton?.onClick.AddListener(OnConfirm);
        m_discardButton?.onClick.AddListener(OnDiscard);
        UpdateView();
    }

    public override void OnWindowOpened()
    {
        base.OnWindowOpened();
        
        var canvases = GetComponentsInChildren<Canvas>(true);
        if (canvases == null)
        {
            return;
        }

        foreach (var canvas in canvases)
        {
            canvas.enabled = true;
        }
    }

    public override void OnWindowClosed()
    {
        m_cameraController.StopRestrictingMovement();
    }

    private void OnDecorationViewChanged()
    {
        UpdateView();
        AudioManager.PlayOnce(m_pickSound);
    }

    private void SelectHighlightedVariant()
    {
        m_decorationView.GetObject().SelectVariant();
    }

    /// <summary>
    /// Nothing is bought or selected when no variant is highlighted or the highlighted one is
    /// already selected, but the window still closes. Otherwise the order is: with nothing bought
    /// yet, the first pick is free; an owned variant is just selected; a variant is bought when
    /// ClaimCost fits the resource count (cost 50 with 50 held buys it, with 49 held it does not);
    /// anything else opens the shop.
    /// </summary>
    private void OnConfirm()
    {
        var obj = m_decorationView.GetObject();
        bool anyVariantBought = obj.AnyVariantBought;
        
        if (obj.HighlightedVariant != null && obj.HighlightedVariant != obj.SelectedVariant)
        {
            if (!anyVariantBought)
            {
                SelectVariantFirstTimeForFree();
            } 
            else if (obj.HighlightedVariant.EverPurchased)
            {
                SelectHighlightedVariant();
            }
            else if (obj.HighlightedVariant.EverPurchased ||
                     obj.HighlightedVariant.ClaimCost <= obj.HighlightedVariant.CostResource.Count)
            {
                PurchaseAndSelectVariant();
            }
            else
            {
                OpenShop();
            }
        }

        // This runs on every branch, including right after the shop window was opened.
        this.CloseWindow();
    }

    private void SelectVariantFirstTimeForFree()
    {
        // Flagging the variant as purchased without spending means later confirms on it take the
        // EverPurchased branch.
        m_decorationView.GetObject().HighlightedVariant.EverPurchased = true;
        SelectHighlightedVariant();
    }

    private void PurchaseAndSelectVariant()
    {
        var obj = m_decorationView.GetObject();
        // One unit is purchased through ProductsController before the variant is selected.
        Singleton<ProductsController>.EarlyInstance.Purchase(obj.HighlightedVariant, 1);
        SelectHighlightedVariant();
    }

    private void OpenShop()
    {
        // Without an initialized WindowManager the shop is not opened, and the window just closes.
        if (Singleton<WindowManager>.Initialized)
        {
            Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_Shop>();
        }
    }
    
    private void OnDiscard()
    {
        m_decorationView.GetObject().CancelVariantSelection();
        this.CloseWindow();
    }

    private void UpdateView()
    {
        // The confirm button is shown only while the view has a highlighted variant.
        Helpers.SetActive(m_confirmationButton.gameObject, m_decorationView.GetObject().HighlightedVariant != null);
    }
}
