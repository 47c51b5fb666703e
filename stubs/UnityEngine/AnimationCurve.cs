// Stand-in for Unity's AnimationCurve, Keyframe and WrapMode: a curve of keys evaluated by cubic Hermite
// interpolation between keys (each key's tangents), with the wrap modes applied outside the keys' time range.
using System;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	[Serializable]
	public struct Keyframe
	{
		/// <summary>
		/// Keyframes here hold no tangent weights or weighted mode, so Evaluate always uses
		/// unweighted Hermite segments; Unity's Keyframe also carries inWeight, outWeight and
		/// weightedMode.
		/// </summary>
		[SerializeField] float m_Time, m_Value, m_InTangent, m_OutTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
		}

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
	}

	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] Keyframe[] m_Curve = new Keyframe[0];

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
		public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_Curve.Clone(); }
			set { m_Curve = value == null ? new Keyframe[0] : (Keyframe[])value.Clone(); Array.Sort(m_Curve, (a, b) => a.time.CompareTo(b.time)); }
		}
		public int length { get { return m_Curve.Length; } }
		public Keyframe this[int index] { get { return m_Curve[index]; } }

		public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
		public int AddKey(Keyframe key)
		{
			foreach (var k in m_Curve) if (k.time == key.time) return -1;
			var list = new System.Collections.Generic.List<Keyframe>(m_Curve) { key };
			keys = list.ToArray();
			return Array.FindIndex(m_Curve, k => k.time == key.time);
		}
		public int MoveKey(int index, Keyframe key) { RemoveKey(index); return AddKey(key); }
		public void RemoveKey(int index)
		{
			var list = new System.Collections.Generic.List<Keyframe>(m_Curve);
			list.RemoveAt(index);
			m_Curve = list.ToArray();
		}

		public float Evaluate(float time)
		{
			if (m_Curve.Length == 0) return 0f;
			if (m_Curve.Length == 1) return m_Curve[0].value;
			float start = m_Curve[0].time, end = m_Curve[m_Curve.Length - 1].time, span = end - start;
			if (time < start) time = Wrap(time, start, span, preWrapMode);
			else if (time > end) time = Wrap(time, start, span, postWrapMode);
			if (time <= start) return m_Curve[0].value;
			if (time >= end) return m_Curve[m_Curve.Length - 1].value;
			int i = 1;
			while (m_Curve[i].time < time) i++;
			Keyframe k0 = m_Curve[i - 1], k1 = m_Curve[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * k0.value + (s3 - 2 * s2 + s) * dt * k0.outTangent
				+ (-2 * s3 + 3 * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
		}

		static float Wrap(float time, float start, float span, WrapMode mode)
		{
			if (span <= 0f) return start;
			switch (mode)
			{
				case WrapMode.Loop: return start + Mathf.Repeat(time - start, span);
				case WrapMode.PingPong: return start + Mathf.PingPong(time - start, span);
				default: return Mathf.Clamp(time, start, start + span);
			}
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			// With equal times this builds two keys at the same time with zero slope; Unity
			// returns a one-key curve then.
			float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}
		/// <summary>
		/// EaseInOut likewise keeps both keys when the times are equal, where Unity gives a single
		/// key.
		/// </summary>
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}
		public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
		{
			return new AnimationCurve(new Keyframe(timeStart, value, 0f, 0f), new Keyframe(timeEnd, value, 0f, 0f));
		}
	}
}
