/*
 * Exposes a serialized button for other code to wire up.
 */
using UnityEngine;
using UnityEngine.UI;

public class MetaSpecialOfferHUDPrefab : MonoBehaviour
{
    [SerializeField]
    private Button m_button;
    
    public Button Button => m_button;
}
