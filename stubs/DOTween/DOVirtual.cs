// Stand-in for DOTween's DOVirtual (a tween of a plain value handed to a callback) and its settings extension SetUpdate.
namespace DG.Tweening
{
	public static class DOVirtual
	{
		public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
		{
			return new Tweener(from, to, duration, onVirtualUpdate);
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
		{
			t.m_independentUpdate = isIndependentUpdate;
			return t;
		}
	}
}
