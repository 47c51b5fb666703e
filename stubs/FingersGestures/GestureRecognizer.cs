// Stand-in for FingersGestures' DigitalRubyShared.GestureRecognizer: the base of the recognizers. It tracks the touches
// FingersScript hands it (up to MaximumNumberOfTouchesToTrack, and only touches that start on its PlatformSpecificView
// when it has one), keeps the focus (the touches' centre), its start, distance and velocity in screen pixels, and raises
// StateUpdated on each state change; a touch beginning raises it in Possible. After Ended or Failed it is Possible again.
// Distances given in "units" are inches, at Screen.dpi.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace DigitalRubyShared
{
	public abstract class GestureRecognizer
	{
		readonly List<GestureTouch> m_tracked = new List<GestureTouch>();

		public event GestureRecognizerStateUpdatedDelegate StateUpdated;

		public GestureRecognizerState State { get; private set; } = GestureRecognizerState.Possible;
		/// <summary>The view (a GameObject) whose touches this gesture takes; null takes every touch.</summary>
		public object PlatformSpecificView { get; set; }
		public int MinimumNumberOfTouchesToTrack { get; set; } = 1;
		public int MaximumNumberOfTouchesToTrack { get; set; } = 1;
		public bool TrackedTouchCountIsWithinRange { get { return m_tracked.Count >= MinimumNumberOfTouchesToTrack && m_tracked.Count <= MaximumNumberOfTouchesToTrack; } }
		public ReadOnlyCollection<GestureTouch> CurrentTrackedTouches { get { return m_tracked.AsReadOnly(); } }

		public float FocusX { get; private set; }
		public float FocusY { get; private set; }
		public float StartFocusX { get; private set; }
		public float StartFocusY { get; private set; }
		public float DistanceX { get { return FocusX - StartFocusX; } }
		public float DistanceY { get { return FocusY - StartFocusY; } }
		/// <summary>Pixels per second of the focus over the last move.</summary>
		public float VelocityX { get; private set; }
		public float VelocityY { get; private set; }
		/// <summary>Length of the velocity, pixels per second.</summary>
		public float Speed { get { return (float)System.Math.Sqrt(VelocityX * VelocityX + VelocityY * VelocityY); } }

		/// <summary>When the first tracked touch began (unscaled time).</summary>
		protected float StartTime { get; private set; }
		protected int TrackedCount { get { return m_tracked.Count; } }

		/// <summary>Back to Possible, dropping the touches being tracked; raises nothing.</summary>
		public void Reset()
		{
			m_tracked.Clear();
			State = GestureRecognizerState.Possible;
			OnReset();
		}

		protected static float UnitsToPixels(float units) { return units * (Screen.dpi > 0 ? Screen.dpi : 160f); }
		protected static float Now { get { return Time.unscaledTime; } }

		protected void SetState(GestureRecognizerState state)
		{
			State = state;
			StateUpdated?.Invoke(this);
		}

		/// <summary>Raises Ended or Failed, then starts over.</summary>
		protected void Finish(GestureRecognizerState state)
		{
			SetState(state);
			Reset();
		}

		protected virtual void OnReset() { }
		protected virtual void OnTouchBegan() { }
		protected virtual void OnTouchMoved() { }
		protected virtual void OnTouchEnded() { }
		internal virtual void Tick() { }

		internal bool TakesTouchesOn(GameObject over)
		{
			var view = PlatformSpecificView as GameObject ?? (PlatformSpecificView as Component)?.gameObject;
			if (ReferenceEquals(PlatformSpecificView, null)) return true;
			if (!view || !view.activeInHierarchy || !over) return false;
			for (var t = over.transform; t != null; t = t.parent)
				if (t.gameObject == view) return true;
			return false;
		}

		internal void TouchBegan(GestureTouch touch)
		{
			if (m_tracked.Count >= MaximumNumberOfTouchesToTrack || IndexOf(touch.Id) >= 0) return;
			m_tracked.Add(touch);
			UpdateFocus(false);
			if (m_tracked.Count == 1)
			{
				StartFocusX = FocusX; StartFocusY = FocusY; StartTime = Now;
				VelocityX = VelocityY = 0f;
			}
			StateUpdated?.Invoke(this);
			if (IndexOf(touch.Id) >= 0) OnTouchBegan();
		}

		internal void TouchMoved(GestureTouch touch)
		{
			int i = IndexOf(touch.Id);
			if (i < 0) return;
			m_tracked[i] = touch;
			UpdateFocus(true);
			OnTouchMoved();
		}

		internal void TouchEnded(GestureTouch touch)
		{
			int i = IndexOf(touch.Id);
			if (i < 0) return;
			m_tracked[i] = touch;
			UpdateFocus(true);
			OnTouchEnded();
			i = IndexOf(touch.Id);
			if (i >= 0) m_tracked.RemoveAt(i);
		}

		int IndexOf(int id)
		{
			for (int i = 0; i < m_tracked.Count; i++) if (m_tracked[i].Id == id) return i;
			return -1;
		}

		void UpdateFocus(bool moving)
		{
			float x = 0f, y = 0f;
			foreach (var t in m_tracked) { x += t.X; y += t.Y; }
			x /= m_tracked.Count; y /= m_tracked.Count;
			// A touch that ends where it last moved keeps the velocity of that move.
			if (moving && Time.unscaledDeltaTime > 0f && (x != FocusX || y != FocusY))
			{
				VelocityX = (x - FocusX) / Time.unscaledDeltaTime;
				VelocityY = (y - FocusY) / Time.unscaledDeltaTime;
			}
			FocusX = x; FocusY = y;
		}
	}
}
