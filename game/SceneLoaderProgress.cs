/*
 * Shows scene-load or bundle-download progress as a fill image and a percentage text. Start ties
 * the Mode property to the loading and download groups. After SceneLoader initializes, it follows
 * SceneLoader.Progress and polls BundleManager every second frame for required-bundle download
 * progress. While a download runs, the mode is Downloading and the bar follows the highest
 * fraction seen. When none remains, the bar snaps back to the last scene-load value.
 */
using System;
using System.Collections;
using AM.BundleSystem;
using AM.SceneSystem;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class SceneLoaderProgress : MonoBehaviour, ISceneLoadingElement
{
	private enum ProgressMode
	{
		Loading,
		Downloading,
	}

	[SerializeField]
	private Image m_progressImage;

	[SerializeField]
	private TMPro.TextMeshProUGUI m_progressText;

	[SerializeField]
	private GameObject[] m_progressGroup;

	[SerializeField]
	private GameObject[] m_downloadGroup;

	[SerializeField]
	private GameObject[] m_loadingGroup;

	private const float m_fillSpeed = 0.15f;

	private const float m_maxTweenTime = 2f;

	private readonly ReactiveProperty<ProgressMode> Mode = new ReactiveProperty<ProgressMode>(ProgressMode.Loading);

	private BundleDownloadProgress m_bundleDownloadProgress;

	private float m_currentValue;

	private float m_currentLoadingValue;

	/// <summary>
	/// Starts at float.MinValue so the first download fraction always passes the check; it is reset
	/// on disable.
	/// </summary>
	private float m_maxDownloadProgress = float.MinValue;

	private Tween m_tweener;

	/// <summary>
	/// True while a fill tween plays or a tracked download is unfinished.
	/// </summary>
	public bool IsLoading()
	{
		return (m_tweener != null && m_tweener.IsPlaying()) || (m_bundleDownloadProgress != null && !m_bundleDownloadProgress.Done);
	}

	private IEnumerator Start()
	{
		UpdateProgress(0f, false);
		Mode.Subscribe(mode =>
		{
			switch (mode)
			{
				case ProgressMode.Loading:
					Helpers.SetActive(m_downloadGroup, false);
					Helpers.SetActive(m_loadingGroup, true);
					break;
				case ProgressMode.Downloading:
					Helpers.SetActive(m_loadingGroup, false);
					Helpers.SetActive(m_downloadGroup, true);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
			}
		});

		yield return SceneLoader.WaitUntilInitialized();
		
		SceneLoader.Instance.Progress.Subscribe(UpdateLoadingProgress).AddTo(this);
		this.OnDisableAsObservable().Subscribe(_ =>
		{
			Helpers.SetActive(m_progressGroup, false);
			UpdateProgress(0f, false);
			m_maxDownloadProgress = float.MinValue;
		}).AddTo(this);
		this.OnEnableAsObservable().Subscribe(_ =>
		{
			Helpers.SetActive(m_progressGroup, true);
		}).AddTo(this);
		
		
		Observable.IntervalFrame(2).Subscribe(_ =>
		{
			if (!BundleManager.Operational)
			{
				return;
			}

			if (m_bundleDownloadProgress == null || m_bundleDownloadProgress.Done)
			{
				// A new progress object is fetched only when there is none or the old one is Done.
				m_bundleDownloadProgress = BundleManager.Instance.GetProgressForAllRequiredNow(true);
			}

			if (m_bundleDownloadProgress == null)
			{
				if (Mode.Value != ProgressMode.Downloading)
				{
					return;
				}
				UpdateProgress(m_currentLoadingValue, false);
				Mode.Value = ProgressMode.Loading;
				return;
			}

			if (Mode.Value == ProgressMode.Loading)
			{
				Mode.Value = ProgressMode.Downloading;
			}

			float progress = m_bundleDownloadProgress.Progress;

			if (progress > m_maxDownloadProgress)
			{
				m_maxDownloadProgress = progress;
				UpdateProgress(progress, false);
			}
		}).AddTo(this);
	}

	private void UpdateLoadingProgress(float value)
	{
		m_currentLoadingValue = value;
		// Scene-load values are stored while downloading and applied when the mode returns to
		// Loading.
		if (enabled && Mode.Value == ProgressMode.Loading)
		{
			UpdateProgress(value);
		}
	}

	private void UpdateProgress(float targetValue, bool? animate = null)
	{
		if (m_tweener != null)
		{
			m_tweener.Kill();
			m_tweener = null;
		}

		targetValue = Mathf.Clamp01(targetValue);

		// With animate null, only an increase animates; a decrease or an equal value is set at
		// once.
		if (!(animate ?? targetValue > m_currentValue))
		{
			Helpers.SetText(m_progressText, $"{Mathf.RoundToInt(targetValue * 100f)}%");
			Helpers.SetImageFill(m_progressImage, targetValue);
			m_currentValue = targetValue;
			return;
		}

		// Example: moving from 0.2 to 0.5 takes 0.3 / 0.15 = 2 s. Moving from 0 to 1 would take
		// about 6.7 s, capped to 2 s.
		float timeToReachTarget = (targetValue - m_currentValue) / m_fillSpeed;
		timeToReachTarget = Mathf.Min(timeToReachTarget, m_maxTweenTime);

		if (m_progressImage != null)
		{
			m_progressImage.fillAmount = m_currentValue;
			// SetUpdate(true) runs the tween on unscaled time. The setter keeps m_currentValue in
			// step with the fill.
			m_tweener = DOTween.To(() => m_progressImage.fillAmount,
				value =>
				{
					m_currentValue = value;
					m_progressImage.fillAmount = value;
				}, targetValue, timeToReachTarget)
				.SetUpdate(true);
		}

		if (m_progressText == null)
		{
			return;
		}

		// With an image tween, the text follows it. Without an image, a separate 0..1 tween
		// interpolates the text alone.
		if (m_tweener != null)
		{
			m_tweener.onUpdate += () =>
			{
				Helpers.SetText(m_progressText, $"{Mathf.RoundToInt(100f * m_currentValue)}%");
			};
		}
		else
		{
			float startVal = m_currentValue;
			float endVal = targetValue;
			m_tweener = DOVirtual.Float(0f, 1f, timeToReachTarget,
				value =>
				{
					float progress = startVal + (endVal - startVal) * value;

					Helpers.SetText(m_progressText, $"{Mathf.RoundToInt(100f * progress)}%");
				}).SetUpdate(true);
		}
	}
}
