using System.Collections.Generic;
using System.Reflection;
using AM.Utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class InputTests : EngineTest
	{
		class Handler : IInputCancelPriorityHandler
		{
			readonly List<string> m_log; readonly string m_name; readonly int m_priority; readonly bool m_consumes;
			public Handler(List<string> log, string name, int priority, bool consumes) { m_log = log; m_name = name; m_priority = priority; m_consumes = consumes; }
			public int GetCancelPriority() { return m_priority; }
			public bool OnCancel() { m_log.Add(m_name); return m_consumes; }
		}

		class PlainHandler : IInputCancelHandler
		{
			readonly List<string> m_log; readonly string m_name;
			public PlainHandler(List<string> log, string name) { m_log = log; m_name = name; }
			public bool OnCancel() { m_log.Add(m_name); return true; }
		}

		static GameObject StartBlocker()
		{
			var panel = new GameObject("Blocking panel");
			var go = new GameObject("Input blocker");
			go.SetActive(false);
			var blocker = go.AddComponent<InputBlocker>();
			// The panel is set while the object is inactive, so the blocker's Awake already sees
			// it when the object is activated.
			typeof(InputBlocker).GetField("m_blockingPanel", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(blocker, panel);
			go.SetActive(true);
			Assert.True(RunUntil(() => InputBlocker.Initialized));
			return panel;
		}

		static void PressBack()
		{
			Input.PressButton("Cancel");
			EngineLoop.Frame();
		}

		[Fact]
		public void BackKey_GoesToTheTopHandlerThatTakesIt_AndNoneWhileInputIsBlocked()
		{
			var panel = StartBlocker();
			Assert.False(panel.activeSelf);
			var log = new List<string>();
			InputManager.AddCancelHandler(new Handler(log, "screen", 0, true));
			InputManager.AddCancelHandler(new Handler(log, "overlay", 10, false));
			InputManager.AddCancelHandler(new Handler(log, "window", 5, true));
			Assert.True(RunUntil(() => InputManager.Initialized));

			PressBack();
			// Highest priority first. The overlay (10) returns false and passes the key on, the
			// window (5) takes it, and the screen (0) is never asked.
			Assert.Equal(new[] { "overlay", "window" }, log);

			var block = InputBlocker.Instance.CreateBlock(panel);
			Assert.True(panel.activeSelf);
			PressBack();
			// While a block is held, no handler is asked at all.
			Assert.Equal(2, log.Count);

			block.Dispose();
			Assert.False(panel.activeSelf);
			PressBack();
			Assert.Equal(new[] { "overlay", "window", "overlay", "window" }, log);
		}

		[Fact]
		public void CancelHandlers_OfEqualPriorityAskTheNewestFirst_AndRemovedOnesAreNotAsked()
		{
			var log = new List<string>();
			var first = new PlainHandler(log, "first");
			var second = new Handler(log, "second", 0, true);
			InputManager.AddCancelHandler(first);
			InputManager.AddCancelHandler(second);

			PressBack();
			// The plain handler has no priority and ties with second at 0. The newer one is asked
			// and takes the key.
			Assert.Equal(new[] { "second" }, log);

			InputManager.RemCancelHandler(second);
			PressBack();
			Assert.Equal(new[] { "second", "first" }, log);
		}

		[Fact]
		public void InputBlock_DisposedTwiceDoesNotLiftAnotherBlock()
		{
			var panel = StartBlocker();
			var blocker = InputBlocker.Instance;
			var a = blocker.CreateBlock("a");
			var b = blocker.CreateBlock("b");

			a.Dispose();
			// A second Dispose of the same block is a no-op and must not lift block b.
			a.Dispose();
			Assert.True(blocker.IsBlocked);
			Assert.True(panel.activeSelf);

			b.Dispose();
			Assert.False(blocker.IsBlocked);
			Assert.False(panel.activeSelf);
		}
	}
}
