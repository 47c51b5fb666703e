/*
 * Squid view that, when sent to the HUD, first drops to FinalSpotPosition while shrinking to 0.7
 * over 0.2 s, with a drop sound. It then waits 0.8 s before starting the standard HUD flight,
 * which receives onEndAction.
 */
using System;
using System.Collections;
using AM.AudioSystem;
using DG.Tweening;
using UnityEngine;

public class M3_SquidView : M3_OrbView {
     public Vector2 FinalSpotPosition;
     [SerializeField]
     private AudioSample m_squidDropSound;

     public override void FlyToHUD(Vector2 position, Action onEndAction) {
          FlyTo(FinalSpotPosition, 0.2f, false, () => { StartCoroutine(WaitBeforeFlyToHUD(position, onEndAction)); });
          ScaleTo(.7f, 0.2f);

          M3_LowPriorityAudio.TryPlayOnce(m_squidDropSound);
     }

     private IEnumerator WaitBeforeFlyToHUD(Vector2 position, Action onEndAction) {
          yield return new WaitForSeconds(.8f);
          base.FlyToHUD(position, onEndAction);
     }
}
