/*
 * Drives a lottery panel's UI groups and opens the lottery window from any of its buttons.
 * OnObjectChanged caches the configuration and refreshes the ready/renewing groups at once, then
 * every second through a UniRx interval tied to this component. OnChanged sets the locked and
 * daily-limit groups.
 */
using System;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class MetaLotteryView : MetaView<MetaLotteryConfiguration>
{
   [SerializeField] private Button[] m_lotteryButtons;
   [SerializeField] private GameObject[] m_activeLotteryGroup;
   [SerializeField] private GameObject[] m_readyGroup;
   [SerializeField] private GameObject[] m_renewingGroup;
   [SerializeField] private GameObject[] m_limitReachedGroup;
   [SerializeField] private GameObject[] m_limitNotReachedgGroup;
   
   MetaLotteryConfiguration m_lotteryConfig;
   /// <summary>
   /// The one-second refresh subscription; it is disposed before a new configuration is taken, so
   /// only one timer runs at a time.
   /// </summary>
   IDisposable m_interval;

   protected override void OnObjectChanged()
   {
      foreach (var button in m_lotteryButtons)
      {
         button.AddListenerOnClick(OnLotteryButtonClick);
      }
      
      m_interval?.Dispose();
      
      m_lotteryConfig = GetObject();

      // With no configuration, no timer is left running, because the old one has already been
      // disposed.
      if (m_lotteryConfig == null)
      {
         return;
      }

      RefreshGroups();
      
      m_interval = UniRx.Observable.Interval(TimeSpan.FromSeconds(1))
         .Subscribe(_ =>
         {
            RefreshGroups();
         })
         .AddTo(this);
   }

   private void RefreshGroups()
   {
      var timeLeft = m_lotteryConfig.TimeLeft;
      // Renewing means attempts remain today and the countdown is still positive. For example,
      // unused attempts with 30 s left show the renewing group, while 0 s left or used-up attempts
      // show the ready group.
      var statusRenewing = !m_lotteryConfig.AreDailyAttemptsUsed() && timeLeft.TotalMilliseconds > 0;
      Helpers.SetActive(m_renewingGroup, statusRenewing);
      Helpers.SetActive(m_readyGroup, !statusRenewing);
   }

   private void OnLotteryButtonClick()
   {
      if (Singleton<WindowManager>.Initialized)
      {
         Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_Lottery>(new LotteryWindowContext(GetObject()), null, null, true);
      }
   }

   protected override void OnChanged()
   {
      base.OnChanged();
      
      var lotteryConfig = GetObject();
      
      
      Helpers.SetActive(m_activeLotteryGroup, !lotteryConfig.Locked);
      Helpers.SetActive(m_limitReachedGroup, lotteryConfig.AreDailyAttemptsUsed());
      Helpers.SetActive(m_limitNotReachedgGroup, !lotteryConfig.AreDailyAttemptsUsed());
   }
}
