/*
 * Fires a named trigger on every assigned Animator when the configured key, H by default, goes
 * down. Update handles play mode, and EditorUpdate repeats the same loop outside play mode. Both
 * skip null animators, and they do nothing while the trigger name is empty or only whitespace.
 */
using System;
using UnityEngine;

namespace AM.Utils
{
    [ExecuteInEditMode]
    public class AnimatorTriggerSetter : MonoBehaviour
    {
        [SerializeField]
        private KeyCode m_key = KeyCode.H;

        [SerializeField]
        private string m_triggerName = String.Empty;
        
        [SerializeField]
        private Animator[] m_animators;

        private void OnEnable() {
        }

        private void OnDisable() {
        }

        private void EditorUpdate() {
            if(Application.isPlaying || m_animators == null) return;

            foreach (Animator animator in m_animators) {
                if (animator == null || animator == null) continue;
                
                // Trim makes a whitespace-only name count as empty, so SetTrigger is not called
                // with a blank trigger name.
                if (Input.GetKeyDown(m_key) && m_triggerName != null && m_triggerName.Trim().Length > 0) {
                    animator.SetTrigger(m_triggerName);
                }
            }
        }

        private void Update() {
            // ExecuteInEditMode makes Update run in the editor as well, and this check limits it
            // to play mode.
            if(!Application.isPlaying || m_animators == null) return;

            foreach (Animator animator in m_animators) {
                if (animator == null || animator == null) continue;

                if (Input.GetKeyDown(m_key) && m_triggerName != null && m_triggerName.Trim().Length > 0) { 
                    animator.SetTrigger(m_triggerName);
                }
            }
        }

    }
}
