/*
 * Shows one match-3 task. Its icon is set when the task object changes, and each general change
 * toggles two groups of objects so that they reflect whether the task is fulfilled.
 */
using AM.MetaSystem;
using UnityEngine;
using UnityEngine.UI;
using Utils;

/// <summary>
/// Match-3 task view.
/// </summary>
public class MetaMatch3TaskView : MetaView<MetaMatch3Task>
{
    #region Meta
    [SerializeField] private GameObject[] m_fulfilledGroup;

    [SerializeField] private GameObject[] m_unfulfilledGroup;
    
    /// <summary>
    /// Image that shows the task icon.
    /// </summary>
    [Space(10)] public Image m_iconImage;
    #endregion

    //------------------------------------------------------------------------//
    // OVERRIDE METHODS                                                       // 
    //------------------------------------------------------------------------//
    protected override void OnInitialize()
    {
        base.OnInitialize();
    }

    protected override void OnObjectChanged()
    {
        MetaMatch3Task metaObject = GetObject();
        Helpers.SetImage(m_iconImage, metaObject.Icon);
    }

    protected override void OnChanged()
    {
        MetaMatch3Task metaObject = GetObject();
        // Fulfilled becomes true once the fulfilled count reaches the assigned count. For example,
        // 3 of 3 shows the fulfilled group, while 2 of 3 shows the unfulfilled one.
        Helpers.SetActive(m_fulfilledGroup, metaObject.Fulfilled);
        Helpers.SetActive(m_unfulfilledGroup, !metaObject.Fulfilled);
    }
}
