/*
 * Grass stage view with an extra rabbit object for each stage, shown alongside the stage sprite of
 * the same index. Its destroy anim shrinks the view to zero over 0.3 s alongside the change-stage
 * particles.
 */
using System.Collections;
using AM.AudioSystem;
using DG.Tweening;
using UnityEngine;
using Utils;

public class M3_StageRabbitGrassView : M3_StageView {
     [SerializeField]
     [Header("Rabbit")]
     private GameObject[] m_rabbitStageObjects;

     public override void ResetView() {
          base.ResetView();
          m_rabbitStageObjects.SetActive(false);
          transform.localScale = Vector3.one;
          M3_Utils.M3_Helpers.SetParticlesActive(m_changeStageFX, false);
     }

     /// <summary>
     /// All rabbit objects are hidden first. Then only the one at stageIndex is shown, and only if
     /// that index is within the array, so an index of -1 or one past the end leaves every rabbit
     /// hidden.
     /// </summary>
     public override void ShowStage(int stageIndex) {
          base.ShowStage(stageIndex);
          m_rabbitStageObjects.SetActive(false);
          if (stageIndex >= 0 && m_rabbitStageObjects != null && stageIndex < m_rabbitStageObjects.Length) {
               Utils.Helpers.SetActive(m_rabbitStageObjects[stageIndex], true);
          }
     }

     protected override IEnumerator StandardDestroyAnim() {
          M3_Utils.M3_Helpers.SetParticlesActive(m_changeStageFX, true);
          M3_LowPriorityAudio.TryPlayOnce(m_changeStageSound);

          transform.DOScale(0, 0.3f);

          yield return M3_Utils.M3_Helpers.WaitForParticlesComplete(m_changeStageFX);
     }
     public void PlayAnimationRabbitCreatedAnimation() {
     }
}
