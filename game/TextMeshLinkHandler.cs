/*
 * Opens the link ID of a clicked TextMeshPro link as a URL through Application.OpenURL.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TextMeshLinkHandler : MonoBehaviour, IPointerClickHandler {

    private TextMeshProUGUI m_textMeshPro;

 

    void Start () {
        m_textMeshPro = GetComponent<TextMeshProUGUI>();
    }

    public void OnPointerClick(PointerEventData eventData) {
        // Hit-testing uses the position where the press began; -1 means no link was under it.
        var linkIndex = TMP_TextUtilities.FindIntersectingLink(m_textMeshPro,
            eventData.pressPosition, eventData.pressEventCamera);
        
        if (linkIndex != -1) {
            var linkInfo = m_textMeshPro.textInfo.linkInfo[linkIndex];
            Application.OpenURL(linkInfo.GetLinkID());
        }
    } 
}  
