/*
 * Grass stage view whose destroy anim shrinks it to zero over 0.3 s alongside the change-stage
 * particles, ending when they finish. ResetView puts the scale back to one and turns the particles
 * off.
 */
using System.Collections;

using DG.Tweening;

using UnityEngine;

public class M3_StageGrassView : M3_StageView {
     public override void ResetView() {
          base.ResetView();
          transform.localScale = Vector3.one;
          M3_Utils.M3_Helpers.SetParticlesActive(m_changeStageFX, false);
     }

     protected override IEnumerator StandardDestroyAnim() {
          M3_Utils.M3_Helpers.SetParticlesActive(m_changeStageFX, true);
          M3_LowPriorityAudio.TryPlayOnce(m_changeStageSound);

          transform.DOScale(0, 0.3f);

          yield return M3_Utils.M3_Helpers.WaitForParticlesComplete(m_changeStageFX);
     }
}
