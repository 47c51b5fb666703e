/*
 * Plays the destroy effect of a line-clearing special orb and pushes nearby orb views when its
 * line is cleared. A caller passes the cleared line and the two lines beside it to ForceAnimation.
 * That method pushes the cleared line's orbs away from this orb's Position and shoves each
 * neighbour line sideways, one line toward each side. ResetView undoes what StandardDestroyAnim
 * and OnCreate switch on, so a pooled view comes back with its sprite visible and both effects
 * off.
 */
using System.Collections;
using System.Collections.Generic;
using AM.AudioSystem;

using UnityEngine;

public class M3_LineOrbView : M3_SpecialOrbView {
     /// <summary>
     /// Strength of the push on orbs in the cleared line; how long that push lasts is set by
     /// m_myLineForceDuration.
     /// </summary>
     [Header("Explosion FX parameters")] [SerializeField]
     private float m_myLineForce = 5f;

     [SerializeField]
     private float m_myLineForceDuration = .5f;

     [SerializeField]
     private float m_neighbourLinesForce = 1;

     [SerializeField]
     private float m_neighbourLinesForceDelay = 0.1f;

     [SerializeField]
     private float m_neighbourLinesForceDuration = 1f;

     [SerializeField]
     private GameObject m_explosionFX;

     [SerializeField]
     private AudioSample m_explosionSound;

     [Header("Booster Picked")]
     [SerializeField]
     private GameObject m_boosterFX;

     /// <summary>
     /// Delay before the cleared line's orbs start their push; the neighbour lines use
     /// m_neighbourLinesForceDelay instead.
     /// </summary>
     [SerializeField]
     private float m_myLineForceDelay;

     public override void ResetView() {
          base.ResetView();

          if (m_explosionFX != null) m_explosionFX.SetActive(false);
          m_sprite.enabled = true;
          M3_Utils.M3_Helpers.SetParticlesActive(m_boosterFX, false);
     }

     /// <summary>
     /// Hides the sprite while the explosion plays and shakes the board. It finishes only once the
     /// explosion particles are done, so anything waiting on the destroy anim also waits for the
     /// effect.
     /// </summary>
     protected override IEnumerator StandardDestroyAnim() {
          if (m_explosionFX != null) m_explosionFX.SetActive(true);
          m_sprite.enabled = false;

          M3_LowPriorityAudio.TryPlayOnce(m_explosionSound);
          M3_EventSystem.Instance.InvokeOnBoardShake();
          yield return M3_Utils.M3_Helpers.WaitForParticlesComplete(m_explosionFX);
     }

     public override void OnCreate() {
          base.OnCreate();
          if (CreatedAsPowerup) M3_Utils.M3_Helpers.SetParticlesActive(m_boosterFX, true);
     }

     /// <summary>
     /// For a vertical line the neighbours move left and right; for a horizontal line they move up
     /// and down, so neighbourLine1 goes up and neighbourLine2 goes down.
     /// </summary>
     public void ForceAnimation(IEnumerable<M3_OrbView> destroyedLine, IEnumerable<M3_OrbView> neighbourLine1,
          IEnumerable<M3_OrbView> neighbourLine2, bool vertical) {
          foreach (M3_OrbView orbView in destroyedLine) {
               InvokeForceAnimationOnView(orbView, m_myLineForce, m_myLineForceDelay);
          }

          foreach (M3_OrbView orbView in neighbourLine1) {
               InvokeForceAnimationOnViewInDirection(orbView, m_neighbourLinesForce, m_neighbourLinesForceDelay,
                    vertical ? Vector3.left : Vector3.up);
          }

          foreach (M3_OrbView orbView in neighbourLine2) {
               InvokeForceAnimationOnViewInDirection(orbView, m_neighbourLinesForce, m_neighbourLinesForceDelay,
                    vertical ? Vector3.right : Vector3.down);
          }
     }

     /// <summary>
     /// Skips this orb itself, null entries and bomb views, so none of those are ever pushed.
     /// </summary>
     private void InvokeForceAnimationOnView(M3_OrbView orbView, float force, float delay) {
          if (orbView == this || orbView == null
                              || orbView is M3_BombOrbView) {
               return;
          }

          orbView.AnimateForceFromSource(Position, force, delay, m_myLineForceDuration);
     }

     private void InvokeForceAnimationOnViewInDirection(M3_OrbView orbView, float force, float delay,
          Vector3 direction) {
          if (orbView == this || orbView == null
                              || orbView is M3_BombOrbView) {
               return;
          }

          orbView.AnimateForceInDirection(direction, force, delay, m_neighbourLinesForceDuration);
     }
}
