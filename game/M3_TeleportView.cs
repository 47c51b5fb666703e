/*
 * Teleport effect that finishes this component's tweens, plays particles and does a brief bouncing
 * scale pulse.
 */
using DG.Tweening;
using UnityEngine;

public class M3_TeleportView : MonoBehaviour
{
    [SerializeField] ParticleSystem m_particles;

    public Vector3 positionWithOffset;

    public void Animate()
    {
        DOTween.Kill(this, true);
        m_particles.Play();
    
        // Adds 0.15 x and 0.02 y scale over 0.1 s, then yoyos back, 0.2 s in total, and finally
        // snaps the scale to one.
        transform.DOBlendableScaleBy(new Vector3(0.15f, 0.02f, 0f), 0.1f).SetEase(Ease.InBounce).SetLoops(2, LoopType.Yoyo).OnComplete(() =>
        { transform.localScale = Vector3.one; });
    }
}
