/*
 * Shows one NPC dragon with its name and description, lets the player rename it, and lets the
 * player switch its skins. The context class carries the dragon and a metamap flag. Opening binds
 * the skin collection view, fills the labels, marks the dragon as collected and seen, and starts
 * loading its preview prefab. Only after the preview loads does the window subscribe to skin
 * highlights. Each highlight then sets the preview's animation skin and stores the skin as
 * selected. The rename window refreshes the name label when it finishes, and closing releases the
 * preview instance.
 */
using System.Collections;
using System.Linq;
using AM;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using LazyUtils;
using Sirenix.Utilities;
using TMPro;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class NPCSkinSelectionContext
{
    public MetaModel.MetaNPCDragon NPC { get; set; }
    public bool FromMetamap { get; set; }

    /// <summary>
    /// FromMetamap defaults to false and is not read by this window.
    /// </summary>
    public NPCSkinSelectionContext(MetaModel.MetaNPCDragon npc, bool fromMetamap = false)
    {
        NPC = npc;
        FromMetamap = fromMetamap;
    }
}

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Story/MetaWindow_DragonPresentation.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Story/MetaWindow_DragonPresentation.unity")]
public class MetaWindow_DragonPresentation : LandaBexWindow
{
    [Header("Dragon presentation properties")] 
    [SerializeField] private GameObject m_dragonParent;
    [SerializeField] private TextMeshProUGUI m_dragonDescription;
    [SerializeField] private TextMeshProUGUI m_dragonName;
    [SerializeField] private Button m_changeNameButton;
    [SerializeField] private Button m_dragonInteractButton;
    [SerializeField] private LocaleString m_nameObjectTitle;

    private MetaModel.MetaNPCDragon m_dragon;
    private MetaNPCSkinPreviewView m_dragonView;
    private AutoLazyPrefabInstance m_dragonInstance;
    private MetaNPCSkinCollectionView m_skinCollectionView;
    private NPCAnimationLogic m_previewAnimationController;


    public override void OnWindowOpening()
    {
        base.OnWindowOpening();
        
        // The direct cast throws if the context is another type; a null NPC leaves the window
        // without bindings, labels or listeners.
        m_dragon = ((NPCSkinSelectionContext) context).NPC;
        
        if (m_dragon == null)
        {
            return;
        }

        m_skinCollectionView = gameObject.Descendants().OfComponent<MetaNPCSkinCollectionView>().FirstOrDefault();
        m_skinCollectionView.SetObject(m_dragon, false);

        Helpers.AddListenerOnClick(m_changeNameButton, OpenNameWindow);
        Helpers.SetText(m_dragonDescription, m_dragon.Description);
        Helpers.SetText(m_dragonName, m_dragon.ObjectName);

        m_dragon.MyCollectionState = MetaModel.CollectionState.CollectedSeen;
        
        // Without a parent no preview loads, and since the highlight subscription happens in
        // ShowDragon, skin highlights then change nothing.
        if (m_dragonParent != null)
        {
            StartCoroutine(ShowDragon());
        }
    }

    public override void OnWindowClosing()
    {
        m_dragonInstance?.Release();
    }

    private IEnumerator ShowDragon()
    {
        // Yielding the new instance makes the coroutine wait on it, so Instance is read only after
        // the yield.
        yield return m_dragonInstance =
            new AutoLazyPrefabInstance(m_dragon.PreviewPrefab, m_dragonParent.transform);

        m_dragonView = m_dragonInstance.Instance.GetComponent<MetaNPCSkinPreviewView>();

        if (m_dragonView != null)
        {
            m_previewAnimationController = m_dragonView.GetComponent<NPCAnimationLogic>();
            
            if (m_dragonInteractButton != null)
            {
                m_dragonView.SetInteractButton(m_dragonInteractButton);
            }
        }

        // Highlights made before the preview has loaded are not handled.
        m_skinCollectionView.OnSkinHighlighted += OnSkinChanged;
        
        UpdateView();
    }

    private void OpenNameWindow()
    {
        // OnNamedAction rewrites the name label, because the label was filled once when the window
        // opened.
        var context = new NameObjectContext
        {
            NameObject = m_dragon,
            Title = m_nameObjectTitle,
            OnNamedAction = () => { Helpers.SetText(m_dragonName, m_dragon.ObjectName); }
        };

        Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_NameObject>(context);
    }

    /// <summary>
    /// The preview skin is updated before the highlighted skin is stored as selected.
    /// </summary>
    private void OnSkinChanged()
    {
        UpdateView();
        SelectHighlightedVariant();
    }

    private void SelectHighlightedVariant()
    {
        var dragon = m_skinCollectionView.GetObject();
        // SelectedSkin is written only when it differs from the highlighted skin.
        if (dragon.SelectedSkin != m_skinCollectionView.Highlighted)
        {
            dragon.SelectedSkin = m_skinCollectionView.Highlighted;
        }
    }

    private void UpdateView()
    {
        // The controller is null until the preview loads, or when the preview has no
        // NPCAnimationLogic.
        if (m_previewAnimationController != null)
        {
            m_previewAnimationController.Skin = m_skinCollectionView.Highlighted.SkinName;
        }
    }
}
