/*
 * Fills a UI Image as a simulated progress bar. Roughly once per second it adds 0.06 while the
 * fill is at most 0.9, so it stops at no more than 0.96. It jumps to full once the static
 * m_IsLoadSucceed flag is set.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class FackLoading : MonoBehaviour
{
    public static  FackLoading ins;
    public Image m_ThisImage;
    public static bool m_IsLoadSucceed;
    public float m_Time;

    private void Awake()
    {
        ins = this;
        m_ThisImage = GetComponent<Image>();
        m_ThisImage.fillAmount = 0;
    }

    private void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so m_Time accumulates
        // physics time.
        m_Time += Time.deltaTime;
        if (m_IsLoadSucceed)
        {
            m_ThisImage.fillAmount = 1;
        }
        else
        {
            if (m_Time >= 1)
            {
                m_Time = 0;
                if (m_ThisImage.fillAmount <= 0.9f)
                {
                    m_ThisImage.fillAmount += 0.06f;
                }
            }
        }
    }
}
