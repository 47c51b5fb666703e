/*
 * Shows a speed-up offer for a hatch quest and hands off to the egg hatching window when the
 * player buys. OnWindowOpening takes the quest from the window context and registers an object
 * listener on it, and OnWindowClosed removes that listener. Start wires the buy button and binds
 * the quest to the text view context. If no quest was set, Start logs an error and does neither.
 */
using UnityEngine;
using UnityEngine.UI;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;

[StaticPrefab("Assets/_Prefabs/MetaWindows/Story/MetaWindow_HatchSpeedUp.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Story/MetaWindow_HatchSpeedUp.unity")]
public class MetaWindow_HatchSpeedUp : LandaBexWindow
{
    [Header("Hatch speed up properties")]
    [SerializeField] private Button m_buyButton;
    [SerializeField] private MetaContext m_metaTextViewContext;

    private MetaModel.MetaHatchQuest m_hatchQuestContext;

    protected override void Start()
    {
        base.Start();

        if (m_hatchQuestContext == null)
        {
            Debug.LogErrorFormat("Level context not found in window: {0}", name);
            return;
        }

        m_buyButton?.onClick.AddListener(() => { Buy(); });
        
        m_metaTextViewContext.SetObject(m_hatchQuestContext, false);
    }

    public override void OnWindowOpening()
    {
        m_hatchQuestContext = (context as MetaHatchQuestContext).Quest;

        if (!m_hatchQuestContext)
        { 
            return;
        }
        MetaDispatcher.AddObjectListener(m_hatchQuestContext, OnTimeCountingFinish);
    }

    public override void OnWindowClosed()
    {
        base.OnWindowClosed();
        MetaDispatcher.RemObjectListener(m_hatchQuestContext, OnTimeCountingFinish);
    }

    private void OnTimeCountingFinish()
    {  
      
    }

    private void Buy()
    {
        // Closes this window first, then opens MetaWindow_HatchEgg with the same quest as its
        // context.
        CloseWindow();
        WindowManager.Instance.OpenWindow<MetaWindow_HatchEgg>(m_hatchQuestContext);
    }
}
