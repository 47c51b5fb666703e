/*
 * Splash sequence: the logo starts transparent, fades to opaque over one second, then back to
 * transparent over another second. When the second fade completes, m_NextScene starts loading
 * asynchronously.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class LoadScene : MonoBehaviour
{
    public Image m_LogoImage;
    public string m_NextScene;

    private void Awake()
    {
        // Alpha is zeroed in Awake so the logo is hidden before the tween starts in Start.
        m_LogoImage.color = new Color(m_LogoImage.color.r, m_LogoImage.color.g, m_LogoImage.color.b, 0);
    }
    void Start()
    {
        m_LogoImage.DOColor(new Color(m_LogoImage.color.r, m_LogoImage.color.g, m_LogoImage.color.b, 1), 1)
            .OnComplete(() => {
                m_LogoImage.DOColor(new Color(m_LogoImage.color.r, m_LogoImage.color.g, m_LogoImage.color.b, 0), 1)
                    .OnComplete(()=> {
                        SceneManager.LoadSceneAsync(m_NextScene);
                    });
            });       
    }
}
