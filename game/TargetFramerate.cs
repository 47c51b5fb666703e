/*
 * On start, turns off vSync so that Application.targetFrameRate, set from the serialized value,
 * takes effect.
 */
using UnityEngine;

public class TargetFramerate : MonoBehaviour
{
    
    [SerializeField]
    int m_targetFramerate = 30;
    
    void Start()
    {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = m_targetFramerate;
    }
}
