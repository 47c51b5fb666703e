/*
 * Runs an egg timeline sequence tied to a naming window. Start launches two coroutines together:
 * one watches the window, and the other plays the draw, idle and hide timelines. They share
 * m_renameWindowPassed. Once the window has opened and closed, that flag ends every wait early and
 * skips the idle timeline.
 */
using System.Collections;
using AM;
using AM.WindowSystem;
using UnityEngine;
using UnityEngine.Playables;

public class Intro2EggController : MonoBehaviour
{
	[SerializeField]
	private PlayableDirector m_drawEggTimeline;
	[SerializeField]
	private PlayableDirector m_idleEggTimeline;
	[SerializeField]
	private PlayableDirector m_hideEggTimeline;

	private bool m_renameWindowPassed;

	private void Start()
	{
		StartCoroutine(EggSequenceCoroutine());
		StartCoroutine(RenameWindowListenerCoroutine());
	}

	private IEnumerator RenameWindowListenerCoroutine()
	{
		m_renameWindowPassed = false;

		var window = Singleton<WindowManager>.Instance.GetOpenWindow<MetaWindow_NameObject>();
		while (window == null)
		{
			yield return null;
			window = Singleton<WindowManager>.Instance.GetOpenWindow<MetaWindow_NameObject>();
		}

		// Waits until the window reports Closed or is no longer found open; either case counts as
		// passed.
		while (window != null && window.state != Window.State.Closed)
		{
			yield return null;
			window = Singleton<WindowManager>.Instance.GetOpenWindow<MetaWindow_NameObject>();
		}

		m_renameWindowPassed = true;
	}

	private IEnumerator EggSequenceCoroutine()
	{
		yield return WaitForTimelineState(m_drawEggTimeline, PlayState.Paused);
		m_drawEggTimeline.Stop();

		if (!m_renameWindowPassed)
		{
			m_idleEggTimeline.Play();
		}

		while (!m_renameWindowPassed)
		{
			yield return null;
		}

		m_idleEggTimeline.Stop();
		m_hideEggTimeline.Play();
	}

	private IEnumerator WaitForTimelineState(PlayableDirector timeline, PlayState state)
	{
		// With Hold extrapolation, a finished timeline keeps playing on its last frame and never
		// reports Paused, so completion is detected by time reaching duration instead.
		if (timeline.extrapolationMode == DirectorWrapMode.Hold && state == PlayState.Paused)
		{
			while (timeline.time < timeline.duration && !m_renameWindowPassed)
			{
				yield return null;
			}
			yield break;
		}

		while (timeline.state != state && !m_renameWindowPassed)
		{
			yield return null;
		}
	}
}
