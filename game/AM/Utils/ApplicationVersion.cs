/*
 * Writes Application.version into this object's TextMeshPro text once, in Awake.
 */
using TMPro;
using UnityEngine;

namespace AM.Utils
{
    [RequireComponent(typeof (TextMeshProUGUI))]
    public sealed class ApplicationVersion : MonoBehaviour
    {
        private void Awake() {
            GetComponent<TMP_Text>().text = Application.version;
        }
    }
}
