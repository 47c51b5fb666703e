using System;
using System.Threading;
using AM.AudioSystem;
using AM.MetaSystem;
using UniRx.Async;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class MetaMatch3BoardTaskView : MetaView<MetaMatch3Task>
{
    [SerializeField] private TextMeshProUGUI m_label;
    [SerializeField] private Image m_check;
    [SerializeField] private ParticleSystem m_taskDoneFX;
    [SerializeField] private AudioSample m_taskAchievedSound;

    public Image m_iconImage;
    
    private int m_taskAssignedCount;
    private int m_taskLeftCount;

    CancellationTokenSource m_m3EventSub;
    
    protected override void OnObjectChanged()
    {
        var task = GetObject();
        
        StartListenM3Events().Forget();
        
        Helpers.SetImage(m_iconImage, task.Icon);
        m_taskAssignedCount = task.AssignedCount;
        m_taskLeftCount = task.UnfulfilledCount;
        
        RefreshLabel();
        
        m_label.fontSharedMaterial = task.m_material;
    }

    protected override void OnChanged()
    {
        var task = GetObject();
        
        if (m_taskAssignedCount < task.AssignedCount)
        {
            m_taskLeftCount += task.AssignedCount - m_taskAssignedCount;
            m_taskAssignedCount = task.AssignedCount;
            
            RefreshLabel();
        }
    }

    protected override void OnObjectReset()
    {
        base.OnObjectReset();
        
        if (M3_EventSystem.Initialized)
        {
            M3_EventSystem.OnTaskFullfilled -= TaskFullfilled;
            M3_EventSystem.OnGameFinished -= M3GameFinished;
        }
        
        if(m_m3EventSub!=null){
            m_m3EventSub.Cancel();
            m_m3EventSub = null;
        }
    }

    private void OnDestroy() {
        if (M3_EventSystem.Initialized)
        {
            M3_EventSystem.OnTaskFullfilled -= TaskFullfilled;
            M3_EventSystem.OnGameFinished -= M3GameFinished;
        }
        
        if(m_m3EventSub!=null){
            m_m3EventSub.Cancel();
            m_m3EventSub = null;
        }
    }

    void TaskFullfilled(MetaMatch3TaskType taskType, Action<Vector2, Action> callback)
    {
        var task = GetObject();

        if (task == null || taskType != task.TaskType)
        {
            return;
        }

        if(callback!=null)
            callback((Vector2)m_iconImage.transform.position, IncFullfilledTaskCount);
        else
            IncFullfilledTaskCount();
    }

    void IncFullfilledTaskCount()
    {
        m_taskLeftCount--;

        RefreshLabel();

        if (m_taskLeftCount == 0)
        {
            AudioManager.PlayOnce(m_taskAchievedSound);

            m_taskDoneFX.Play();

            m_check.rectTransform.DOPunchScale(new Vector3(3, 3, 1), 0.3f, 1, 0f);
            m_check.DOFade(1f, 0.1f);
            
            Helpers.SetActive(m_label.gameObject, false);
        }
    }

    void RefreshLabel()
    {
        Helpers.SetText(m_label, m_taskLeftCount.ToString());
    }

    private void M3GameFinished(bool win, bool finalCascade)
    {
        if (win & finalCascade)
        {
            transform.DOScale(0, 0.5f).SetDelay(3.4f);
        }
    }

    public void Update()
    {
        // refresh array / dictionary indices on an inspector change in editor only
#if UNITY_EDITOR
        OnChanged();
#endif   
    }

    private async UniTaskVoid StartListenM3Events() {
        if(m_m3EventSub!=null) {
            return;
        }

        m_m3EventSub = new CancellationTokenSource();

        try {
            await UniTask.WaitUntil(()=>M3_EventSystem.Initialized, PlayerLoopTiming.Update, m_m3EventSub.Token);
            M3_EventSystem.OnTaskFullfilled -= TaskFullfilled;
            M3_EventSystem.OnGameFinished -= M3GameFinished;
            M3_EventSystem.OnTaskFullfilled += TaskFullfilled;
            M3_EventSystem.OnGameFinished += M3GameFinished;
            m_m3EventSub = null;
        }
        catch (OperationCanceledException) { }
    }
}
