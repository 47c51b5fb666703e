using AM.MetaSystem;
using AM.Workbook;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// Meta match-3 task.
/// </summary>
[WorkbookLoad("Match3Tasks"), WorkbookAssetPath("Match3Task")]
public class MetaMatch3Task : MetaObject
{
	#region Meta
    [WorkbookAlias("TaskType")]
    public MetaMatch3TaskType m_taskType;
    
    [WorkbookAlias("Icon"), Required]
    public Sprite m_icon;

    [WorkbookAlias("Color")]
    public Color color;
    
    [WorkbookAlias("Material")]
    public Material m_material;
    #endregion 

    #region Properties
    /// <summary>
    /// Get task type
    /// </summary>
    public MetaMatch3TaskType TaskType => m_taskType;

    /// <summary>
    /// Get whether all tasks have been fulfilled.
    /// </summary>
    public bool Fulfilled => m_fulfilledCount >= m_assignedCount;

    /// <summary>
    /// Get or set assigned tasks count
    /// </summary>
    public int AssignedCount
    {
        get { return m_assignedCount; }
        set { m_assignedCount = value; }
    }

    /// <summary>
    /// Get count of unfulfilled tasks.
    /// </summary>
    public int UnfulfilledCount => m_assignedCount - m_fulfilledCount;

    /// <summary>
    /// Get or set fulfilled tasks count.
    /// </summary>
    public int FulfilledCount
    {
        get { return m_fulfilledCount; }
        set { m_fulfilledCount = value; }
    }
    
    /// <summary>
    /// Get fulfillment progress
    /// </summary>
    public float FulfilledPercentage => FulfilledCount / (float)AssignedCount;
    #endregion 

    #region Fields

    private int m_assignedCount;

    private int m_fulfilledCount;
    #endregion

    //------------------------------------------------------------------------//
    // MAIN METHODS                                                           //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Increments fulfilled tasks count
    /// </summary>
    public bool IncFulfilledCount()
    {
        // Caps fulfilled at assigned, so the return value tells the caller whether the increment
        // counted; e.g. with 3 assigned and 3 fulfilled it returns false and leaves the count at
        // 3.
        if (FulfilledCount >= AssignedCount)
        {
            return false;
        }
        
        ++FulfilledCount;
        return true;
    }

    /// <summary>
    /// Increments assigned tasks count.
    /// </summary>
    public void IncAssignedCount()
    {
        // Unbounded; assigning more after fulfillment makes the task unfulfilled again.
        ++AssignedCount;
    }

    /// <summary>
    /// Get task icon
    /// </summary>
    public Sprite Icon => m_icon;
}
