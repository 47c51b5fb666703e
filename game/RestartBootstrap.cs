/*
 * Registers a one-time restart hook during Initialize that destroys any MainThreadDispatcher
 * object and kills all DOTween tweens when the app restarts. Invoke adds no startup work.
 */
using System;
using System.Collections;
using AM;
using DG.Tweening;
using UniRx;

public class RestartBootstrap : BootstrapElement
{
	protected override void Initialize()
	{
		Action<RestartMode> restartHandler = null;

		// The handler removes itself first, so it runs once for each registration.
		restartHandler = mode =>
		{
			App.OnRestart -= restartHandler;

			var dispatcher = FindObjectOfType<MainThreadDispatcher>();
			if (dispatcher != null)
			{
				Destroy(dispatcher.gameObject);
			}

			DOTween.KillAll();
		};

		App.OnRestart += restartHandler;
	}

	protected override IEnumerator Invoke()
	{
		yield break;
	}
}
