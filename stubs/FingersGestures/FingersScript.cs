// Stand-in for FingersGestures' DigitalRubyShared.FingersScript: the component that hands touches to the gestures added
// to it, made on first use of Instance (kept across scene loads). Unity's input here has no fingers, so touches come
// from the stand-in-only TouchDown/TouchMove/TouchUp (a start or a test plays them); they are handed on in the next Update,
// while the component is enabled, and time-held gestures (long press, multi-tap) are checked every Update.
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRubyShared
{
	public class FingersScript : MonoBehaviour
	{
		enum Phase { Down, Move, Up }
		struct PendingTouch { public Phase phase; public int id; public float x, y; public GameObject over; }

		static FingersScript s_instance;

		readonly List<GestureRecognizer> m_gestures = new List<GestureRecognizer>();
		readonly List<PendingTouch> m_pending = new List<PendingTouch>();
		readonly Dictionary<int, Vector2> m_down = new Dictionary<int, Vector2>();

		public static bool HasInstance { get { return s_instance; } }

		public static FingersScript Instance
		{
			get
			{
				if (!s_instance)
				{
					var go = new GameObject("FingersScript");
					s_instance = go.AddComponent<FingersScript>();
					DontDestroyOnLoad(go);
				}
				return s_instance;
			}
		}

		/// <summary>Whether touches are drawn on screen (nothing is drawn here).</summary>
		public bool ShowTouches { get; set; }

		/// <summary>Drops the touches in progress and resets every gesture.</summary>
		public static void Clear()
		{
			if (!s_instance) return;
			s_instance.m_pending.Clear();
			s_instance.m_down.Clear();
			foreach (var g in s_instance.m_gestures) g.Reset();
		}

		public bool AddGesture(GestureRecognizer gesture)
		{
			if (gesture == null || m_gestures.Contains(gesture)) return false;
			m_gestures.Add(gesture);
			return true;
		}

		public bool RemoveGesture(GestureRecognizer gesture)
		{
			if (gesture == null) return false;
			gesture.Reset();
			return m_gestures.Remove(gesture);
		}

		/// <summary>Stand-in only: finger id goes down at screen pixel (x, y), on the object over (null: on nothing in
		/// particular, taken only by gestures without a view).</summary>
		public void TouchDown(int id, float x, float y, GameObject over = null) { Queue(Phase.Down, id, x, y, over); }
		/// <summary>Stand-in only: finger id moves to (x, y).</summary>
		public void TouchMove(int id, float x, float y) { Queue(Phase.Move, id, x, y, null); }
		/// <summary>Stand-in only: finger id lifts at (x, y).</summary>
		public void TouchUp(int id, float x, float y) { Queue(Phase.Up, id, x, y, null); }

		void Queue(Phase phase, int id, float x, float y, GameObject over)
		{
			if (isActiveAndEnabled) m_pending.Add(new PendingTouch { phase = phase, id = id, x = x, y = y, over = over });
		}

		void Awake()
		{
			if (!s_instance) s_instance = this;
		}

		void OnDisable()
		{
			m_pending.Clear();
			m_down.Clear();
		}

		void OnDestroy()
		{
			if (s_instance == this) s_instance = null;
		}

		void Update()
		{
			var pending = m_pending.ToArray();
			m_pending.Clear();
			foreach (var p in pending) Hand(p);
			foreach (var g in m_gestures.ToArray()) g.Tick();
		}

		void Hand(PendingTouch p)
		{
			bool known = m_down.TryGetValue(p.id, out var previous);
			if (p.phase == Phase.Down ? known : !known) return;
			var touch = new GestureTouch(p.id, p.x, p.y, known ? previous.x : p.x, known ? previous.y : p.y);
			if (p.phase == Phase.Up) m_down.Remove(p.id); else m_down[p.id] = new Vector2(p.x, p.y);
			foreach (var g in m_gestures.ToArray())
			{
				if (!m_gestures.Contains(g)) continue;
				if (p.phase == Phase.Down) { if (g.TakesTouchesOn(p.over)) g.TouchBegan(touch); }
				else if (p.phase == Phase.Move) g.TouchMoved(touch);
				else g.TouchEnded(touch);
			}
		}
	}
}
