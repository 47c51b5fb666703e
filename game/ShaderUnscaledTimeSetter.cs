/*
 * Each frame, writes Time.unscaledTime into a global shader float, on an object kept across scene
 * loads.
 */
using UnityEngine;

public class ShaderUnscaledTimeSetter : MonoBehaviour
{
    [SerializeField]
    private string m_unscaledVariableName = "_unscaledTime";

    private void Awake() {
        DontDestroyOnLoad(gameObject);
    }

    private void Update() {
        Shader.SetGlobalFloat(m_unscaledVariableName, Time.unscaledTime);
    }
}
