/*
 * Cloud stage view that grows into place with a wobble and fade-in on creation, and shrinks away
 * on destroy or when flown to the HUD. ResetView returns it to full scale and full alpha with both
 * particle effects off.
 */
using System;
using System.Collections;

using DG.Tweening;

using UnityEngine;

public class M3_StageCloudView : M3_StageView {
     [SerializeField]
     private GameObject m_createFX;

     public override void ResetView() {
          base.ResetView();
          transform.localScale = Vector3.one;
          m_stageObjects[0].color = new Color(m_stageObjects[0].color.r, m_stageObjects[0].color.g,
               m_stageObjects[0].color.b, 1);
          M3_Utils.M3_Helpers.SetParticlesActive(m_changeStageFX, false);
          M3_Utils.M3_Helpers.SetParticlesActive(m_createFX, false);
     }

     /// <summary>
     /// The 0.1 s pause lets the particles start before the cloud drops to sorting order 0 and
     /// shrinks to zero over 0.2 s.
     /// </summary>
     protected override IEnumerator StandardDestroyAnim() {
          M3_Utils.M3_Helpers.SetParticlesActive(m_changeStageFX, true);
          M3_LowPriorityAudio.TryPlayOnce(m_changeStageSound);
          yield return new WaitForSeconds(0.1f);
          m_stageObjects[0].sortingOrder = 0;
          transform.DOScale(0, 0.2f).SetEase(Ease.InSine);
          yield return M3_Utils.M3_Helpers.WaitForParticlesComplete(m_changeStageFX);
     }

     /// <summary>
     /// Scales from zero through 1.2 x 0.8 and 0.9 x 1.1 to 1 x 1, taking 0.25 s per step, while
     /// alpha fades from 0 to 1 over 0.35 s. Sorting order is set to -1 while the create particles
     /// play, and the particles are turned off once they complete.
     /// </summary>
     private IEnumerator CreateCloudCoroutine() {
          transform.localScale = Vector3.zero;
          m_stageObjects[0].sortingOrder = 0;
          Sequence orbAnimSequence = DOTween.Sequence().SetEase(Ease.Linear).SetId(HashCode);
          orbAnimSequence.Append(transform.DOScaleX(1.2f, 0.25f)).Join(transform.DOScaleY(0.8f, 0.25f));
          orbAnimSequence.Append(transform.DOScaleX(0.9f, 0.25f)).Join(transform.DOScaleY(1.1f, 0.25f));
          orbAnimSequence.Append(transform.DOScaleX(1f, 0.25f)).Join(transform.DOScaleY(1f, 0.25f));

          m_stageObjects[0].color = new Color(m_stageObjects[0].color.r, m_stageObjects[0].color.g,
               m_stageObjects[0].color.b, 0);
          m_stageObjects[0].DOFade(1, 0.35f).SetId(HashCode);

          M3_Utils.M3_Helpers.SetParticlesActive(m_createFX, true);
          m_stageObjects[0].sortingOrder = -1;
          yield return M3_Utils.M3_Helpers.WaitForParticlesComplete(m_createFX);
          M3_Utils.M3_Helpers.SetParticlesActive(m_createFX, false);
     }

     /// <summary>
     /// Replaces the base OnCreate without calling it.
     /// </summary>
     public override void OnCreate() {
          StartCoroutine(CreateCloudCoroutine());
     }

     public override void FlyToHUD(Vector2 position, Action onEndAction) {
          StartCoroutine(WaitBeforeFlyToHUD(position, onEndAction));
     }

     /// <summary>
     /// The destroy anim is started but not awaited, so the HUD flight begins 0.15 s later while
     /// the cloud is still shrinking.
     /// </summary>
     private IEnumerator WaitBeforeFlyToHUD(Vector2 position, Action onEndAction) {
          StartCoroutine(StandardDestroyAnim());
          yield return new WaitForSeconds(.15f);
          base.FlyToHUD(position, onEndAction);
     }
}
