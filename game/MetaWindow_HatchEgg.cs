/*
 * Runs the egg-hatching flow for a hatch quest: opening pays and starts the quest and loads the
 * egg and the dragon preview under their parents. The crack button becomes clickable once the egg
 * has loaded. Each press plays a crack animation and its sound, and after the last crack the
 * button hides and the hatch timeline plays. When the timeline finishes, the name button appears.
 * The name window closes every window first, and naming or cancelling it hatches the dragon.
 * Closing releases both prefab instances.
 */
using System.Collections;
using AM;
using AM.AudioSystem;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.Utils;
using AM.WindowSystem;
using LazyUtils;
using MetaModel;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Utils;

public class MetaHatchQuestContext
{
    public MetaHatchQuest Quest;

    public MetaHatchQuestContext(MetaHatchQuest quest)
    {
        Quest = quest;
    }
}

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Story/MetaWindow_HatchEgg.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Story/MetaWindow_HatchEgg.unity")]
public class MetaWindow_HatchEgg : LandaBexWindow, IInputCancelPriorityHandler, IInputCancelHandler
{
    [Header("Hatch egg properties")]
    [SerializeField] private PlayableDirector m_hatchTimeline;
    [SerializeField] private GameObject m_dragonEggParent;
    [SerializeField] private GameObject m_dragonParent;
    [SerializeField] private Button m_crackEggButton;
    [SerializeField] private Button m_openNameWindowButton;
    [SerializeField] private LocaleString m_nameObjectTitle;
    [SerializeField] private AudioSample[] m_crackSounds;

    private MetaHatchQuest m_hatchQuest;
    private DragonEggData m_egg;
    private MetaNPCSkinPreviewView m_dragon;
    private AutoLazyPrefabInstance m_eggInstance;
    private AutoLazyPrefabInstance m_dragonInstance;

    /// <summary>
    /// Start sets the initial state: the crack button is visible but disabled until the egg loads,
    /// the name button is hidden, and the dragon parent is at zero scale, so the preview is
    /// invisible until its scale changes.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        if (m_crackEggButton)
        {
            m_crackEggButton.gameObject.SetActive(true);
            m_crackEggButton.interactable = false;
            m_crackEggButton.onClick.AddListener(CrackEgg);
        }

        if (m_openNameWindowButton)
        {
            m_openNameWindowButton.gameObject.SetActive(false);
            m_openNameWindowButton.onClick.AddListener(OpenNameWindow);
        }

        if (m_dragonParent)
        {
            m_dragonParent.transform.localScale = Vector3.zero;
        }
    }

    public override void OnWindowOpening()
    {
        base.OnWindowOpening();

        // The context is cast directly to MetaHatchQuest, and any other type throws.
        m_hatchQuest = (MetaHatchQuest) context;

        StartCoroutine(InstantiateEgg());
        StartCoroutine(InstantiateDragon());

        // Both coroutines have run up to their first yield before the quest is paid and started,
        // so this call does not wait for either load.
        m_hatchQuest.PayAndStart();
    }

    public override void OnWindowClosed()
    {
        base.OnWindowClosed();
        m_eggInstance?.Release();
        m_dragonInstance?.Release();
    }

    private IEnumerator InstantiateEgg()
    {
        // If the quest, dragon or egg prefab is missing, the crack button stays disabled.
        if (m_hatchQuest == null || m_hatchQuest.HatchedDragon == null || m_hatchQuest.HatchedDragon.EggPrefab == null)
        {
            yield break;
        }

        yield return m_eggInstance =
            new AutoLazyPrefabInstance(m_hatchQuest.HatchedDragon.EggPrefab, m_dragonEggParent.transform);

        m_egg = m_eggInstance.Instance.GetComponent<DragonEggData>();

        if (m_crackEggButton != null)
        {
            m_crackEggButton.interactable = true;    
        }
    }

    private IEnumerator InstantiateDragon()
    {
        if (m_hatchQuest == null || m_hatchQuest.HatchedDragon == null ||
            m_hatchQuest.HatchedDragon.PreviewPrefab == null)
        {
            yield break;
        }

        yield return m_dragonInstance =
            new AutoLazyPrefabInstance(m_hatchQuest.HatchedDragon.PreviewPrefab, m_dragonParent.transform);

        m_dragon = m_dragonInstance.Instance.GetComponent<MetaNPCSkinPreviewView>();
    }

    public void PlayHatchAnim()
    {
        // This does nothing until the preview has loaded or when the preview has no
        // NPCAnimationLogic; "idle" is queued to follow "hatch".
        if (m_dragon == null) return;
        
        var anim = m_dragon.GetComponent<NPCAnimationLogic>();
        anim?.PlayAnimation("hatch", false);
        anim?.QueueAnimation("idle", true);
    }
    
    private void CrackEgg()
    {
        // With no DragonEggData on the egg, a click skips the crack sequence and shows the name
        // button at once.
        if (m_egg == null)
        {
            HatchEgg();
            return;
        }

        // The returned value indexes m_crackSounds, so a value of 0 plays the first sound; null
        // plays no sound.
        var numCrack = m_egg.PlayCrackAnim();
        if (numCrack != null)
        {
            AudioManager.PlayOnce(m_crackSounds[numCrack.Value]);
        }

        // Hiding the button after the final crack stops further clicks from starting the timeline
        // again.
        if (m_egg.LastCrackAnimPlayed())
        {
            m_crackEggButton.gameObject.SetActive(false);
            StartCoroutine(InvokeHatchTimeline());
        }
    }

    private IEnumerator InvokeHatchTimeline()
    {
        if (m_hatchTimeline == null) yield break;
        
        if (!m_hatchTimeline.gameObject.activeSelf)
        {
            m_hatchTimeline.gameObject.SetActive(true);
        }

        m_hatchTimeline.Play();

        // WaitForSeconds uses scaled time, so the name button appears once the timeline's full
        // duration has passed.
        yield return new WaitForSeconds((float) m_hatchTimeline.duration);

        HatchEgg();
    }

    private void HatchEgg()
    {
        ShowNameButton();
    }

    private void OpenNameWindow()
    {
        var context = new NameObjectContext
        {
            NameObject = m_hatchQuest.HatchedDragon, 
            Title = m_nameObjectTitle,
            OnNamedAction = () => { m_hatchQuest.HatchDragon(); },
            OnCancelAction = () =>
            {
                // Cancelling the naming keeps the default name; both paths end in HatchDragon.
                m_hatchQuest.HatchedDragon.ObjectName = m_hatchQuest.HatchedDragon.DefaultName;
                m_hatchQuest.HatchDragon();
            }
        };

        // Every open window, including this one, is closed before the name window opens.
        Singleton<WindowManager>.Instance.CloseAllWindows();
        Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_NameObject>(context);
    }

    public void ShowNameButton()
    {
        if (m_openNameWindowButton != null)
        {
            m_openNameWindowButton.gameObject.SetActive(true);    
        }
    }

    /// <summary>
    /// Cancel input goes straight to the name window and reports the input as handled.
    /// </summary>
    public override bool OnCancel()
    {
        InvokeHatchTimeline();
        OpenNameWindow();

        return true;
    }
    
    public int GetCancelPriority()
    {
        // This fixed priority ranks the window against other cancel handlers.
        return 2;
    }
}
