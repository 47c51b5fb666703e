/*
 * Underlay stage view whose destroy anim grows it to 1.5 and fades the first stage sprite out over
 * 0.25 s while the change-stage particles play, ending when they finish. ResetView restores scale
 * one and full alpha and switches the particles off, so a reused view does not keep the faded,
 * grown look.
 */
using System.Collections;

using DG.Tweening;

using UnityEngine;

public class M3_StageUnderlayView : M3_StageView {
     public override void ResetView() {
          base.ResetView();
          transform.localScale = Vector3.one;
          m_stageObjects[0].color = new Color(m_stageObjects[0].color.r, m_stageObjects[0].color.g,
               m_stageObjects[0].color.b, 1);
          M3_Utils.M3_Helpers.SetParticlesActive(m_changeStageFX, false);
     }

     protected override IEnumerator StandardDestroyAnim() {
          M3_Utils.M3_Helpers.SetParticlesActive(m_changeStageFX, true);
          M3_LowPriorityAudio.TryPlayOnce(m_changeStageSound);

          transform.DOScale(1.5f, 0.25f);
          m_stageObjects[0].DOFade(0, 0.25f);

          yield return M3_Utils.M3_Helpers.WaitForParticlesComplete(m_changeStageFX);
     }
}
