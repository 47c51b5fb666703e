/*
 * Plays a text popup that swings through a middle point before settling, run as a coroutine.
 * PlayTextPopup stops at once if no anim target is set. Otherwise it plays the sound and
 * particles, shows the target and runs three eased moves one after another.
 */
using System.Collections;
using AM.AudioSystem;
using DG.Tweening;
using UnityEngine;

public class M3_TextPopup : MonoBehaviour {
     [SerializeField]
     private GameObject m_textPopupFX;

     [SerializeField]
     private Transform m_textPopupAnimTarget;

     [SerializeField]
     private AudioSample m_textPopupSound;

     [SerializeField]
     private float m_startTime = .55f;

     [SerializeField]
     private float m_midTime = .6f;

     [SerializeField]
     private float m_endTime = .55f;

     [SerializeField]
     private Vector3 m_startPos;

     [SerializeField]
     private Vector3 m_midPos;

     [SerializeField]
     private Vector3 m_endPos;

     [SerializeField]
     private Vector3 m_inertia;

     public IEnumerator PlayTextPopup() {
          if (!m_textPopupAnimTarget)
               yield break;

          // m_inertia offsets the middle point both ways: the first move overshoots to m_midPos +
          // m_inertia, and the second swings back to m_midPos - m_inertia. Example: mid (0, 2, 0)
          // with inertia (0.2, 0, 0) gives (0.2, 2, 0), then (-0.2, 2, 0).
          Vector3 midPoint = m_midPos + m_inertia;
          Vector3 midPoint_2 = m_midPos - m_inertia;

          AudioManager.PlayOnce(m_textPopupSound);
          M3_Utils.M3_Helpers.SetParticlesActive(m_textPopupFX, true);

          Utils.Helpers.SetActive(m_textPopupAnimTarget.gameObject, true);
          // The start point is set in world space, while the moves that follow use local
          // positions.
          m_textPopupAnimTarget.position = m_startPos;
          yield return m_textPopupAnimTarget.DOLocalMove(midPoint, m_startTime)
               .SetEase(Ease.OutQuad)
               .WaitForCompletion();
          yield return m_textPopupAnimTarget.DOLocalMove(midPoint_2, m_midTime)
               .SetEase(Ease.InOutQuad)
               .WaitForCompletion();
          yield return m_textPopupAnimTarget.DOLocalMove(m_endPos, m_endTime)
               .SetEase(Ease.InQuad)
               .WaitForCompletion();
     }
}
