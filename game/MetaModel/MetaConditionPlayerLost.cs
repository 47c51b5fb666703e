/*
 * IsTrue reflects whether the current losing streak in MetaPreferences has reached the configured
 * number of losses. Initialization polls each frame until the preferences instance exists. It then
 * listens for LevelsLostInSeries changes and checks once right away, so the flag is correct before
 * any change arrives. OnDestroy removes the listener.
 */
using System.Collections;
using UniRx;
using UnityEngine;
using AM.MetaSystem;

namespace MetaModel
{
    public class MetaConditionPlayerLost : MetaCondition
    {
        [SerializeField] private int m_numberOfLosses = default;

        public int NumberOfLosses => m_numberOfLosses;
        
        protected override void OnInitialize()
        {
            if (MetaPreferences.Instance == null)
            {
                MainThreadDispatcher.StartUpdateMicroCoroutine(WaitingForMeta());
                return;
            }
            Register();
        }

        private IEnumerator WaitingForMeta()
        {
            while (MetaPreferences.Instance == null)
            {
                yield return null;
            }

            Register();
        }

        private void Register()
        {
            MetaDispatcher.AddObjectPropertyListener(MetaPreferences.Instance, MetaProperties.LevelsLostInSeries, CheckLosesInSeries);
            CheckLosesInSeries();
        }

        private void CheckLosesInSeries()
        {
            // With m_numberOfLosses 3, streaks 0 to 2 give false and 3 or more give true.
            if (m_numberOfLosses <= MetaPreferences.Instance.LevelsLostInSeries)
            {
                IsTrue.Value = true;
            }
            else
            {
                IsTrue.Value = false;
            }
        }

        private void OnDestroy()
        {
            MetaDispatcher.RemObjectPropertyListener(MetaPreferences.Instance, MetaProperties.LevelsLostInSeries, CheckLosesInSeries);
        }
    }
}
