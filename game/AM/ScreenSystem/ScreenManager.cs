/*
 * Keeps one instance of each screen prefab and a history stack whose last entry is the current
 * screen. SwitchScreen and GoBack change the stack at once, then start a coroutine. That coroutine
 * hides the old screen, raises the switch notifications and then shows the new screen. The HUD
 * hears of the change in a later LateUpdate. OnInitialize creates the HUD and the screens under
 * this transform, and OnAfterInitialize initializes each screen and shows the first one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AM.ScreenSystem
{
    [RequireComponent(typeof(RectTransform))]
    public class ScreenManager<T> : SceneSingleton<T>
        where T : ScreenManager<T>
    {

        #region Events - Public

        /// <summary>
        /// Raised with (old, new) after the old screen finishes hiding and before the new one
        /// starts showing. Old is null on the first switch.
        /// </summary>
        public event Action<Screen, Screen> ScreenSwitched;
        #endregion
        #region Serialized fields

        /// <summary>
        /// The HUD canvas gets its own sorting order, so with the defaults of 100 against 0 it
        /// draws over the screens.
        /// </summary>
        [SerializeField] int m_HUDSortingOrder = 100;
        [SerializeField] ScreenHUD m_HUDPrefab;

        [SerializeField] int m_ScreenSortingOrder;
        [SerializeField] Screen[] m_ScreenPrefabs;
        #endregion
        #region Private fields

        /// <summary>
        /// Holds one instantiated screen per prefab, in prefab order; index 0 is the default first
        /// screen.
        /// </summary>
        private readonly List<Screen> m_Screens = new List<Screen>();
        private readonly List<Screen> m_ScreenStack = new List<Screen>();
        /// <summary>
        /// Set by RefreshHUD and cleared in LateUpdate, so several requests in one frame produce a
        /// single HUD call.
        /// </summary>
        private bool m_RefreshHUD;
        private ScreenHUD m_HUD;
        #endregion
        #region Public properties

        public Screen Current { get { return m_ScreenStack.Count > 0 ? m_ScreenStack[m_ScreenStack.Count - 1] : null; } }
        public ScreenHUD HUD { get { return m_HUD; } }
        /// <summary>
        /// True when the current screen handles back itself or there is an earlier screen to return
        /// to. False when the stack is empty.
        /// </summary>
        public bool CanGoBack
        {
            get
            {
                var cs = Current;

                if (!cs)
                    return false;

                if (cs.ScreenCanGoBack())
                    return true;

                return m_ScreenStack.Count > 1;
            }
        }

        public IEnumerable<Type> ScreenTypes { get { return m_Screens.Select(x => x.GetType()); } }
        #endregion
        #region Public methods

        /// <summary>
        /// Returns null through the as cast whenever the untyped overload refuses the switch.
        /// </summary>
        public ScreenType SwitchScreen<ScreenType>(
            object context = null,
            bool animate = true,
            List<KeyValuePair<Type, object>> stack = null)
            where ScreenType : Screen
        {
            return SwitchScreen(typeof(ScreenType), context, animate, stack) as ScreenType;
        }

        /// <summary>
        /// Returns the new screen before its hide and show coroutine has run. Returns null if the
        /// type has no instance or is already current. A non-null stack replaces the whole history
        /// with those screens, each given its paired context, and the new screen is then pushed on
        /// top.
        /// </summary>
        public Screen SwitchScreen(
            Type screenType,
            object context = null,
            bool animate = true,
            List<KeyValuePair<Type, object>> stack = null)
        {
            var newScreen = FindScreen(screenType);

            if (newScreen == null)
            {
                Debug.LogError($"Screen of type '{screenType} does not exists.", this);
                return null;
            }

            var oldScreen = Current;
            if (newScreen == oldScreen)
            {
                Debug.LogError($"Screen of type '{screenType} already visible.", this);
                return null;
            }

            if (stack != null)
            {
                // The history is cleared before the list is checked, so an unknown type returns
                // null with the stack partly rebuilt and no transition started.
                m_ScreenStack.Clear();

                for (int i = 0; i < stack.Count; i++)
                {
                    var st = FindScreen(stack[i].Key);

                    if (st == null)
                    {
                        Debug.LogError($"Screen of type '{stack[i].Key} does not exists.", this);
                        return null;
                    }

                    m_ScreenStack.Add(st);
                    st.context = stack[i].Value;
                }
            }
            else
            {
                // Switching to a screen already deeper in history pops it and everything above it,
                // then pushes it again. For example, stack A,B,C and switching to A gives A, with A
                // in the list once.
                int idx = m_ScreenStack.IndexOf(newScreen);
                if (idx >= 0)
                {
                    for (int i = m_ScreenStack.Count - 1; i >= idx; --i)
                    {
                        m_ScreenStack[i].context = null;
                        m_ScreenStack.RemoveAt(i);
                    }
                }
            }

            newScreen.context = context;
            m_ScreenStack.Add(newScreen);

            // oldScreen was read before the stack edits, so the coroutine hides the screen that
            // was visible even if it was popped or replaced.
            StartCoroutine(SwitchScreenCoroutine(oldScreen, newScreen, animate));
            return newScreen;
        }

        /// <summary>
        /// Lets the current screen handle back first and pops only if it declines. Returns the
        /// screen that is or will be current, or null if nothing happened. Example: with stack A,B
        /// and B declining, B's context is cleared, B hides, A shows and A is returned.
        /// </summary>
        public Screen GoBack(bool animate = true)
        {
            var cs = Current;
            if (Current == null)
                return null;

            if (cs.ScreenCanGoBack())
            {
                cs.ScreenGoBack();
                return cs;
            }

            if (m_ScreenStack.Count < 2)
                return null;


            var oldScreen = m_ScreenStack[m_ScreenStack.Count - 1];
            var newScreen = m_ScreenStack[m_ScreenStack.Count - 2];

            oldScreen.context = null;
            m_ScreenStack.RemoveAt(m_ScreenStack.Count - 1);

            StartCoroutine(SwitchScreenCoroutine(oldScreen, newScreen, animate));
            return newScreen;
        }

        public void RefreshHUD()
        {
            m_RefreshHUD = true;
        }

        /// <summary>
        /// Keeps only the current screen, so CanGoBack then depends on that screen alone. Removed
        /// screens keep their context.
        /// </summary>
        public void ClearBackHistory()
        {
            if (m_ScreenStack.Count > 1)
                m_ScreenStack.RemoveRange(0, m_ScreenStack.Count - 1);
        }
        #endregion
        #region Unity callbacks

        protected virtual void LateUpdate()
        {
            // The flag is cleared before the call, so a RefreshHUD made inside OnScreenChanged is
            // handled next frame.
            if (m_RefreshHUD)
            {
                m_RefreshHUD = false;
                if (m_HUD != null)
                    m_HUD.OnScreenChanged(Current);
            }
        }
        #endregion
        #region Overrides - SceneSingleton

        /// <summary>
        /// With no screens yet and no prefabs it ends early, so no HUD is created either. Each
        /// screen gets the screen sorting order and an enabled canvas, then is deactivated until it
        /// is first shown.
        /// </summary>
        protected override IEnumerator OnInitialize()
        {
            if (m_Screens.Count == 0)
            {
                if (m_ScreenPrefabs == null || m_ScreenPrefabs.Length == 0)
                    yield break;
            }

            if (m_HUDPrefab)
            {
                m_HUD = Instantiate(m_HUDPrefab, transform);
                SetSortingOrderOnCanvas(m_HUD.gameObject, m_HUDSortingOrder);
                SetCanvasEnabled(m_HUD.gameObject, true);
            }

            if (m_ScreenPrefabs != null)
            {
                for (int i = 0; i < m_ScreenPrefabs.Length; ++i)
                {
                    var screen = Instantiate(m_ScreenPrefabs[i], transform);
                    SetSortingOrderOnCanvas(screen.gameObject, m_ScreenSortingOrder);
                    SetCanvasEnabled(screen.gameObject, true);
                    screen.gameObject.SetActive(false);
                    m_Screens.Add(screen);
                }
            }
        }

        /// <summary>
        /// Every screen gets OnInitialize before any switch. A subclass may choose the start screen
        /// in OnShowFirstScreen. Otherwise the first prefab's screen is shown with animation and a
        /// null context.
        /// </summary>
        protected override void OnAfterInitialize()
        {
            base.OnAfterInitialize();

            for (int i = 0; i < m_Screens.Count; ++i)
            {
                m_Screens[i].OnInitialize();
            }

            OnShowFirstScreen();

            if (m_ScreenStack.Count == 0 && m_Screens.Count > 0)
                SwitchScreen(m_Screens[0].GetType());
        }

        protected override void OnFinalize()
        {
            for (int i = 0; i < m_Screens.Count; ++i)
            {
                m_Screens[i].OnFinalize();
            }

            base.OnFinalize();
        }

        /// <summary>
        /// Manager-level transition hooks. The hide hook runs after the screen's own hide
        /// animation, and the show hook runs before the screen's own show animation.
        /// </summary>
        protected virtual IEnumerator ScreenHideAnim(Screen from, Screen to)
        {
            return null;
        }

        protected virtual IEnumerator ScreenShowAnim(Screen from, Screen to)
        {
            return null;
        }

        protected virtual void OnShowFirstScreen()
        {
        }

        protected virtual void OnScreenSwitched(Screen from, Screen to)
        {
        }
        #endregion
        #region Local

        private Screen FindScreen(Type screenType)
        {
            // Matches the exact runtime type, so a subclass instance is not found by its base
            // type, and with two prefabs of one type the first wins.
            return m_Screens.Find(scr => scr.GetType() == screenType);
        }

        private void SetCanvasEnabled(GameObject go, bool value)
        {
            var c = go.GetComponent<Canvas>();
            if (c)
                c.enabled = value;
        }

        private void SetSortingOrderOnCanvas(GameObject go, int sortingOrder)
        {
            var c = go.GetComponent<Canvas>();

            if (c == null)
                return;

            // Without overrideSorting a nested canvas ignores its own sortingOrder.
            c.overrideSorting = true;
            c.sortingOrder = sortingOrder;
        }

        /// <summary>
        /// Order: subclass hook, then the HUD refresh is queued, then event subscribers run.
        /// </summary>
        private void InvokeScreenSwitched(Screen from, Screen to)
        {
            OnScreenSwitched(from, to);

            RefreshHUD();

            if (ScreenSwitched != null)
                ScreenSwitched.Invoke(from, to);
        }

        /// <summary>
        /// The old screen is fully hidden before anyone is notified, and the new screen is shown
        /// only afterwards. A null from skips hiding.
        /// </summary>
        private IEnumerator SwitchScreenCoroutine(Screen from, Screen to, bool animate)
        {
            if (from != null)
            {
                var c = HideScreenCoroutine(from, to, animate);
                if (c != null)
                    yield return c;
            }

            InvokeScreenSwitched(from, to);

            if (to != null)
            {
                var c = ShowScreenCoroutine(from, to, animate);
                if (c != null)
                    yield return c;
            }
        }

        private IEnumerator ShowScreenCoroutine(Screen from, Screen to, bool animate)
        {
            to.gameObject.SetActive(true);

            // On first show this waits one frame after activation, which gives Unity time to run
            // the screen's Start before the show hooks.
            if (to.state == Screen.State.NotInitialized)
                yield return null;

            // Screen before show
            {
                var c = to.ScreenBeforeShow();
                if (c != null)
                {
                    // While a before-show coroutine runs, the active screen's canvas is off so
                    // nothing is drawn. Screens returning null never enter BeforeShow.
                    to.state = Screen.State.BeforeShow;
                    SetCanvasEnabled(to.gameObject, false);
                    yield return c;
                    SetCanvasEnabled(to.gameObject, true);
                }
            }

            to.state = Screen.State.Showing;
            to.OnScreenWillShow();

            // Screen-to-screen animation
            if (animate)
            {
                var c = ScreenShowAnim(from, to);
                if (c != null)
                    yield return c;
            }

            // Screen animation
            if (animate)
            {
                var c = to.ScreenShowAnim();
                if (c != null)
                    yield return c;
            }

            to.state = Screen.State.Shown;
            to.OnScreenDidShow();
        }

        private IEnumerator HideScreenCoroutine(Screen from, Screen to, bool animate)
        {
            from.state = Screen.State.Hiding;
            from.OnScreenWillHide();

            // Screen animation
            if (animate)
            {
                var c = from.ScreenHideAnim();
                if (c != null)
                    yield return c;
            }

            // Screen-to-screen animation
            if (animate)
            {
                var c = ScreenHideAnim(from, to);
                if (c != null)
                    yield return c;
            }

            from.state = Screen.State.Hidden;
            from.OnScreenDidHide();
            // Deactivation comes after OnScreenDidHide, so that hook still runs on an active
            // object.
            from.gameObject.SetActive(false);
        }
        #endregion
    }
}
