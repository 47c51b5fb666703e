/*
 * Shows a piggy bank stage's power-up amount as text. The value is set once at initialization from
 * the first content entry whose value object is a power-up.
 */
using System.Linq;
using AM.MetaSystem;
using MetaModel;
using TMPro;
using UnityEngine;
using Utils;

/// <summary>
/// Meta piggy bank booster reward simple view
/// </summary>
public class MetaPiggyBankBoosterRewardSimpleView : MetaView<MetaPiggyBankStage>
{
    #region Meta
    
    [SerializeField] private TextMeshProUGUI m_countLabel;

    #endregion
    
    protected override void OnInitialize()
    {
        base.OnInitialize();
        MetaPiggyBankStage metaStage = GetObject();
        if (metaStage == null)
        {
            return;
        }
        MetaProductContent metaContent = metaStage.Content.FirstOrDefault(cont => cont.ValueObject is MetaPowerUp);
        if (metaContent == null)
        {
            return;
        }
        // For example, a Value of 3 shows "x3". When there is no stage or no power-up content, the
        // label is left untouched.
        Helpers.SetText(m_countLabel, $"x{metaContent.Value}");
    }
}
