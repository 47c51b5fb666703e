/*
 * IsTrue is set when the gap between the previous launch and the current one is at least the
 * configured period. A micro coroutine waits frame by frame for the preferences instance and then
 * for LastLaunchTime, and the check runs only once.
 */
using System;
using System.Collections;
using AM.Utils;
using UniRx;
using UnityEngine;

namespace MetaModel
{
    /// <summary>
    /// Time when player was last time inactive for at least inactivePeriod time
    /// </summary>
    public class MetaConditionPlayerReturned : MetaCondition
    {
        [SerializeField] private TimeSpanSerialized m_inactivePeriod = default;

        public TimeSpan InactivePeriod => m_inactivePeriod;

        protected override void OnInitialize()
        {
            if (MetaPreferences.Instance == null || MetaPreferences.Instance.LastLaunchTime == null)
            {
                MainThreadDispatcher.StartUpdateMicroCoroutine(WaitingForMeta());
                return;
            }

            CheckInactivePeriod();
        }

        private IEnumerator WaitingForMeta()
        {
            while (MetaPreferences.Instance == null)
            {
                yield return null;
            }

            while (MetaPreferences.Instance.LastLaunchTime == null)
            {
                yield return null;
            }

            CheckInactivePeriod();
        }

        private void CheckInactivePeriod()
        {
            // Subtracting the nullable LastLaunchTime gives a nullable TimeSpan. With a 2 hour
            // period, a 3 hour gap gives true and a 1 hour gap gives false.
            IsTrue.Value = InactivePeriod <= MetaPreferences.Instance.LaunchTime - MetaPreferences.Instance.LastLaunchTime;
        }
    }
}
