/*
 * Bootstrap step that warms up the shader variant collections stored in one named bundle. It waits
 * for BundleManager and BundleContainer, has the container hold the bundle, takes its own handle
 * and waits until that handle is done. It then loads every ShaderVariantCollection asset from the
 * bundle, warms each one up and logs how long that took.
 */
using System.Collections;
using System.Diagnostics;
using System.Linq;
using AM;
using AM.BundleSystem;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class ShaderBootstrap : BootstrapElement
{
	[SerializeField] private string m_shaderVariantsBundleName = "shaders";

	protected override void Initialize()
	{
	}

	protected override IEnumerator Invoke()
	{
		// A blank or whitespace bundle name logs an error and skips the whole step.
		if (string.IsNullOrWhiteSpace(m_shaderVariantsBundleName))
		{
			AM.Bootstrap.Development.LogError("Invalid shaders bundle name: " + m_shaderVariantsBundleName);
			yield break;
		}

        AM.Bootstrap.Development.Log("Preloading shader variant collections.");
        yield return BundleManager.WaitUntilInitialized();
        yield return BundleContainer.WaitUntilInitialized();

        LazyBundle shaderBundle = BundleManager.Instance.GetBundle(m_shaderVariantsBundleName);
        // The container keeps the bundle acquired beyond this step; the local handle below is the
        // one used to load the assets.
        BundleContainer.Instance.Acquire(shaderBundle);
        LazyBundle.Handle handle = null;
        shaderBundle.Acquire(ref handle);
        yield return new WaitUntil(() => handle.Done);


        BundleLoadAllRequest request = handle.LoadAllAssetsAsync<ShaderVariantCollection>();
        yield return new WaitUntil(() => request.IsDone);
		// A bundle with no collections ends the step after an informational log.
		if (request.Assets.Length == 0)
		{
			AM.Bootstrap.Development.Log("No shader variant collections to load.");
			yield break;
		}
		ShaderVariantCollection[] collections = request.Assets.Cast<ShaderVariantCollection>().ToArray();

		// The timer covers only the WarmUp calls, not the bundle or asset loading.
		Stopwatch timer = Stopwatch.StartNew();
		for (int i = 0; i < collections.Length; i++)
		{
			collections[i].WarmUp();
		}
		timer.Stop();
		
		// Converts milliseconds to seconds; for example, 1500 ms is logged as 1.5 seconds.
		AM.Bootstrap.Development.Log($"Preloaded {collections.Length} shader variant collections in {timer.ElapsedMilliseconds / 1000f} seconds.");
	}
}
