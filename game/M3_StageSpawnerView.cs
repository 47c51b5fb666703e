/*
 * Presents the spawner: punch-scale and particle feedback for stage changes, a larger punch when
 * orbs spawn, and a ray effect flying from the spawner to each target. Its timing values are
 * exposed so the orb can schedule spawns to match the ray animation.
 */
using AM.AudioSystem;
using AM.Extensions;
using M3_Utils;
using DG.Tweening;
using Spine.Unity;
using System.Collections;
using UnityEngine;
using Utils;

public class M3_StageSpawnerView : M3_StageView
{
    [Header("Aim Target Ray"), SerializeField]
    GameObject m_aimTargetFX;

    [SerializeField]
    AudioSample m_targetHitSound;

    [Header("Animation parameters"), SerializeField]
    float timeOffsetForRayAnim = 0.8f;

    [SerializeField]
    float changeStageScalePunchForce = 0.2f;

    [SerializeField]
    float changeStageScalePunchTime = 0.5f;

    [SerializeField]
    int changeStageScalePunchVibrato = 2;

    [SerializeField]
    float timeBetweenSpawns = 0.1f;

    public float TimeOffsetForRayAnim
    {
        get { return timeOffsetForRayAnim; }
    }

    public float TimeBetweenSpawns
    {
        get { return timeBetweenSpawns; }
    }

    public override void ResetView()
    {
        base.ResetView();
        M3_Helpers.SetParticlesActive(m_changeStageFX, false);
    }

    public void StartChangeStateAnim()
    {
        StartCoroutine(ChangeStateAnim());
    }

    private IEnumerator ChangeStateAnim()
    {
        // Killing tweens on the transform and resetting the scale first keeps overlapping punches
        // from leaving a drifted scale.
        DOTween.Kill(transform);
        transform.localScale = Vector3.one;

        M3_Helpers.SetParticlesActive(m_changeStageFX, true);

        M3_LowPriorityAudio.TryPlayOnce(m_changeStageSound);

        transform.DOPunchScale(Vector3.one * changeStageScalePunchForce, changeStageScalePunchTime,
            changeStageScalePunchVibrato);

        yield return M3_Helpers.WaitForParticlesComplete(m_changeStageFX);
    }

    public void SpawningOrbsAnim(TweenCallback action = null)
    {
        DOTween.Kill(transform);
        // Double force, duration and vibrato mark a spawn. The callback runs only when this tween
        // completes, so a later kill on the transform drops it.
        transform.DOPunchScale(Vector3.one * changeStageScalePunchForce * 2, changeStageScalePunchTime * 2,
            changeStageScalePunchVibrato * 2).OnComplete(action);
    }

    public void PaintTargetSFX(Vector2 position, float time)
    {
        StartCoroutine(PaintTargetSFXCoroutine(position, time));
    }
    
    IEnumerator PaintTargetSFXCoroutine(Vector2 position, float time)
    {
        yield return new WaitForSeconds(time);
        
        var rayAnim = Instantiate(m_aimTargetFX);
        rayAnim.transform.position = transform.position;
        var distance = new Vector2(position.x - rayAnim.transform.position.x, position.y - rayAnim.transform.position.y);

        // The ray rises verticalMove, then falls distance.y - verticalMove, so its net vertical
        // travel equals distance.y. For a target 50 units up, it rises 170 and falls 120; for a
        // target 80 units down, it rises 120 and falls 200.
        float verticalMove;
        if (distance.y > 0)
        {
            verticalMove = distance.y + 120;
        }
        else
        {
            verticalMove = 120;
        }

        Vector2 verticalMoveUp = new Vector2(0, verticalMove);
        Vector2 verticalFallMove = new Vector2(0, distance.y - verticalMove);
        Vector2 horizontalMove = new Vector2(distance.x, 0);
        // The 0.7 s horizontal move spans the 0.35 s rise plus the 0.35 s fall, and blendable
        // moves let the tweens add together.
        rayAnim.transform.DOBlendableMoveBy(horizontalMove, 0.7f).SetEase(Ease.Linear).SetId(HashCode);
        yield return rayAnim.transform.DOBlendableMoveBy(verticalMoveUp, 0.35f).SetEase(Ease.OutSine).SetId(HashCode).WaitForCompletion();
        rayAnim.transform.DOBlendableMoveBy(verticalFallMove, 0.35f).SetEase(Ease.InSine).SetId(HashCode);
        M3_LowPriorityAudio.TryPlayOnce(m_targetHitSound);

        rayAnim.gameObject.SetActive(true);

        // The instance is destroyed only after its particles finish.
        yield return M3_Helpers.WaitForParticlesComplete(rayAnim);
        rayAnim.DestroySelf();
    }
}
