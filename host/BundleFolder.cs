using System.IO;
using System.Linq;
using AM.BundleSystem;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GameHost
{
	/// <summary>
	/// The start's bundle folder (host/bundles): the bundles in the engine stand-in's form (JSON naming their scenes and
	/// assets) and the manifest "_version" that BundleManager reads first, written with the game's own
	/// BundleVersionManifest. The manifest is shipped; `dotnet run --project host/Host.csproj -- --write-bundle-manifest`
	/// writes it again after a bundle has changed.
	/// </summary>
	public static class BundleFolder
	{
		public static string Path(string root) { return System.IO.Path.Combine(root, "host", "bundles"); }

		public static void WriteManifest(string folder)
		{
			var manifest = new BundleVersionManifest();
			var bundles = Directory.GetFiles(folder).Where(f => !System.IO.Path.GetFileName(f).StartsWith("_") && !f.EndsWith(".md")).OrderBy(f => f);
			foreach (var file in bundles)
			{
				var text = File.ReadAllText(file);
				var scenes = JObject.Parse(text)["scenes"]?.Values<string>().ToArray();
				manifest.AddBundle(System.IO.Path.GetFileName(file), new FileInfo(file).Length, 0, Hash128.Compute(text), null, scenes);
			}
			using (var stream = File.Create(System.IO.Path.Combine(folder, BundleManager.BundleVersionFile)))
				manifest.Save(stream);
		}
	}
}
