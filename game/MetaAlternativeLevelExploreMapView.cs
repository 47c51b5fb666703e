using System.Collections.Generic;
using System.Linq;
using AM.MetaSystem;
using AM.WindowSystem;
using LandaBex;
using DigitalRubyShared;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class MetaAlternativeLevelExploreMapView : MetaView<MetaLevelPath>
{
#pragma warning disable 649
	
	[SerializeField]
	private GameObject[] m_pathCompleteGroup;
	[SerializeField]
	private GameObject[] m_pathIncompleteGroup;
	[SerializeField]
	private GameObject[] m_pathActiveGroup;
	[SerializeField]
	private Image m_progressBar;

	/// <summary>
	/// Use this instead of the listener (due to overlaying issue)
	/// </summary>
	[SerializeField] 
	private List<Collider> m_interactionColliders = new List<Collider>();
	
	/// <summary>
	/// Prevents duplicated gesture recognizers.
	/// </summary>
	private bool m_recognizersCreated = false;
	
	/// <summary>
	/// All created gesture events need to be deregistered from FingersScript.
	/// We want to destroy map background view anyway, thus it will clean
	/// useless recognizers from there all time. To prevent this, we keep all
	/// recognizers in the list and destroy it.
	/// </summary>
	private List<TapGestureRecognizer> m_recognizers = new List<TapGestureRecognizer>();

#pragma warning restore 649

	protected override void OnInitialize()
	{
		base.OnInitialize();

		gameObject.AddComponent<MetaBackgroundActiveView>().Refresh();
	}

	private TapGestureRecognizer CreateGestureRecognizerForCollider(Collider collider)
	{
		if (collider == null)
		{
			return null;
		}

		// One recognizer per collider, bound to that collider's object so only taps on it fire.
		var recognizer = new TapGestureRecognizer
		{
			NumberOfTapsRequired = 1, PlatformSpecificView = collider.gameObject
		};

		recognizer.StateUpdated += (GestureRecognizer g) => {
			if (g.State == GestureRecognizerState.Ended) {
				OnInteract();
			}
		};

		return recognizer;
	}

	private void CreateRecognizersIfNeeded()
	{
		if (m_recognizersCreated)
		{
			return;
		}

		// Set before the loop so a later OnChanged never adds a second set of recognizers, even if
		// some colliders are null.
		m_recognizersCreated = true;

		foreach (var collider in m_interactionColliders)
		{
			if (collider == null)
			{
				continue;
			}

			TapGestureRecognizer recognizer = CreateGestureRecognizerForCollider(collider);
			
			if (recognizer != null)
			{
				FingersScript.Instance.AddGesture(recognizer);
				
				// for cleanup purposes
				m_recognizers.Add(recognizer);
			}
		}
	}

	protected override void OnFinalize()
	{
		base.OnFinalize();
		
		// Cleared so that if this view is used again, the recognizers are recreated on the next
		// unlocked change.
		m_recognizersCreated = false;
		
		// The gesture system may already be destroyed during shutdown; the list is still cleared
		// either way.
		if (FingersScript.HasInstance)
		{
			foreach (var g in m_recognizers)
			{
				FingersScript.Instance.RemoveGesture(g);
			}
		}

		m_recognizers.Clear();
	}

	private void OnInteract()
	{
		var path  = GetObject();
		// A finished path opens its last level; otherwise it opens the level currently being
		// played.
		var level = path.IsFinished ? path.LastPathLevel : path.CurrLevel;

		if (WindowManager.Initialized)
		{
			WindowManager.Instance.OpenWindow<MetaWindow_AlternativeLevelExplore>(new MetaAlternativeLevelExploreContext
			{
				Level = level,
				AnimateProgressBar = false,
				Path = path
			});
		}
	}

	protected override void OnChanged()
	{
		var path = GetObject();

		if (path == null)
		{
			return;
		}

		Helpers.SetActive(m_pathActiveGroup, !path.Locked);
		Helpers.SetActive(m_pathCompleteGroup, !path.Locked && path.IsFinished);
		Helpers.SetActive(m_pathIncompleteGroup, !path.Locked && !path.IsFinished);

		int pathCount = path.PathLevelCount;
			
		// Counts levels already done, for example current level 3 of 5 gives a fill of 2/5 = 0.4.
		Helpers.SetImageFill(m_progressBar, (path.CurrLevelNumber - 1) / (float)pathCount);
		
		// Taps are only hooked up once the path is unlocked, so a locked path ignores input.
		if (!path.Locked)
			CreateRecognizersIfNeeded();
	}
}
