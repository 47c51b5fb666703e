/*
 * Piggy bank stage: an IAP product loaded from the PiggyBankStages workbook that adds the power
 * gold capacity for the stage, annotated to require a value greater than 0.
 */
using AM.MetaSystem;
using AM.Workbook;
using MetaModel;
using Sirenix.OdinInspector;
using UnityEngine;

[WorkbookLoad("PiggyBankStages"), WorkbookAssetPath("PBS")]
public class MetaPiggyBankStage : MetaIAPProduct
{
	#region Meta
    [SerializeField]
    [ValidateCount(0, Operators.Greater, null, InfoMessageType.Error)]
    private int m_powerGoldCapacity;
    #endregion
    
    #region Properties
    public int PowerGoldCapacity => m_powerGoldCapacity;
    #endregion
}
