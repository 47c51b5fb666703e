/*
 * Development-only bootstrap step that waits one frame and then runs two optional setups through
 * DevelopmentBase.DoIfEnabled, one showing touches through FingersScript and one starting
 * SRDebugger with its docked console visible.
 */
using System.Collections;
using AM;
using AM.BundleSystem;
using DigitalRubyShared;
using SRDebugger;
using UnityEngine;

public class DevelopmentBootstrap : BootstrapElement
{
	protected override void Initialize()
	{
	}

	protected override IEnumerator Invoke()
	{
		Debug.Log("Starting development bootstrap");

		yield return null;
		
		// Each callback runs only when DoIfEnabled accepts the value passed with it; the two
		// values are checked separately.
		DevelopmentBase.DoIfEnabled(1ul, () =>
		{
			FingersScript.Instance.ShowTouches = true;
		});
		
		DevelopmentBase.DoIfEnabled(4ul, () =>
		{
			Debug.Log("Initializing SRDebugger");
			SRDebug.Init();
			SRDebug.Instance.DockConsole.IsVisible = true;
		});

		Debug.Log("Finished development bootstrap");
		yield return null;
	}
}
