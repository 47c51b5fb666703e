/*
 * Ice stage view that fades out every sprite under its first stage object while growing to 1.25.
 * Its stage sprites are placed at a fixed local z. Its destroy anim and UI-layer handling act on
 * the whole child tree of the first stage object, not only that one sprite.
 */
using System.Collections;

using DG.Tweening;

using Unity.Linq;

using UnityEngine;

public class M3_StageIceView : M3_StageView {
     private const float DestroyAnimDuration = 0.25f;

     [SerializeField]
     private int m_overlayZLocalPosition = -1;

     /// <summary>
     /// The base reset may move sprites to their pivot; after it, each sprite's local z is
     /// overwritten with m_overlayZLocalPosition when pivot adjustment is on, while x and y are
     /// kept.
     /// </summary>
     public override void ResetView() {
          base.ResetView();

          foreach (SpriteRenderer stageObject in m_stageObjects) {
               stageObject.transform.localScale = Vector3.one;

               if (AdjustPositionToSpritePivot) {
                    Vector3 localPosition = stageObject.transform.localPosition;
                    localPosition.z = m_overlayZLocalPosition;
                    stageObject.transform.localPosition = localPosition;
               }
          }

          m_stageObjects[0].color = new Color(m_stageObjects[0].color.r, m_stageObjects[0].color.g,
               m_stageObjects[0].color.b, 1);
     }

     protected override IEnumerator StandardDestroyAnim() {
          M3_Utils.M3_Helpers.SetParticlesActive(m_changeStageFX, true);
          M3_LowPriorityAudio.TryPlayOnce(m_changeStageSound);

          transform.DOScale(1.25f, DestroyAnimDuration);

          var sprites = m_stageObjects[0].gameObject.ChildrenAndSelf().OfComponent<SpriteRenderer>();

          foreach (SpriteRenderer sprite in sprites) {
               sprite.DOFade(0, DestroyAnimDuration);
          }

          // Waiting the full fade time first means the anim lasts at least 0.25 s, even if the
          // particles finish sooner.
          yield return new WaitForSeconds(DestroyAnimDuration);
          yield return M3_Utils.M3_Helpers.WaitForParticlesComplete(m_changeStageFX);
     }

     /// <summary>
     /// Hands this view to the pool with the second argument set to true.
     /// </summary>
     public override void DestroyView() {
          M3_OrbPool.Instance.DestroyOrbView(this, true);
     }

     /// <summary>
     /// Moves every sprite under the first stage object to the UI layer, not only the active one.
     /// </summary>
     public override void SetUILayer() {
          var sprites = m_stageObjects[0].gameObject.ChildrenAndSelf().OfComponent<SpriteRenderer>();

          foreach (SpriteRenderer sprite in sprites) {
               M3_Utils.M3_Helpers.SetSpriteUILayer(sprite);
          }
     }
}
