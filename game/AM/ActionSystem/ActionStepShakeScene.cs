/*
 * Requests a screen shake by index through the events manager, either as a step or through the
 * public Invoke method.
 */
using System.Collections;
using UnityEngine;

namespace AM.ActionSystem
{
    public class ActionStepShakeScene : ActionStep
    {
        #region STEP METHODS

        [SerializeField]
        private int m_shakeIndex;
        
        protected sealed override IEnumerator OnRun()
        {
            EventsManager.Instance.FireShakeScreenRequest(m_shakeIndex);
            
            return null;
        }
        
        protected sealed override IEnumerator OnPostFinalize()
        {
            // Setting State back to Ready after finalizing leaves the step ready to run again.
            State = ActionStepState.Ready;
            
            return null;
        }

        public void Invoke()
        {
            EventsManager.Instance.FireShakeScreenRequest(m_shakeIndex);
        }
        
        #endregion
    }
}
