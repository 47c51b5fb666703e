/*
 * Shows a list of integers as space-separated text, so [3, 1, 4] becomes "3 1 4".
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshPro))]
public class M3_MelonsPermissionView : MonoBehaviour
{
    TextMeshPro m_text;
    /// <summary>
    /// Looks up the component on first use and caches it.
    /// </summary>
    public TextMeshPro Text
    {
        get
        {
            if (m_text == null)
                m_text = GetComponent<TextMeshPro>();
            return m_text;
        }
    }

    public void SetPermissionsView(List<int> permissionsList)
    {
        string result = string.Join(" ", permissionsList);
        Text.text = result;
    }
}
