/*
 * Makes the egg transform squash and hop in an endless loop, starting after Init is called. Init
 * starts a coroutine that builds one DOTween sequence for m_Egg. The sequence is stored so that
 * OnDestroy can kill it with the component. Its start is offset by a random delay between
 * m_delayMin and m_delayMax.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class DragonEggFoundOnMapInstance : MonoBehaviour
{
    [Header("Jumping egg")]
    [SerializeField]
    private Transform m_Egg;
    
    [SerializeField]
    private float m_delayMin = 2.5f;
    
    [SerializeField]
    private float m_delayMax = 3.5f;

    private Sequence m_eggAnimation;
    
    public void Init()
    {
        StartCoroutine(JumpEgg());
    }
    
    private IEnumerator JumpEgg()
    {
        float delay = Random.Range(m_delayMin, m_delayMax);
        
        // Each cycle is four 0.25 s steps, one second in all. The +20 and -20 relative Z moves
        // cancel out, and the last step returns the scale to 1, so repeated loops do not drift.
        m_eggAnimation = DOTween.Sequence()
            .Append(m_Egg.DOScaleX(1.08f, 0.25f))
            .Join(m_Egg.DOScaleY(0.92f, 0.25f))
            .Append(m_Egg.DOScaleX(0.92f, 0.25f))
            .Join(m_Egg.DOScaleY(1.08f, 0.25f))
            .Join(m_Egg.DOLocalMoveZ(20f, 0.25f).SetEase(Ease.OutQuad).SetRelative())
            .Append(m_Egg.DOScaleX(1.02f, 0.25f))
            .Join(m_Egg.DOScaleY(0.98f, 0.25f))
            .Join(m_Egg.DOLocalMoveZ(-20f, 0.25f).SetEase(Ease.InQuad).SetRelative())
            .Append(m_Egg.DOScaleX(1.0f, 0.25f))
            .Join(m_Egg.DOScaleY(1.0f, 0.25f))
            .SetDelay(delay)
            .SetLoops(-1)
            .Play();

        yield return m_eggAnimation.WaitForCompletion();
    }
    
    private void OnDestroy()
    {
        m_eggAnimation?.Kill();
    }
    
}
