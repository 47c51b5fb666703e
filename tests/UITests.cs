/*
 * Tests UI helpers built in code. Each object's non-public fields are set by reflection while it
 * is inactive, and the object is then activated so it wakes with those values. The tests cover a
 * tab group that swaps tab pages, a scroll snap that settles on sorted, de-duplicated snap points,
 * the snap's step buttons, a registry of objects by global name, and a tween animator's play, stop
 * and randomization. EngineLoop frames drive all waiting.
 */
using System;
using System.Reflection;
using AM.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class UITests : EngineTest
	{
		static void Set(object target, string field, object value)
		{
			var f = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
			// Looks up a non-public instance field on the object's own type. Enum fields take
			// their value as a name string, which is parsed (for example "FromScript" or
			// "LocalMove"); any other field is assigned as given.
			f.SetValue(target, f.FieldType.IsEnum ? Enum.Parse(f.FieldType, (string)value) : value);
		}

		/// <summary>
		/// The page holds the Tab, and selectedMark is the group the toggle shows while selected.
		/// The toggle's object stays inactive until its fields are set.
		/// </summary>
		static TabToggle MakeTab(string name, bool initiallyActive, out GameObject page, out GameObject selectedMark)
		{
			page = new GameObject(name + " page");
			var tab = page.AddComponent<Tab>();
			selectedMark = new GameObject(name + " selected mark");
			var go = new GameObject(name + " toggle");
			go.SetActive(false);
			var toggle = go.AddComponent<TabToggle>();
			Set(toggle, "m_initiallyActive", initiallyActive);
			Set(toggle, "m_tab", tab);
			Set(toggle, "m_selectedGroups", new[] { selectedMark });
			go.SetActive(true);
			return toggle;
		}

		[Fact]
		public void TabGroup_TurningOnAToggleShowsItsTabAndHidesTheOthers()
		{
			var shopToggle = MakeTab("shop", true, out var shopPage, out var shopMark);
			var bagToggle = MakeTab("bag", false, out var bagPage, out var bagMark);
			var groupGo = new GameObject("tabs");
			groupGo.SetActive(false);
			Set(groupGo.AddComponent<TabGroup>(), "m_toggles", new[] { shopToggle, bagToggle });
			groupGo.SetActive(true);
			// One frame lets the group apply the initial state: shop was marked initially active,
			// so its page shows and the bag's page is hidden.
			EngineLoop.Frame();
			Assert.True(shopPage.activeSelf);
			Assert.False(bagPage.activeSelf);

			// No frame passes before the asserts, so switching is synchronous. The shop toggle
			// turns off, its page and mark hide, and the CanvasGroup alphas become 1 and 0.
			bagToggle.GetComponent<Toggle>().isOn = true;

			Assert.False(shopToggle.GetComponent<Toggle>().isOn);
			Assert.False(shopPage.activeSelf);
			Assert.False(shopMark.activeSelf);
			Assert.True(bagPage.activeSelf);
			Assert.True(bagMark.activeSelf);
			Assert.Equal(1f, bagPage.GetComponent<CanvasGroup>().alpha);
			Assert.Equal(0f, shopPage.GetComponent<CanvasGroup>().alpha);
		}

		/// <summary>
		/// Adding 0.5, 1, 0 and 0.5 yields three snaps in order, 0, 0.5 and 1 (checked in the
		/// test), so duplicates are dropped and the snaps are sorted.
		/// </summary>
		static ScrollRectSnap MakeSnap(out ScrollRect scrollRect)
		{
			var go = new GameObject("scroll");
			go.SetActive(false);
			var snap = go.AddComponent<ScrollRectSnap>();
			Set(snap, "m_Horizontal", "FromScript");
			go.SetActive(true);
			scrollRect = go.GetComponent<ScrollRect>();
			snap.AddHorizontalSnap(0.5f);
			snap.AddHorizontalSnap(1f);
			snap.AddHorizontalSnap(0f);
			snap.AddHorizontalSnap(0.5f);
			EngineLoop.Frame();
			return snap;
		}

		/// <summary>
		/// Simulates a drag: start, move the position directly, then end it with a pointer delta
		/// that the snap reads as the flick.
		/// </summary>
		static void Drag(ScrollRectSnap snap, ScrollRect scrollRect, float to, float pointerDeltaX)
		{
			snap.OnDrag(new PointerEventData());
			scrollRect.horizontalNormalizedPosition = to;
			snap.OnEndDrag(new PointerEventData { delta = new Vector2(pointerDeltaX, 0) });
		}

		[Fact]
		public void ScrollRectSnap_SettlesOnTheNearestSnapOrOneStepFurtherOnAFlick()
		{
			var snap = MakeSnap(out var scrollRect);
			Assert.Equal(new[] { 0f, 0.5f, 1f }, snap.HorizontalSnaps);
			scrollRect.horizontalNormalizedPosition = 0.45f;

			// From 0.45, dragged to 0.62 with a delta of 1: the snap starts at once (InSnap) and
			// settles back on the nearest snap, 0.5.
			Drag(snap, scrollRect, 0.62f, 1f);
			Assert.True(snap.InSnap);
			Assert.True(RunUntil(() => !snap.InSnap));
			Assert.Equal(0.5f, scrollRect.horizontalNormalizedPosition);

			// From 0.5, dragged to 0.55 with a delta of -10: this counts as a flick and carries
			// the position one snap past the nearest one, to 1.
			Drag(snap, scrollRect, 0.55f, -10f);
			Assert.True(RunUntil(() => !snap.InSnap));
			Assert.Equal(1f, scrollRect.horizontalNormalizedPosition);
		}

		[Fact]
		public void ScrollRectSnapButtons_StepBetweenSnapsAndDisableAtTheEnd()
		{
			var snap = MakeSnap(out var scrollRect);
			var prev = new GameObject("prev").AddComponent<Button>();
			var next = new GameObject("next").AddComponent<Button>();
			// Deactivated so that the buttons component wakes only after its button fields are
			// set.
			snap.gameObject.SetActive(false);
			var buttons = snap.gameObject.AddComponent<ScrollRectSnapButtons>();
			Set(buttons, "m_horizontalPrevButton", prev);
			Set(buttons, "m_horizontalNextButton", next);
			snap.gameObject.SetActive(true);
			scrollRect.horizontalNormalizedPosition = 0f;

			next.onClick.Invoke();
			Assert.True(RunUntil(() => !snap.InSnap));
			Assert.Equal(0.5f, scrollRect.horizontalNormalizedPosition);
			Assert.True(prev.interactable);
			Assert.True(next.interactable);

			next.onClick.Invoke();
			Assert.True(RunUntil(() => !snap.InSnap));
			Assert.Equal(1f, scrollRect.horizontalNormalizedPosition);
			// At the last snap the next button turns non-interactable. Invoking onClick directly
			// afterwards bypasses that, and the position still stays at 1.
			Assert.False(next.interactable);

			next.onClick.Invoke();
			EngineLoop.RunFrames(3);
			Assert.Equal(1f, scrollRect.horizontalNormalizedPosition);
		}

		static GameObject Named(string globalName)
		{
			var go = new GameObject("object " + globalName);
			go.SetActive(false);
			var named = go.AddComponent<NamedObject>();
			Set(named, "m_globalName", globalName);
			go.SetActive(true);
			return go;
		}

		[Fact]
		public void NamedObject_IsFoundByItsNameUntilDestroyed()
		{
			var shop = Named("Shop");

			Assert.Same(shop, NamedObjectsManager.Instance.Find("Shop"));
			Assert.Null(NamedObjectsManager.Instance.Find("Map"));

			// Destroy takes effect only at the end of the frame, so the lookup is checked after
			// one frame.
			UnityEngine.Object.Destroy(shop);
			EngineLoop.Frame();
			Assert.Null(NamedObjectsManager.Instance.Find("Shop"));
		}

		[Fact]
		public void NamedObject_WithoutANameAtAwakeRegistersAtStartUnderTheNameGivenMeanwhile()
		{
			// A whitespace-only name is not registered at Awake. The name assigned before the next
			// frame's Start is the one registered.
			var go = Named("  ");
			Assert.Null(NamedObjectsManager.Instance.Find("  "));

			go.GetComponent<NamedObject>().GlobalName = "Late";
			EngineLoop.Frame();
			Assert.Same(go, NamedObjectsManager.Instance.Find("Late"));
		}

		[Fact]
		public void NamedObject_WithATakenNameIsRefusedAndTheFirstStays()
		{
			var first = Named("Button");
			int exceptions = EngineLoop.ExceptionCount;

			// The duplicate raises exactly one exception in the engine loop, and the first object
			// keeps the name.
			Named("Button");

			Assert.Equal(exceptions + 1, EngineLoop.ExceptionCount);
			Assert.Same(first, NamedObjectsManager.Instance.Find("Button"));
		}

		/// <summary>
		/// Builds a Transform tween. The action is given by enum name, the value is (1,0,0), and
		/// the loop count is as given; the tests use -1 for a loop that runs until stopped.
		/// </summary>
		static TweenAnimator Animator(string action, int loops, bool autoStart = false)
		{
			var go = new GameObject("animated " + action);
			go.SetActive(false);
			var animator = go.AddComponent<TweenAnimator>();
			Set(animator, "m_autoStart", autoStart);
			Set(animator, "m_component", "Transform");
			Set(animator, "m_action", action);
			Set(animator, "m_valueVector3", new Vector3(1f, 0f, 0f));
			Set(animator, "m_loopCount", loops);
			go.SetActive(true);
			return animator;
		}

		[Fact]
		public void TweenAnimator_EndsAnimatingWithItsTween_AndPlayingAgainReplacesARunningLoop()
		{
			var once = Animator("LocalMove", 1);
			once.Play();
			Assert.True(once.Animating);
			Assert.True(RunUntil(() => !once.Animating, 60));

			var loop = Animator("BlendableLocalMoveBy", -1, autoStart: true);
			EngineLoop.RunFrames(5);
			// Play is called on a loop that is already running. After Stop the position is frozen
			// over 10 frames, so no tween from the replaced loop is left moving it.
			loop.Play();
			EngineLoop.RunFrames(5);
			loop.Stop();
			var stoppedAt = loop.transform.localPosition;
			EngineLoop.RunFrames(10);
			Assert.Equal(stoppedAt, loop.transform.localPosition);
		}

		[Fact]
		public void TweenAnimator_RandomizedWithFactorZero_MovesOnlyByItsMainTween()
		{
			var animator = Animator("BlendableLocalMoveBy", -1);
			Set(animator, "m_randomize", true);
			Set(animator, "m_randomizeFactor", 0f);
			animator.Play();
			float min = float.MaxValue, max = float.MinValue;
			// Over 90 frames the x range is sampled; with a randomize factor of 0 only the main
			// tween should move it.
			for (int i = 0; i < 90; i++)
			{
				EngineLoop.Frame();
				min = Math.Min(min, animator.transform.localPosition.x);
				max = Math.Max(max, animator.transform.localPosition.x);
			}
			// The main tween alone swings over value/2 · 1/2 either way: a quarter of the value each side.
			Assert.InRange(max - min, 0.45f, 0.5001f);
		}
	}
}
