/*
 * Groups a window prefab's close and purchase buttons and two text fields, so other code can wire
 * clicks and set text. It holds no logic.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MetaSpecialOfferWindowPrefab : MonoBehaviour
{
    [SerializeField]
    private Button m_closeButton;
    
    [SerializeField]
    private Button m_purchaseButton;
    
    [SerializeField]
    private TextMeshProUGUI m_countdownText;
    
    [SerializeField]
    private TextMeshProUGUI m_additionalText;
    
    public Button CloseButton => m_closeButton;
    
    public Button PurchaseButton => m_purchaseButton;
    
    public TextMeshProUGUI CountdownText => m_countdownText;

    public TextMeshProUGUI AdditionalText => m_additionalText;
}
