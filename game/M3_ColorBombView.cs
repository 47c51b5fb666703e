/*
 * Plays the effects of a color bomb orb. The aim animation pulses, spins and shrinks the orb to
 * zero scale. Delayed ray effects fly from the orb to each target. A whole-board hit squashes and
 * shakes the orb, flashes a glow, plays particles and shakes the board. Most tweens share the id
 * HashCode. ResetView restores the scale, position, rotation and glow alpha that these animations
 * change. StandardDestroyAnim waits for the board particles before running the base destroy
 * animation.
 */
using System.Collections;
using AM.AudioSystem;
using DG.Tweening;
using M3_Utils;
using UnityEngine;
using Utils;

public class M3_ColorBombView : M3_SpecialOrbView
{
    [Header("Aim Target Ray")] [SerializeField]
    private GameObject m_aimTargetFX;

    [SerializeField] private AudioSample m_targetHitSound;

    [Header("Orb Anim Anchors")] [SerializeField]
    private Transform m_animScaleTarget;

    [SerializeField] private Transform m_animRotateTarget;
    [SerializeField] private AudioSample m_animSound;

    [Header("Destroy Whole Board")] [SerializeField]
    private SpriteRenderer m_destroyBoardGlow;

    [SerializeField] private GameObject m_destroyBoardFX;
    [SerializeField] private AudioSample m_destroyBoardSound;

    [Header("Booster Picked")]
    [SerializeField] private GameObject m_boosterFX;

    public override void ResetView()
    {
        base.ResetView();

        // The aim and hit animations end at scale 0 and move the scale anchor along X, so all
        // three transforms are reset here.
        m_animScaleTarget.transform.localScale = Vector3.one;
        m_animScaleTarget.transform.localPosition = Vector3.zero;
        m_animRotateTarget.transform.localRotation = Quaternion.identity;

        // Only the alpha is cleared; the glow keeps its RGB tint for the next fade in.
        m_destroyBoardGlow.color = new Color(m_destroyBoardGlow.color.r, m_destroyBoardGlow.color.g,
            m_destroyBoardGlow.color.b, 0);

        m_destroyBoardFX.SetParticlesActive(false);

        m_boosterFX.SetParticlesActive(false);
    }

    protected override IEnumerator StandardDestroyAnim()
    {
        // The base destroy animation starts only after the whole-board particles have finished.
        yield return m_destroyBoardFX.WaitForParticlesComplete();
        yield return base.StandardDestroyAnim();
    }

    public void SpawnAimSFXAnim()
    {
        BringToFront();

        // The scale steps take 0.2+0.2+0.35+0.5+0.35+0.15 = 1.75 s and end at 0. The spin starts
        // after 0.4 s and lasts 1.35 s, so it also ends at 1.75 s.
        var colorBombDoTween = DOTween.Sequence();
        colorBombDoTween.SetEase(Ease.InOutSine);
        colorBombDoTween.SetId(HashCode);
        colorBombDoTween.Append(m_animScaleTarget.DOScale(2f, 0.2f));
        colorBombDoTween.Append(m_animScaleTarget.DOScale(1.5f, 0.2f));
        colorBombDoTween.Append(m_animScaleTarget.DOScale(2f, 0.35f));
        colorBombDoTween.Append(m_animScaleTarget.DOScale(1.5f, 0.5f));
        colorBombDoTween.Append(m_animScaleTarget.DOScale(2f, 0.35f));
        colorBombDoTween.Append(m_animScaleTarget.DOScale(0f, 0.15f));

        // A z rotation of -1080 degrees is three full turns.
        m_animRotateTarget.DOLocalRotate(new Vector3(0, 0, -1080f), 1.35f).SetDelay(0.4f).SetEase(Ease.Linear)
            .SetId(HashCode);
        M3_LowPriorityAudio.TryPlayOnce(m_animSound);
    }

    public void AimTargetSFX(Vector2 position, float time)
    {
        // time is a delay in seconds before the ray is spawned.
        StartCoroutine(AimTargetSFXCoroutine(position, time));
    }

    private IEnumerator AimTargetSFXCoroutine(Vector2 position, float time)
    {
        yield return new WaitForSeconds(time);

        //initial values
        GameObject rayAnim = Instantiate(m_aimTargetFX, transform);
        // The ray spawns at the orb's world position, so dirVector runs from the orb to the target
        // in world units.
        Vector2 dirVector = new Vector2(position.x - rayAnim.transform.position.x,
            position.y - rayAnim.transform.position.y);
        // The side offset points away from the target, is pushed a further 240 in x and 120 in y,
        // is normalized, and is scaled to half the distance. For dir (100,0): (-100,0) becomes
        // (-340,120), which normalizes to about (-0.943,0.333) and then scales to (-47.1,16.6).
        Vector2 reverseDirVector = new Vector2(-dirVector.x, -dirVector.y);

        if (dirVector.x > 0)
        {
            reverseDirVector.x -= 240;
        }
        else
        {
            reverseDirVector.x += 240;
        }

        if (dirVector.y > 0)
        {
            reverseDirVector.y -= 120;
        }
        else
        {
            reverseDirVector.y += 120;
        }

        reverseDirVector.Normalize();
        reverseDirVector *= dirVector.magnitude * 0.5f;

        //tween animation
        rayAnim.transform.DOBlendableMoveBy(dirVector, 0.4f).SetEase(Ease.InSine).SetId(HashCode);
        // The yoyo moves out for 0.2 s and back for 0.2 s, a net zero. Because blendable moves add
        // together, the 0.4 s flight bows sideways but still lands on the target.
        rayAnim.transform.DOBlendableMoveBy(reverseDirVector, 0.2f).SetEase(Ease.OutSine).SetLoops(2, LoopType.Yoyo)
            .SetId(HashCode);
        M3_LowPriorityAudio.TryPlayOnce(m_targetHitSound);
        Helpers.SetActive(rayAnim.gameObject, true);
        yield return rayAnim.WaitForParticlesComplete();
        // The ray instance is removed only after its particles finish.
        rayAnim.DestroySelf();
    }

