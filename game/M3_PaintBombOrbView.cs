/*
 * Drives the look of the paint bomb orb: a squash-and-stretch windup, aim rays that arc from the
 * bomb to target cells, and a delayed destroy. SpawnAimSFXAnim scales the anim anchor down to
 * zero, so ResetView restores its scale to one and clears the instant-match flag before reuse.
 * PaintTargetSFX can be called once per target, and each call starts its own ray coroutine. Tweens
 * are tagged with HashCode as their id.
 */
using System.Collections;

using AM.AudioSystem;

using DG.Tweening;

using UnityEngine;

public class M3_PaintBombOrbView : M3_SpecialOrbView {
     [Header("Aim Target Ray")]
     [SerializeField]
     private GameObject m_aimTargetFX;

     [SerializeField]
     private AudioSample m_targetHitSound;

     [Header("Orb Anim Anchors")]
     [SerializeField]
     private Transform m_animScaleTarget;

     [SerializeField]
     private AudioSample m_animSound;
     /// <summary>
     /// When true, the destroy anim skips its six-second wait; ResetView sets it back to false.
     /// </summary>
     public bool m_instantMatchWithColorBombAnim = false;

     public override void ResetView() {
          base.ResetView();
          m_instantMatchWithColorBombAnim = false;
          m_animScaleTarget.transform.localScale = Vector3.one;
     }

     protected override IEnumerator StandardDestroyAnim() {
          if (!m_instantMatchWithColorBombAnim) yield return new WaitForSeconds(6);

          yield return base.StandardDestroyAnim();
     }

     public void SpawnAimSFXAnim() {
          // Five steps run one after another, each pairing an X tween with a Y tween. It stretches
          // wide (1.3 x 0.7) over 0.75 s, snaps tall (0.9 x 1.2) over 0.2 s, holds that shape for
          // 0.55 s, pops to 1.25 over 0.1 s, then shrinks to zero over 0.1 s, 1.7 s in total.
          Sequence orbAnimSequence = DOTween.Sequence().SetEase(Ease.InOutSine).SetId(HashCode);
          orbAnimSequence.Append(m_animScaleTarget.DOScaleX(1.3f, 0.75f)).Join(m_animScaleTarget.DOScaleY(0.7f, 0.75f));
          orbAnimSequence.Append(m_animScaleTarget.DOScaleX(0.9f, 0.2f)).Join(m_animScaleTarget.DOScaleY(1.2f, 0.2f));
          orbAnimSequence.Append(m_animScaleTarget.DOScaleX(0.9f, 0.55f)).Join(m_animScaleTarget.DOScaleY(1.2f, 0.55f));
          orbAnimSequence.Append(m_animScaleTarget.DOScaleX(1.25f, 0.1f)).Join(m_animScaleTarget.DOScaleY(1.25f, 0.1f));
          orbAnimSequence.Append(m_animScaleTarget.DOScaleX(0f, 0.1f)).Join(m_animScaleTarget.DOScaleY(0f, 0.1f));

          M3_LowPriorityAudio.TryPlayOnce(m_animSound);
     }

     public void PaintTargetSFX(Vector2 position, float time) {
          StartCoroutine(PaintTargetSFXCoroutine(position, time));
     }

     /// <summary>
     /// The ray rises, then falls onto the target, while moving across at a linear rate for the
     /// whole 0.7 s. The rise is 120 units, plus the height gap if the target is above, so the ray
     /// always climbs over the target. Example: ray at y 0 and target at y 50 gives maxStep 170, so
     /// it rises 170 and falls 50 - 170 = -120, landing at y 50. A target at y -30 gives a 120 rise
     /// and a -150 fall.
     /// </summary>
     private IEnumerator PaintTargetSFXCoroutine(Vector2 position, float time) {
          yield return new WaitForSeconds(time);
          GameObject rayAnim = Object.Instantiate(m_aimTargetFX, transform);
          var vector = new Vector2(position.x - rayAnim.transform.position.x,
               position.y - rayAnim.transform.position.y);
          float maxStep;
          if (vector.y > 0) {
               maxStep = vector.y + 120f;
          } else {
               maxStep = 120f;
          }

          Vector2 moveUp = new Vector2(0, maxStep);
          Vector2 verticalFallMove = new Vector2(0, vector.y - maxStep);
          Vector2 moveAcross = new Vector2(vector.x, 0);
          rayAnim.transform.DOBlendableMoveBy(moveAcross, .7f).SetEase(Ease.Linear).SetId(HashCode);
          yield return rayAnim.transform.DOBlendableMoveBy(moveUp, .35f).SetEase(Ease.OutSine)
               .SetId(HashCode).WaitForCompletion();
          rayAnim.transform.DOBlendableMoveBy(verticalFallMove, .35f).SetEase(Ease.InSine)
               .SetId(HashCode);

          // The sound and activation happen when the fall starts, not when the ray lands; the ray
          // is destroyed once its particles finish.
          M3_LowPriorityAudio.TryPlayOnce(m_targetHitSound);
          Utils.Helpers.SetActive(rayAnim.gameObject, true);
          yield return M3_Utils.M3_Helpers.WaitForParticlesComplete(rayAnim);
          rayAnim.DestroySelf();
     }
}
