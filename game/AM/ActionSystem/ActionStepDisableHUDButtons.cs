/*
 * An action step that locks the HUD. It makes every currently interactable button under the HUD
 * non-interactable, then re-enables exactly those buttons once m_restoreAfterStep reports
 * completion. Without a restore step or an initialized screen manager it does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace AM.ActionSystem
{
    public class ActionStepDisableHUDButtons : ActionStep
    {
        [SerializeField] private ActionStep m_restoreAfterStep;

        private List<Button> m_buttons;

        protected override IEnumerator OnRun()
        {
            if (CanvasScreenManager.Initialized && m_restoreAfterStep)
            {
                var hud = CanvasScreenManager.Instance.HUD;
                if (hud == null)
                    yield break;

                // Captures only active buttons that are interactable now, so buttons already
                // disabled stay disabled after the restore.
                m_buttons = hud.GetComponentsInChildren<Button>(false).Where(btn => btn.interactable).ToList();

                if (m_buttons == null || m_buttons.Count == 0)
                    yield break;
                
                foreach (var button in m_buttons)
                {
                    button.SetInteractable(false);
                }

                // The restore wait runs on UniRx's main thread dispatcher rather than inside this
                // step, so OnRun ends right after disabling.
                MainThreadDispatcher.StartEndOfFrameMicroCoroutine(WaitForRestore());
            }
        }

        private IEnumerator WaitForRestore()
        {
            while (m_buttons == null || m_buttons.Count == 0)
                yield break;

            // Polls each frame until the restore step is completed.
            while (m_restoreAfterStep.IsCompleted == false)
                yield return null;
            
            foreach (var button in m_buttons)
            {
                button.SetInteractable(true);
            }
        }
    }
}
