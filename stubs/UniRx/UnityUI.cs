// Stands in for UniRx's UI bridges: Button.OnClickAsObservable (UnityEvent listeners as a stream) and
// SubscribeToText (each item's text written to a TextMesh Pro label).
using System;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UniRx
{
	public static class UnityUIComponentExtensions
	{
		/// <summary>Each click of the button (a listener on onClick while subscribed).</summary>
		public static IObservable<Unit> OnClickAsObservable(this Button button)
		{
			return Observable.Create<Unit>(observer =>
			{
				UnityAction listener = () => observer.OnNext(Unit.Default);
				button.onClick.AddListener(listener);
				return Disposable.Create(() => button.onClick.RemoveListener(listener));
			});
		}

		public static IDisposable SubscribeToText<T>(this IObservable<T> source, TMP_Text text)
		{
			return source.Subscribe(x => text.text = x == null ? "" : x.ToString());
		}
	}
}
