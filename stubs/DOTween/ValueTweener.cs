// Stand-in for DOTween's value tweeners (what DOTween.To and the DOxxx shortcuts build): a getter and a setter on
// the target; the start value is read from the target when the tween first moves (or set by From /
// ChangeStartValue), SetRelative adds the end value to it, SetSpeedBased turns the duration into a speed, and each
// render sets the value between start and end at the eased position. Blendable tweens add their change to the
// target instead of setting it, so several can move one target together.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
	/// <summary>The arithmetic a value tweener needs for one value type.</summary>
	internal sealed class TweenMath<T>
	{
		public Func<T, T, float, T> Lerp;
		public Func<T, T, T> Add;
		public Func<T, T, T> Subtract;
		public Func<T, T, float> Distance;
	}

	internal static class TweenMaths
	{
		public static readonly TweenMath<float> Float = new TweenMath<float>
		{
			Lerp = (a, b, t) => a + (b - a) * t, Add = (a, b) => a + b, Subtract = (a, b) => a - b, Distance = (a, b) => Math.Abs(b - a)
		};
		public static readonly TweenMath<double> Double = new TweenMath<double>
		{
			Lerp = (a, b, t) => a + (b - a) * t, Add = (a, b) => a + b, Subtract = (a, b) => a - b, Distance = (a, b) => (float)Math.Abs(b - a)
		};
		public static readonly TweenMath<int> Int = new TweenMath<int>
		{
			Lerp = (a, b, t) => (int)Math.Round(a + (b - a) * (double)t), Add = (a, b) => a + b, Subtract = (a, b) => a - b, Distance = (a, b) => Math.Abs(b - a)
		};
		public static readonly TweenMath<long> Long = new TweenMath<long>
		{
			Lerp = (a, b, t) => (long)Math.Round(a + (b - a) * (double)t), Add = (a, b) => a + b, Subtract = (a, b) => a - b, Distance = (a, b) => Math.Abs(b - a)
		};
		public static readonly TweenMath<uint> UInt = new TweenMath<uint>
		{
			Lerp = (a, b, t) => (uint)Math.Max(0, Math.Round(a + ((double)b - a) * t)), Add = (a, b) => a + b, Subtract = (a, b) => a - b, Distance = (a, b) => (float)Math.Abs((double)b - a)
		};
		public static readonly TweenMath<Vector2> Vector2 = new TweenMath<Vector2>
		{
			Lerp = UnityEngine.Vector2.LerpUnclamped, Add = (a, b) => a + b, Subtract = (a, b) => a - b, Distance = UnityEngine.Vector2.Distance
		};
		public static readonly TweenMath<Vector3> Vector3 = new TweenMath<Vector3>
		{
			Lerp = UnityEngine.Vector3.LerpUnclamped, Add = (a, b) => a + b, Subtract = (a, b) => a - b, Distance = UnityEngine.Vector3.Distance
		};
		public static readonly TweenMath<Color> Color = new TweenMath<Color>
		{
			Lerp = (a, b, t) => a + (b - a) * t, Add = (a, b) => a + b, Subtract = (a, b) => a - b,
			Distance = (a, b) => Mathf.Sqrt((b.r - a.r) * (b.r - a.r) + (b.g - a.g) * (b.g - a.g) + (b.b - a.b) * (b.b - a.b) + (b.a - a.a) * (b.a - a.a))
		};
		public static readonly TweenMath<Rect> Rect = new TweenMath<Rect>
		{
			Lerp = (a, b, t) => new UnityEngine.Rect(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.width + (b.width - a.width) * t, a.height + (b.height - a.height) * t),
			Add = (a, b) => new UnityEngine.Rect(a.x + b.x, a.y + b.y, a.width + b.width, a.height + b.height),
			Subtract = (a, b) => new UnityEngine.Rect(a.x - b.x, a.y - b.y, a.width - b.width, a.height - b.height),
			Distance = (a, b) => UnityEngine.Vector2.Distance(a.position, b.position)
		};
		/// <summary>Text typed out: the end text replaces the start text character by character.</summary>
		public static readonly TweenMath<string> Text = new TweenMath<string>
		{
			Lerp = (a, b, t) =>
			{
				a = a ?? ""; b = b ?? "";
				int n = (int)Math.Round(b.Length * Mathf.Clamp01(t));
				return b.Substring(0, n) + (a.Length > n ? a.Substring(n) : "");
			},
			Add = (a, b) => a + b, Subtract = (a, b) => a, Distance = (a, b) => Math.Max((a ?? "").Length, (b ?? "").Length)
		};
	}

	internal sealed class ValueTweener<T> : Tweener
	{
		readonly DOGetter<T> m_getter;
		readonly DOSetter<T> m_setter;
		readonly TweenMath<T> m_math;
		readonly bool m_blendable;
		T m_start, m_end, m_endSet, m_lastBlend;
		bool m_startedUp, m_startFixed, m_from, m_fromRelative;
		/// <summary>Runs once when the start value is taken (shortcuts that need more of the target's state).</summary>
		internal Action<ValueTweener<T>> m_onStartup;
		/// <summary>Turns a rendered value before it is set (snapping, shortest-way rotation).</summary>
		internal Func<T, T> m_filter;

		internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, TweenMath<T> math, bool blendable = false) : base(duration)
		{
			m_getter = getter; m_setter = setter; m_math = math; m_blendable = blendable;
			m_end = m_endSet = endValue;
		}

		internal T StartValue { get { return m_start; } set { m_start = value; } }
		internal T EndValue { get { return m_end; } set { m_end = value; } }

		internal override void Startup()
		{
			if (m_startedUp) return;
			m_startedUp = true;
			if (m_blendable)
			{
				if (!m_startFixed) m_start = default(T);
				m_lastBlend = m_start;
			}
			else if (m_from)
			{
				m_end = m_getter();
				m_start = m_fromRelative ? m_math.Add(m_end, m_endSet) : m_endSet;
			}
			else
			{
				if (!m_startFixed) m_start = m_getter();
				m_end = m_relative ? m_math.Add(m_start, m_endSet) : m_endSet;
			}
			m_onStartup?.Invoke(this);
			if (m_speedBased)
			{
				float speed = m_duration;
				m_duration = speed > 0 ? m_math.Distance(m_start, m_end) / speed : 0f;
				m_owner?.Recalculate();
			}
		}

		internal override void SetFrom(bool isRelative)
		{
			m_from = true; m_fromRelative = isRelative;
			m_startedUp = false;
			Startup();
			Set(m_start);
		}

		internal override void RenderLoop(int loop, float local, bool fire)
		{
			float fraction = m_duration > 0 ? Directional(loop, local) / m_duration : (m_loopType == LoopType.Yoyo && (loop & 1) == 1 ? 0f : 1f);
			T start = m_start, end = m_end;
			if (m_loopType == LoopType.Incremental && loop > 0)
			{
				var change = m_math.Subtract(m_end, m_start);
				for (int i = 0; i < loop; i++) { start = m_math.Add(start, change); end = m_math.Add(end, change); }
			}
			Set(m_math.Lerp(start, end, Eased(fraction)));
		}

		void Set(T value)
		{
			if (m_filter != null) value = m_filter(value);
			if (m_blendable)
			{
				var delta = m_math.Subtract(value, m_lastBlend);
				m_lastBlend = value;
				m_setter(delta);
			}
			else m_setter(value);
		}

		static T Convert(object value)
		{
			if (value is T t) return t;
			return (T)System.Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The new start value is converted to the tween's type if it has another one (an int 2
		/// given to a float tween becomes 2f), where DOTween logs a type error and changes nothing.
		/// The tween also keeps its position here, while DOTween rewinds it to the start without
		/// pausing it.
		/// </summary>
		public override Tweener ChangeStartValue(object newStartValue, float newDuration = -1f)
		{
			m_start = Convert(newStartValue);
			m_startFixed = true;
			if (m_blendable) m_lastBlend = m_start;
			if (newDuration > 0) m_duration = newDuration;
			m_owner?.Recalculate();
			return this;
		}

		/// <summary>
		/// As with ChangeStartValue, a value of another type is converted rather than rejected, and
		/// the tween is not rewound as it is in DOTween.
		/// </summary>
		public override Tweener ChangeEndValue(object newEndValue, float newDuration = -1f, bool snapStartValue = false)
		{
			m_endSet = m_end = Convert(newEndValue);
			if (m_startedUp && m_relative && !m_blendable) m_end = m_math.Add(m_start, m_endSet);
			if (snapStartValue && !m_blendable) { m_start = m_getter(); m_startFixed = true; }
			if (newDuration > 0) m_duration = newDuration;
			m_owner?.Recalculate();
			return this;
		}

		public override Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1f)
		{
			ChangeStartValue(newStartValue);
			return ChangeEndValue(newEndValue, newDuration);
		}
	}

	/// <summary>A tweener whose render is a function of its eased position (punches and shakes, which end where they began).</summary>
	internal sealed class FuncTweener : Tweener
	{
		readonly Action<float> m_render;
		internal Action m_onStartup;
		bool m_startedUp;

		internal FuncTweener(float duration, Action<float> render) : base(duration) { m_render = render; m_ease = Ease.Linear; }

		internal override void Startup()
		{
			if (m_startedUp) return;
			m_startedUp = true;
			m_onStartup?.Invoke();
		}
		internal override void RenderLoop(int loop, float local, bool fire)
		{
			float fraction = m_duration > 0 ? Directional(loop, local) / m_duration : 1f;
			m_render(Eased(fraction));
		}
		internal override void SetFrom(bool isRelative) { }
		public override Tweener ChangeStartValue(object newStartValue, float newDuration = -1f) { if (newDuration > 0) m_duration = newDuration; return this; }
		public override Tweener ChangeEndValue(object newEndValue, float newDuration = -1f, bool snapStartValue = false) { if (newDuration > 0) m_duration = newDuration; return this; }
		public override Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1f) { if (newDuration > 0) m_duration = newDuration; return this; }
	}
}
