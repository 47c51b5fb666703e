/*
 * Base view for multi-stage orbs that keeps one sprite per stage in m_stageObjects and shows at
 * most one at a time, chosen by m_currentStage. ResetView hides every stage sprite and sets the
 * stage to -1, so nothing shows until ShowStage is called. Subclasses add their own destroy anims
 * around these members.
 */
using System;
using System.Collections.Generic;
using AM.AudioSystem;

using UnityEngine;

public class M3_StageView : M3_OrbView {
     [SerializeField]
     protected List<SpriteRenderer> m_stageObjects = new List<SpriteRenderer>();

     [SerializeField]
     protected GameObject m_changeStageFX;

     [SerializeField]
     protected AudioSample m_changeStageSound;

     /// <summary>
     /// Returns null for any stage outside the list, including the -1 that ResetView sets.
     /// </summary>
     protected override SpriteRenderer ActiveSprite {
          get {
               if (m_currentStage < 0 || m_currentStage >= m_stageObjects.Count) return null;

               return m_stageObjects[m_currentStage];
          }
     }

     public bool IsFlyingToHUD { get; private set; }
     private int m_currentStage = -1;

     public override void ResetView() {
          base.ResetView();
          m_currentStage = -1;
          IsFlyingToHUD = false;

          foreach (SpriteRenderer sprite in m_stageObjects) {
               M3_Utils.M3_Helpers.SetSpriteDefaultLayer(sprite);
               sprite.transform.localScale = Vector2.one;
               sprite.transform.localRotation = Quaternion.identity;

               if (AdjustPositionToSpritePivot) {
                    M3_Utils.M3_Helpers.AdjustSpritePositionToPivot(sprite);
               }

               sprite.gameObject.SetActive(false);
          }

          M3_Utils.M3_Helpers.SetParticlesActive(m_changeStageFX, false);
     }

     /// <summary>
     /// The old sprite is read before m_currentStage changes. The change effect and sound play only
     /// when a stage was already showing, so the first ShowStage after a reset switches silently.
     /// Example: ResetView then ShowStage(0) just shows sprite 0; a following ShowStage(1) plays
     /// the effect, hides sprite 0 and shows sprite 1.
     /// </summary>
     public virtual void ShowStage(int stageIndex) {
          var oldActiveSprite = ActiveSprite;

          m_currentStage = stageIndex;
          var activeSprite = ActiveSprite;

          if (oldActiveSprite != null) {
               M3_Utils.M3_Helpers.SetParticlesActive(m_changeStageFX, true);
               M3_LowPriorityAudio.TryPlayOnce(m_changeStageSound);
               oldActiveSprite.gameObject.SetActive(false);
          }

          if (activeSprite != null) {
               activeSprite.gameObject.SetActive(true);
          }
     }

     public override void FlyToHUD(Vector2 position, Action onEndAction) {
          // The flag is not cleared here, only in ResetView.
          IsFlyingToHUD = true;
          base.FlyToHUD(position, onEndAction);
     }
}