    public void HitWholeBoardSFX()
    {
        StartCoroutine(HitWholeBoardSFXCoroutine());
    }

    /// <summary>
    /// Runs exactly the same coroutine as HitWholeBoardSFX.
    /// </summary>
    public void HammerHitWholeBoardSFX()
    {
        StartCoroutine(HitWholeBoardSFXCoroutine());
    }

    private IEnumerator HitWholeBoardSFXCoroutine()
    {
        BringToFront();

        //initial values
        var colorBombDoTween = DOTween.Sequence();
        colorBombDoTween.SetEase(Ease.InOutSine);
        colorBombDoTween.SetId(HashCode);
        // The sequence squashes the orb, then shakes it along local X with amplitudes growing from
        // 1 to 5 before it settles at 0. It then squashes again, holds at 1.5 for 0.5 s, and pops
        // to 1.6 before shrinking to 0, about 2.5 s in all.
        colorBombDoTween.Append(m_animScaleTarget.DOScaleX(1.4f, 0.075f))
            .Join(m_animScaleTarget.DOScaleY(1.6f, 0.075f));
        colorBombDoTween.Append(m_animScaleTarget.DOScale(1.5f, 0.075f));
        colorBombDoTween.Append(m_animScaleTarget.DOScale(1.5f, 0.1f));
        colorBombDoTween.Append(m_animScaleTarget.DOLocalMoveX(1, 0.1f));
        colorBombDoTween.Append(m_animScaleTarget.DOLocalMoveX(-1, 0.1f));
        colorBombDoTween.Append(m_animScaleTarget.DOLocalMoveX(2, 0.1f));
        colorBombDoTween.Append(m_animScaleTarget.DOLocalMoveX(-2, 0.1f));
        colorBombDoTween.Append(m_animScaleTarget.DOLocalMoveX(3, 0.1f));
        colorBombDoTween.Append(m_animScaleTarget.DOLocalMoveX(-3, 0.1f));
        colorBombDoTween.Append(m_animScaleTarget.DOLocalMoveX(4, 0.1f));
        colorBombDoTween.Append(m_animScaleTarget.DOLocalMoveX(-4, 0.1f));
        colorBombDoTween.Append(m_animScaleTarget.DOLocalMoveX(5, 0.1f));
        colorBombDoTween.Append(m_animScaleTarget.DOLocalMoveX(0, 0.1f));
        colorBombDoTween.Append(m_animScaleTarget.DOScaleX(1.4f, 0.1f)).Join(m_animScaleTarget.DOScaleY(1.6f, 0.1f));
        colorBombDoTween.Append(m_animScaleTarget.DOScaleX(1.7f, 0.2f)).Join(m_animScaleTarget.DOScaleY(1.3f, 0.2f));
        colorBombDoTween.Append(m_animScaleTarget.DOScale(1.5f, 0.2f));
        colorBombDoTween.Append(m_animScaleTarget.DOScale(1.5f, 0.5f));
        colorBombDoTween.Append(m_animScaleTarget.DOScale(1.6f, 0.125f));
        colorBombDoTween.Append(m_animScaleTarget.DOScale(0, 0.125f));

        // After a 0.25 s delay the glow fades in over 1 s and out over 0.25 s. It ends at 1.5 s,
        // the same moment the board shakes.
        DOTween.Sequence().SetEase(Ease.Linear).SetDelay(0.25f).SetId(HashCode)
            .Append(m_destroyBoardGlow.DOFade(1, 1))
            .Append(m_destroyBoardGlow.DOFade(0, 0.25f));

        M3_LowPriorityAudio.TryPlayOnce(m_destroyBoardSound);
        m_destroyBoardFX.SetParticlesActive(true);

        yield return new WaitForSeconds(1.5f);
        M3_EventSystem.Instance.InvokeOnBoardShake();
        // The coroutine ends when the particles finish, which may be before the 2.5 s scale
        // sequence ends.
        yield return m_destroyBoardFX.WaitForParticlesComplete();
    }

    public override void OnCreate()
    {
        base.OnCreate();

        // The booster effect starts only for orbs created as powerups; ResetView turns it off
        // again.
        if (CreatedAsPowerup)
        {
            m_boosterFX.SetParticlesActive(true);
        }
    }
}
