// Stand-in for DOTween's shortcut extension methods (ShortcutExtensions and the UI, sprite and camera modules): DOxxx
// tweens of a component's values (Transform position/rotation/scale, punches, shakes and blendable moves; RectTransform
// anchors, pivot and size; Graphic/Image/Text/SpriteRenderer colour, fade, fill and text; CanvasGroup alpha;
// LayoutElement sizes; ScrollRect positions; Camera size), each with the component as its target, and DOKill /
// DOComplete for the tweens of a target.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		static T Target<T>(T tween, object target) where T : Tween { tween.target = target; return tween; }
		static Tweener Float(object target, DG.Tweening.Core.DOGetter<float> get, DG.Tweening.Core.DOSetter<float> set, float end, float duration, bool snapping = false)
		{
			var t = new ValueTweener<float>(get, set, end, duration, TweenMaths.Float);
			if (snapping) t.m_filter = v => Mathf.Round(v);
			return Target(t, target);
		}
		static Tweener Vec2(object target, DG.Tweening.Core.DOGetter<Vector2> get, DG.Tweening.Core.DOSetter<Vector2> set, Vector2 end, float duration, bool snapping = false)
		{
			var t = new ValueTweener<Vector2>(get, set, end, duration, TweenMaths.Vector2);
			if (snapping) t.m_filter = v => new Vector2(Mathf.Round(v.x), Mathf.Round(v.y));
			return Target(t, target);
		}
		static Tweener Vec3(object target, DG.Tweening.Core.DOGetter<Vector3> get, DG.Tweening.Core.DOSetter<Vector3> set, Vector3 end, float duration, bool snapping = false, bool blendable = false)
		{
			var t = new ValueTweener<Vector3>(get, set, end, duration, TweenMaths.Vector3, blendable);
			if (snapping) t.m_filter = v => new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
			return Target(t, target);
		}
		static Tweener Col(object target, DG.Tweening.Core.DOGetter<Color> get, DG.Tweening.Core.DOSetter<Color> set, Color end, float duration, bool blendable = false)
		{
			return Target(new ValueTweener<Color>(get, set, end, duration, TweenMaths.Color, blendable), target);
		}
		static Tweener Alpha(object target, Func<Color> get, Action<Color> set, float end, float duration)
		{
			return Float(target, () => get().a, a => { var c = get(); c.a = a; set(c); }, end, duration);
		}

		// Transform: position
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) { return Vec3(target, () => target.position, v => target.position = v, endValue, duration, snapping); }
		public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) { return Float(target, () => target.position.x, x => { var p = target.position; p.x = x; target.position = p; }, endValue, duration, snapping); }
		public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) { return Float(target, () => target.position.y, y => { var p = target.position; p.y = y; target.position = p; }, endValue, duration, snapping); }
		public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false) { return Float(target, () => target.position.z, z => { var p = target.position; p.z = z; target.position = p; }, endValue, duration, snapping); }
		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) { return Vec3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping); }
		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) { return Float(target, () => target.localPosition.x, x => { var p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration, snapping); }
		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) { return Float(target, () => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration, snapping); }
		public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false) { return Float(target, () => target.localPosition.z, z => { var p = target.localPosition; p.z = z; target.localPosition = p; }, endValue, duration, snapping); }
		public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false) { return Vec3(target, null, d => target.position += d, byValue, duration, snapping, true); }
		public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false) { return Vec3(target, null, d => target.localPosition += d, byValue, duration, snapping, true); }

		// Transform: rotation (euler angles; Fast takes the shortest way, the AxisAdd modes add to the current rotation)
		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) { return Rotation(target, false, endValue, duration, mode); }
		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) { return Rotation(target, true, endValue, duration, mode); }
		public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration) { return Rotation(target, false, endValue.eulerAngles, duration, RotateMode.Fast); }
		public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration) { return Rotation(target, true, endValue.eulerAngles, duration, RotateMode.Fast); }
		static Tweener Rotation(Transform target, bool local, Vector3 endValue, float duration, RotateMode mode)
		{
			if (mode == RotateMode.WorldAxisAdd || mode == RotateMode.LocalAxisAdd)
			{
				Quaternion baseRotation = Quaternion.identity;
				var added = Vec3(target, () => Vector3.zero, v =>
				{
					if (mode == RotateMode.LocalAxisAdd) target.localRotation = baseRotation * Quaternion.Euler(v);
					else target.rotation = Quaternion.Euler(v) * baseRotation;
				}, endValue, duration);
				((ValueTweener<Vector3>)added).m_onStartup = _ => baseRotation = mode == RotateMode.LocalAxisAdd ? target.localRotation : target.rotation;
				return added;
			}
			var t = Vec3(target, () => local ? target.localEulerAngles : target.eulerAngles, v =>
			{
				if (local) target.localRotation = Quaternion.Euler(v); else target.rotation = Quaternion.Euler(v);
			}, endValue, duration);
			if (mode == RotateMode.Fast)
				((ValueTweener<Vector3>)t).m_onStartup = vt =>
				{
					var s = vt.StartValue; var e = vt.EndValue;
					vt.EndValue = new Vector3(s.x + Mathf.DeltaAngle(s.x, e.x), s.y + Mathf.DeltaAngle(s.y, e.y), s.z + Mathf.DeltaAngle(s.z, e.z));
				};
			return t;
		}
		public static Tweener DOBlendableRotateBy(this Transform target, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return Vec3(target, null, d => target.rotation = target.rotation * Quaternion.Euler(d), byValue, duration, false, true);
		}
		public static Tweener DOBlendableLocalRotateBy(this Transform target, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return Vec3(target, null, d => target.localRotation = target.localRotation * Quaternion.Euler(d), byValue, duration, false, true);
		}

		// Transform: scale
		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) { return Vec3(target, () => target.localScale, v => target.localScale = v, endValue, duration); }
		public static Tweener DOScale(this Transform target, float endValue, float duration) { return target.DOScale(new Vector3(endValue, endValue, endValue), duration); }
		public static Tweener DOScaleX(this Transform target, float endValue, float duration) { return Float(target, () => target.localScale.x, x => { var s = target.localScale; s.x = x; target.localScale = s; }, endValue, duration); }
		public static Tweener DOScaleY(this Transform target, float endValue, float duration) { return Float(target, () => target.localScale.y, y => { var s = target.localScale; s.y = y; target.localScale = s; }, endValue, duration); }
		public static Tweener DOScaleZ(this Transform target, float endValue, float duration) { return Float(target, () => target.localScale.z, z => { var s = target.localScale; s.z = z; target.localScale = s; }, endValue, duration); }
		public static Tweener DOBlendableScaleBy(this Transform target, Vector3 byValue, float duration) { return Vec3(target, null, d => target.localScale += d, byValue, duration, false, true); }

		// Transform: punches (a blow towards the punch that swings back vibrato times, elasticity 0..1 of the swing past the
		// start, fading to the start value) and shakes (random offsets up to the strength, fading out if asked)
		public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
		{
			return Punch(target, () => target.localPosition, v => target.localPosition = snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v, punch, duration, vibrato, elasticity);
		}
		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			return Punch(target, () => target.localScale, v => target.localScale = v, punch, duration, vibrato, elasticity);
		}
		public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			return Punch(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), punch, duration, vibrato, elasticity);
		}
		internal static Tweener Punch(object target, Func<Vector3> get, Action<Vector3> set, Vector3 punch, float duration, int vibrato, float elasticity)
		{
			Vector3 start = Vector3.zero;
			elasticity = Mathf.Clamp01(elasticity);
			var t = new FuncTweener(duration, f =>
			{
				float wave = Mathf.Sin(f * Mathf.PI * Math.Max(1, vibrato));
				if (wave < 0) wave *= elasticity;
				set(start + punch * (wave * (1f - f)));
			});
			t.m_onStartup = () => start = get();
			return Target(t, target);
		}

		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			return target.DOShakePosition(duration, new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut);
		}
		public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			return Shake(target, () => target.localPosition, v => target.localPosition = snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v, strength, duration, vibrato, fadeOut);
		}
		public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
		{
			return target.DOShakeRotation(duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut);
		}
		public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
		{
			return Shake(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), strength, duration, vibrato, fadeOut);
		}
		public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
		{
			return Shake(target, () => target.localScale, v => target.localScale = v, new Vector3(strength, strength, strength), duration, vibrato, fadeOut);
		}
		/// <summary>
		/// Each frame takes a new random offset on each axis, so vibrato and randomness have no
		/// effect in this stub. In DOTween, vibrato sets how many shakes there are and randomness
		/// sets how much their directions vary.
		/// </summary>
		internal static Tweener Shake(object target, Func<Vector3> get, Action<Vector3> set, Vector3 strength, float duration, int vibrato, bool fadeOut)
		{
			Vector3 start = Vector3.zero;
			var t = new FuncTweener(duration, f =>
			{
				if (f >= 1f) { set(start); return; }
				float k = fadeOut ? 1f - f : 1f;
				var offset = new Vector3(UnityEngine.Random.Range(-1f, 1f) * strength.x, UnityEngine.Random.Range(-1f, 1f) * strength.y, UnityEngine.Random.Range(-1f, 1f) * strength.z);
				set(start + offset * k);
			});
			t.m_onStartup = () => start = get();
			return Target(t, target);
		}

		// RectTransform
		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) { return Vec2(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, snapping); }
		public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) { return Float(target, () => target.anchoredPosition.x, x => { var p = target.anchoredPosition; p.x = x; target.anchoredPosition = p; }, endValue, duration, snapping); }
		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) { return Float(target, () => target.anchoredPosition.y, y => { var p = target.anchoredPosition; p.y = y; target.anchoredPosition = p; }, endValue, duration, snapping); }
		public static Tweener DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration, bool snapping = false) { return Vec3(target, () => target.anchoredPosition3D, v => target.anchoredPosition3D = v, endValue, duration, snapping); }
		public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) { return Vec2(target, () => target.anchorMin, v => target.anchorMin = v, endValue, duration, snapping); }
		public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) { return Vec2(target, () => target.anchorMax, v => target.anchorMax = v, endValue, duration, snapping); }
		public static Tweener DOPivot(this RectTransform target, Vector2 endValue, float duration) { return Vec2(target, () => target.pivot, v => target.pivot = v, endValue, duration); }
		public static Tweener DOPivotX(this RectTransform target, float endValue, float duration) { return Float(target, () => target.pivot.x, x => target.pivot = new Vector2(x, target.pivot.y), endValue, duration); }
		public static Tweener DOPivotY(this RectTransform target, float endValue, float duration) { return Float(target, () => target.pivot.y, y => target.pivot = new Vector2(target.pivot.x, y), endValue, duration); }
		public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) { return Vec2(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, snapping); }
		/// <summary>
		/// The snapping argument is ignored in this stub, so the anchored position is never
		/// rounded; DOTween rounds it to whole values when snapping is true.
		/// </summary>
		public static Tweener DOPunchAnchorPos(this RectTransform target, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
		{
			return Punch(target, () => target.anchoredPosition, v => target.anchoredPosition = v, punch, duration, vibrato, elasticity);
		}
		/// <summary>
		/// Snapping and randomness are ignored in this stub, unlike DOTween, which rounds to whole
		/// values when snapping is true and uses randomness to vary the shake directions.
		/// </summary>
		public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			return Shake(target, () => target.anchoredPosition, v => target.anchoredPosition = v, new Vector3(strength, strength, 0f), duration, vibrato, fadeOut);
		}

		// UI graphics (Image, Text, TextMesh Pro texts ...), CanvasGroup, LayoutElement, ScrollRect
		public static Tweener DOColor(this Graphic target, Color endValue, float duration) { return Col(target, () => target.color, c => target.color = c, endValue, duration); }
		public static Tweener DOFade(this Graphic target, float endValue, float duration) { return Alpha(target, () => target.color, c => target.color = c, endValue, duration); }
		public static Tweener DOBlendableColor(this Graphic target, Color endValue, float duration)
		{
			var t = (ValueTweener<Color>)Col(target, null, d => target.color += d, endValue, duration, true);
			t.m_onStartup = vt => vt.EndValue = endValue - target.color;
			return t;
		}
		public static Tweener DOFillAmount(this Image target, float endValue, float duration) { return Float(target, () => target.fillAmount, v => target.fillAmount = v, Mathf.Clamp01(endValue), duration); }
		/// <summary>
		/// richTextEnabled, scrambleMode and scrambleChars are all ignored in this stub. DOTween
		/// skips over rich-text tags when richTextEnabled is true, and shows scrambled characters
		/// in the part of the text not yet written when a scramble mode is set.
		/// </summary>
		public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
		{
			return Target(new ValueTweener<string>(() => target.text, s => target.text = s, endValue, duration, TweenMaths.Text), target);
		}
		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) { return Float(target, () => target.alpha, a => target.alpha = a, endValue, duration); }
		public static Tweener DOFlexibleSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
		{
			return Vec2(target, () => new Vector2(target.flexibleWidth, target.flexibleHeight), v => { target.flexibleWidth = v.x; target.flexibleHeight = v.y; }, endValue, duration, snapping);
		}
		public static Tweener DOMinSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
		{
			return Vec2(target, () => new Vector2(target.minWidth, target.minHeight), v => { target.minWidth = v.x; target.minHeight = v.y; }, endValue, duration, snapping);
		}
		public static Tweener DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
		{
			return Vec2(target, () => new Vector2(target.preferredWidth, target.preferredHeight), v => { target.preferredWidth = v.x; target.preferredHeight = v.y; }, endValue, duration, snapping);
		}
		public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false) { return Float(target, () => target.horizontalNormalizedPosition, v => target.horizontalNormalizedPosition = v, endValue, duration, snapping); }
		public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false) { return Float(target, () => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = v, endValue, duration, snapping); }
		public static Tweener DONormalizedPos(this ScrollRect target, Vector2 endValue, float duration, bool snapping = false)
		{
			return Vec2(target, () => new Vector2(target.horizontalNormalizedPosition, target.verticalNormalizedPosition), v => { target.horizontalNormalizedPosition = v.x; target.verticalNormalizedPosition = v.y; }, endValue, duration, snapping);
		}

		// Sprites, materials, cameras, audio
		public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration) { return Col(target, () => target.color, c => target.color = c, endValue, duration); }
		public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) { return Alpha(target, () => target.color, c => target.color = c, endValue, duration); }
		public static Tweener DOBlendableColor(this SpriteRenderer target, Color endValue, float duration)
		{
			var t = (ValueTweener<Color>)Col(target, null, d => target.color += d, endValue, duration, true);
			t.m_onStartup = vt => vt.EndValue = endValue - target.color;
			return t;
		}
		public static Tweener DOColor(this Material target, Color endValue, float duration) { return Col(target, () => target.color, c => target.color = c, endValue, duration); }
		public static Tweener DOColor(this Material target, Color endValue, string property, float duration) { return Col(target, () => target.GetColor(property), c => target.SetColor(property, c), endValue, duration); }
		public static Tweener DOFade(this Material target, float endValue, float duration) { return Alpha(target, () => target.color, c => target.color = c, endValue, duration); }
		public static Tweener DOFloat(this Material target, float endValue, string property, float duration) { return Float(target, () => target.GetFloat(property), v => target.SetFloat(property, v), endValue, duration); }
		public static Tweener DOOrthoSize(this Camera target, float endValue, float duration) { return Float(target, () => target.orthographicSize, v => target.orthographicSize = v, endValue, duration); }
		public static Tweener DOFieldOfView(this Camera target, float endValue, float duration) { return Float(target, () => target.fieldOfView, v => target.fieldOfView = v, endValue, duration); }
		public static Tweener DOFade(this AudioSource target, float endValue, float duration) { return Float(target, () => target.volume, v => target.volume = v, Mathf.Clamp01(endValue), duration); }
		public static Tweener DOPitch(this AudioSource target, float endValue, float duration) { return Float(target, () => target.pitch, v => target.pitch = v, endValue, duration); }

		// The tweens of a target
		public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
		public static int DOKill(this Material target, bool complete = false) { return DOTween.Kill(target, complete); }
		public static int DOComplete(this Component target, bool withCallbacks = false) { return DOTween.Complete(target, withCallbacks); }
		public static int DOComplete(this Material target, bool withCallbacks = false) { return DOTween.Complete(target, withCallbacks); }
		public static int DOPause(this Component target) { return DOTween.Pause(target); }
		public static int DOPlay(this Component target) { return DOTween.Play(target); }
		public static int DORestart(this Component target, bool includeDelay = true) { return DOTween.Restart(target, includeDelay); }
		public static int DOGoto(this Component target, float to, bool andPlay = false)
		{
			int n = 0;
			foreach (var t in DOTweenDriver.Alive().Where(t => Equals(t.target, target) || Equals(t.id, target)).ToList()) { t.Goto(to, andPlay); n++; }
			return n;
		}
	}
}
