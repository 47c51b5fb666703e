/*
 * Shows a hatch quest on the map by lazy-loading the quest's egg prefab and instantiating it under
 * this view. A tap opens the hatch or speed-up window, and the view destroys itself once the quest
 * is done or finished. Acquire always calls Release first, then starts a coroutine that loads the
 * prefab. Release stops that coroutine, destroys any egg instance and frees the loader. OnChanged
 * reloads only when the quest state differs from the last state seen.
 */
using System;
using System.Collections;
using AM.MetaSystem;
using AM.WindowSystem;
using DigitalRubyShared;
using JetBrains.Annotations;
using MetaModel;
using UnityEngine;

public class MetaDragonEggMapView : MetaView<MetaHatchQuest>
{
	#region Config

	[SerializeField] private Collider m_interactObject;
	
	#endregion

	/// <summary>
	/// Created in RegisterInput during initialization and removed from FingersScript in OnDestroy.
	/// </summary>
	private TapGestureRecognizer m_tapGestureRecognizer;
	
	private MetaHatchQuest m_quest;
	
	private Coroutine m_loadCoroutine;

	[CanBeNull]
	private LazyUtils.AutoLazyPrefabLoader m_eggPrefabLoader;

	[CanBeNull]
	private GameObject m_eggInstance;

	/// <summary>
	/// Compared in OnChanged so that changes which leave the quest state unchanged do not reload
	/// the egg.
	/// </summary>
	private MetaQuest.QuestState m_lastState;

	#region MonoBehaviour

	protected override void OnInitialize()
	{
		base.OnInitialize();
		
		RegisterInput();
		Acquire();
		
		HandleQuestStateChange();
	}

	private void OnDestroy()
	{
		if (m_tapGestureRecognizer != null && FingersScript.HasInstance)
		{
			FingersScript.Instance.RemoveGesture(m_tapGestureRecognizer);
		}
	}

	#endregion

	#region MetaView

	protected override void OnObjectChanged()
	{
		base.OnObjectChanged();
		
		Acquire();
		HandleQuestStateChange();
	}

	protected override void OnObjectReset()
	{
		base.OnObjectReset();
		
		Release();
	}

	protected override void OnChanged()
	{
		base.OnChanged();

		if (m_quest == null)
			return;

		if (m_quest.State == m_lastState)
			return;

		m_lastState = m_quest.State;

		Acquire();
		HandleQuestStateChange();
	}

	#endregion

	// Load egg
	private void Acquire()
	{
		// Releasing first keeps LoadCoroutine's precondition of a null loader; without it a second
		// Acquire would throw there.
		Release();

		m_quest = GetObject();

		if (m_quest == null)
		{
			return;
		}

		m_loadCoroutine = StartCoroutine(LoadCoroutine());
	}

	private void Release()
	{
		if (m_loadCoroutine != null)
		{
			StopCoroutine(m_loadCoroutine);
			m_loadCoroutine = null;
		}

		if (m_eggInstance != null)
		{
			Destroy(m_eggInstance);
			m_eggInstance = null;
		}

		m_eggPrefabLoader?.Release();
		m_eggPrefabLoader = null;
	}

	private IEnumerator LoadCoroutine()
	{
		if (m_eggPrefabLoader != null)
		{
			throw new InvalidOperationException("MetaDragonEggMapView - loader is not released");
		}

		var eggPrefab = m_quest.GetEggPrefab();

		if (eggPrefab != null)
		{
			m_eggPrefabLoader = new LazyUtils.AutoLazyPrefabLoader(eggPrefab);

			yield return m_eggPrefabLoader;
			
			InitPrefab();
		}
	}

	private void InitPrefab()
	{
		m_eggInstance = Instantiate(m_eggPrefabLoader.Asset, transform);

		var dragonEggFoundOnMapInstance = GetComponent<DragonEggFoundOnMapInstance>();

		// The found-on-map component is initialized only while the quest is working and the
		// component is present.
		if (m_quest.IsWorking && dragonEggFoundOnMapInstance != null)
		{
			dragonEggFoundOnMapInstance.Init();
		}
	}

	#region UI interactions

	private void OnInteract(GestureRecognizer gesture)
	{
		// Taps before the quest starts are ignored. A working quest opens the hatch window;
		// otherwise the speed-up window opens, but only if the window manager is initialized.
		if (!GetObject().WasStarted)
		{
			return;
		}

		if (GetObject().IsWorking)
		{
			WindowManager.Instance.OpenWindow<MetaWindow_HatchEgg>(GetObject());
		}
		else
		{
			if (WindowManager.Initialized)
			{
				WindowManager.Instance.OpenWindow<MetaWindow_HatchSpeedUp>(new MetaHatchQuestContext(GetObject()));	
			}
		}
	}
	#endregion
	
	// Hide (destroy) map if quest is done
	private void HandleQuestStateChange()
	{
		if (GetObject() != null && (GetObject().IsDone || GetObject().IsFinished))
		{
			Release();
			// Deactivates immediately, because Destroy only takes effect at the end of the frame.
			gameObject.SetActive(false);
			
			Destroy(gameObject);
		}
	}

	private void RegisterInput()
	{
		if (m_interactObject != null)
		{
			m_tapGestureRecognizer = new TapGestureRecognizer();
			m_tapGestureRecognizer.PlatformSpecificView = m_interactObject.gameObject;
			m_tapGestureRecognizer.NumberOfTapsRequired = 1;
			m_tapGestureRecognizer.StateUpdated += (GestureRecognizer g) =>
			{
				if (g.State == GestureRecognizerState.Ended)
				{
					OnInteract(g);
				}
			};

			FingersScript.Instance.AddGesture(m_tapGestureRecognizer);
		}
	}
}
