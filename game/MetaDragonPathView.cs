/*
 * Spawns the dragon's preview prefab under a parent each time the bound dragon changes, loading it
 * in a coroutine, applying the selected skin, enabling relative sorting and starting a looping
 * calm idle facing right. The happy, sad and tap methods play a one-shot animation and then queue
 * the idle loop, and they do nothing until the spawned preview's animation logic has been found.
 * CleanUp, also run on destroy, stops pending loads, destroys the instance and releases the loaded
 * asset.
 */
using System.Collections;
using AM.MetaSystem;
using LazyUtils;
using MetaModel;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// View that displays a dragon in the map
/// </summary>
public class MetaDragonPathView : MetaView<MetaNPCDragon>
{
    /// <summary>
    /// Place to instantiate the dragon
    /// </summary>
    [SerializeField] private Transform m_dragonParent = default;

    [SerializeField] private Button m_dragonTapButton = default;

    private AutoLazyPrefabLoader m_dragonLoader;
    private GameObject m_dragonInstance;
    private NPCAnimationLogic m_dragonAnimLogic;

    private void Start()
    {
        if(m_dragonTapButton != null)
            m_dragonTapButton.onClick.AddListener(PlayTapAnimation);
    }

    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();

        MetaNPCDragon metaNPCDragon = GetObject();

        StartCoroutine(ShowDragon(metaNPCDragon));

    }

    public void PlayHappyAnimation()
    {
        PlayAnimationAndQueueIdle("m3_happy");
    }

    public void PlaySadAnimation()
    {
        PlayAnimationAndQueueIdle("sad");
    }

    public void PlayTapAnimation()
    {
        PlayAnimationAndQueueIdle("tap");
    }

    private void PlayAnimationAndQueueIdle(string animationName)
    {
        if (m_dragonAnimLogic == null)
        {
            return;
        }

        m_dragonAnimLogic.PlayAnimation(animationName);
        // Queued as looping so the dragon returns to idle once the one-shot animation ends.
        m_dragonAnimLogic.QueueAnimation("idle_calm", true);
    }

    private IEnumerator ShowDragon(MetaNPCDragon dragon)
    {
        if (dragon == null || dragon.PreviewPrefab == null || m_dragonParent == null)
        {
            yield break;
        }

        // The loader is stored before the yield, so CleanUp can release it even if the coroutine
        // is stopped while still loading.
        yield return m_dragonLoader = new AutoLazyPrefabLoader(dragon.PreviewPrefab);

        m_dragonInstance = Instantiate(m_dragonLoader.Asset, m_dragonParent);

        MetaNPCSkinPreviewView previewView = m_dragonInstance.GetComponent<MetaNPCSkinPreviewView>();

        if (previewView == null)
        {
            yield break;
        }

        previewView.SetSkin(dragon.SelectedSkin);

        RelativeSortingOrder relativeSorting = previewView.GetComponent<RelativeSortingOrder>();

        if (relativeSorting != null)
        {
            relativeSorting.enabled = true;
        }

        m_dragonAnimLogic = previewView.GetComponent<NPCAnimationLogic>();

        if (m_dragonAnimLogic == null)
        {
            yield break;
        }

        // Stops whatever the prefab was playing before queueing the looping idle.
        m_dragonAnimLogic.StopAnimation();
        m_dragonAnimLogic.QueueAnimation("idle_calm", true);
        m_dragonAnimLogic.FaceUpdateMode = PossibleFaceOrientationType.Right;
    }

    public void CleanUp()
    {
        StopAllCoroutines();

        if (m_dragonInstance != null)
        {
            Destroy(m_dragonInstance);
            m_dragonInstance = null;
        }
        // The loader only exists once a load has started, hence the null check.
        m_dragonLoader?.Release();
    }

    private void OnDestroy()
    {
        CleanUp();
    }
}
