/*
 * Step that finishes when the player clicks any of a set of targets: UI buttons get onClick
 * listeners, colliders get single-tap gesture recognizers registered with FingersScript, and the
 * tutorial input blocker can optionally count as a click. Targets can be given directly or as
 * exposed-object assets that ActionManager resolves at run time. Resolver add and remove events
 * keep listeners and recognizers in step with exposed objects that appear or vanish while the step
 * runs. Every input path only sets a shared clicked flag, which OnRun polls once per frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DigitalRubyShared;
using AM.ActionSystem;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace AM.ActionSystem
{
	public class ActionStepWaitForClick : ActionStep
	{
		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private List<Button> m_buttons = new List<Button>();
		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private List<Collider> m_interactObjects = new List<Collider>();
		/// <summary>
		/// Recognizers created for the direct colliders in OnRun, kept so OnFinalize can remove
		/// them from FingersScript.
		/// </summary>
		private List<TapGestureRecognizer> m_tapRecognizers = new List<TapGestureRecognizer>();

		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private List<ActionExposedObjectAsset> m_exposedButtons = new List<ActionExposedObjectAsset>();
		/// <summary>
		/// Exposed button assets whose button resolved and got a listener in OnRun;
		/// OnResolverRemoved uses this to know which listeners to detach.
		/// </summary>
		private List<ActionExposedObjectAsset> m_activeExposedButtons = new List<ActionExposedObjectAsset>();
		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private List<ActionExposedObjectAsset> m_exposedInteractObjects = new List<ActionExposedObjectAsset>();
		/// <summary>
		/// One recognizer per exposed collider asset, keyed by asset so a removed resolver can find
		/// its recognizer; the same asset listed twice makes Dictionary.Add throw an
		/// ArgumentException.
		/// </summary>
		private Dictionary<ActionExposedObjectAsset, TapGestureRecognizer> m_exposedTapRecognizers = new Dictionary<ActionExposedObjectAsset, TapGestureRecognizer>();

		[BoxGroup( STEP_GROUP_NAME )]
		[SerializeField]
		private bool m_tutorialInputBlocker = false;

		/// <summary>
		/// Set by every input path; OnRun polls it each frame to end the step.
		/// </summary>
		private bool m_clicked;

		/// <summary>
		/// Waits for both managers first because ActionManager.Instance is read right after;
		/// resolver events are subscribed only when some exposed target is configured, and
		/// OnFinalize uses the same test to unsubscribe.
		/// </summary>
		protected override IEnumerator OnInitialize()
		{
			yield return TutorialHelperManager.WaitUntilInitialized();
			yield return Singleton<ActionManager>.WaitUntilInitialized();

			if ( m_exposedButtons.Count > 0 || m_exposedInteractObjects.Count > 0 )
			{
				ActionManager.Instance.ExposedObjectResolverAdded += OnResolverAdded;
				ActionManager.Instance.ExposedObjectResolverRemoved += OnResolverRemoved;
			}
		}

		protected override IEnumerator OnRun()
		{
			// Null entries are skipped, and each collider gets its own recognizer.
			for ( int i=0; i<m_interactObjects.Count; i++ )
			{
				if ( m_interactObjects[i] != null )
				{
					TapGestureRecognizer tap = CreateTapGestureRecognizer( m_interactObjects[i].gameObject );
					m_tapRecognizers.Add( tap );
					FingersScript.Instance.AddGesture( tap );
				}
			}

			for ( int i=0; i<m_exposedInteractObjects.Count; i++ )
			{
				if ( m_exposedInteractObjects[i] != null )
				{
					// An exposed collider that does not resolve yet is skipped here;
					// OnResolverAdded creates its recognizer if the resolver appears later while
					// running.
					Collider collider = ActionManager.Instance.ResolveExposedObject<Collider>( m_exposedInteractObjects[i] );
					if ( collider != null )
					{
						TapGestureRecognizer tap = CreateTapGestureRecognizer( collider.gameObject );
						m_exposedTapRecognizers.Add( m_exposedInteractObjects[i], tap );
						FingersScript.Instance.AddGesture( tap );
					}
				}
			}
			
			foreach ( var button in m_buttons )
			{
				button.onClick.AddListener( OnObjectClicked );
			}

			foreach ( var originalButton in m_exposedButtons )
			{
				Button button = ActionManager.Instance.ResolveExposedObject<Button>( originalButton );
				if ( button != null )
				{
					button.onClick.AddListener( OnObjectClicked );
					// The original asset is recorded rather than the button, because removal
					// events identify objects by their asset.
					m_activeExposedButtons.Add( originalButton );
				}
			}

			if ( m_tutorialInputBlocker )
			{
				TutorialHelperManager.Instance.InputBlockerClicked += OnInputBlockerClicked;
			}

			// Polls once per frame until any click handler sets the flag.
			while ( !m_clicked )
			{
				yield return null;
			}
		}

		protected override IEnumerator OnFinalize()
		{
			if ( m_exposedButtons.Count > 0 || m_exposedInteractObjects.Count > 0 )
			{
				ActionManager.Instance.ExposedObjectResolverAdded -= OnResolverAdded;
				ActionManager.Instance.ExposedObjectResolverRemoved -= OnResolverRemoved;
			}

			// Removal from FingersScript happens only while it still has an instance, but the
			// local collections are cleared in both cases.
			if ( FingersScript.HasInstance )
			{
				foreach ( var tap in m_tapRecognizers )
				{
					FingersScript.Instance.RemoveGesture( tap );
				}
			}
			m_tapRecognizers.Clear();

			if ( FingersScript.HasInstance )
			{
				foreach ( var pair in m_exposedTapRecognizers )
				{
					FingersScript.Instance.RemoveGesture( pair.Value );
				}
			}
			m_exposedTapRecognizers.Clear();

			foreach ( var button in m_buttons )
			{
				button.onClick.RemoveListener( OnObjectClicked );
			}

			if ( m_tutorialInputBlocker )
			{
				TutorialHelperManager.Instance.InputBlockerClicked -= OnInputBlockerClicked;
			}

			yield return null;
		}

		private void OnResolverAdded( ActionExposedObject obj )
		{
			// Resolvers that arrive outside the Running state are ignored; OnRun resolves whatever
			// exists when it starts.
			if ( State != ActionStepState.Running )
				return;

			foreach ( var originalButton in m_exposedButtons )
			{
				// Matching is by asset identity: the resolver's Element is compared with each
				// configured asset.
				if ( obj.Element == originalButton )
				{
					Button button = ActionManager.Instance.ResolveExposedObject<Button>( originalButton );
					if ( button != null )
					{
						button.onClick.AddListener( OnObjectClicked );
					}
				}
			}

			foreach ( var originalInteractObject in m_exposedInteractObjects )
			{
				if ( obj.Element == originalInteractObject )
				{
					Collider collider = ActionManager.Instance.ResolveExposedObject<Collider>( originalInteractObject );
					if ( collider != null )
					{
						TapGestureRecognizer tap = CreateTapGestureRecognizer( collider.gameObject );
						m_exposedTapRecognizers.Add( originalInteractObject, tap );
						FingersScript.Instance.AddGesture( tap );
					}
				}
			}
		}

		private void OnResolverRemoved( ActionExposedObject resolver )
		{
			TapGestureRecognizer tap = null;
			// The recognizer is looked up by the removed resolver's asset; assets this step does
			// not track are ignored.
			if ( resolver.Element != null && m_exposedTapRecognizers.TryGetValue( resolver.Element, out tap ) )
			{
				m_exposedTapRecognizers.Remove( resolver.Element );
				if ( FingersScript.HasInstance )
				{
					FingersScript.Instance.RemoveGesture( tap );
				}
			}

			if ( resolver.Element != null && m_activeExposedButtons.Contains( resolver.Element ) )
			{
				// The button is resolved again to detach the listener; if it no longer resolves,
				// only the bookkeeping entry is dropped.
				Button button = ActionManager.Instance.ResolveExposedObject<Button>( resolver.Element );
				if ( button != null )
				{
					button.onClick.RemoveListener( OnObjectClicked );
				}
				m_activeExposedButtons.Remove( resolver.Element );
			}
		}

		/// <summary>
		/// Builds a one-tap recognizer bound to the given object; it reports only when the gesture
		/// reaches Ended, and every other state is ignored.
		/// </summary>
		private TapGestureRecognizer CreateTapGestureRecognizer( GameObject go )
		{
			TapGestureRecognizer tap = new TapGestureRecognizer();
			tap.NumberOfTapsRequired = 1;
			tap.PlatformSpecificView = go;
			tap.StateUpdated += ( g ) =>
			{
				if ( g.State == GestureRecognizerState.Ended )
				{
					OnTap( g );
				}
			};
			return tap;
		}

		private void OnTap( GestureRecognizer gesture )
		{
			OnObjectClicked();
		}

		/// <summary>
		/// Shared sink for button clicks and taps; setting the flag again has no further effect.
		/// </summary>
		private void OnObjectClicked()
		{
			m_clicked = true;
		}

		private void OnInputBlockerClicked()
		{
			m_clicked = true;
		}
	}
}
