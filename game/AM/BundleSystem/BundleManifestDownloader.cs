using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using AM.WebRequests;
using UnityEngine;

namespace AM.BundleSystem {
    internal class BundleManifestDownloader {
        public BundleManifestProxy Manifest { get; private set; }

        /// <summary>
        /// Runs as a coroutine and leaves Manifest unset when neither the remote, saved nor
        /// built-in manifest can be parsed. Callers must check Manifest for null after it finishes.
        /// </summary>
        public IEnumerator RequestManifest(BundleDownloader downloader, bool onlyBuiltInManifest) {
            yield return null;

            Development.Log("BundleManifestDownloader: Beginning manifest acquire process.");

            bool isExistingFile = File.Exists(BundleManager.CurrentVersionFilePath);
            Development.Log("BundleManifestDownloader: " + (isExistingFile ? "Existing" : "Non-existing") + " " + BundleManager.CurrentVersionFilePath);

            // current one would not exist on the first update if current version directory does not exist
            // might be either if starting game for the first time, or if STREAMING_ASSETS and current version download directories are matching
            DirectoryHelper.EnsureDirectoryExists(BundleManager.CurrentVersionFilePath, false);
            isExistingFile = File.Exists(BundleManager.CurrentVersionFilePath);
            Development.Log("BundleManifestDownloader: " + (isExistingFile ? "Existing" : "Non-existing") + " " + BundleManager.CurrentVersionFilePath);

            BundleVersionManifest currentData = null;

            // try to download latest manifest version from the server
            if (!onlyBuiltInManifest) {
                BlobWebRequest request = null;
                Development.Log("BundleManifestDownloader: Attempting to download remote manifest.");
                // The callback reads the request variable, so it has to be assigned before the
                // callback can run.
                request = downloader.RequestBlob("_version",
                    BundleDownloader.RequestType.RemoteOptional, result => {
                        try {
                            // if we got EMPTY file from built-in directory - we want to forcefully skip it to trigger an update
                            // same as interface would indicate empty response while requesting optional remote
                            if (request.Error != WebRequestError.Error && request.Status == WebRequestStatus.Completing && result == null) {
                                Development.Log("BundleManifestDownloader: Downloaded manifest is empty - server-side forced update.");
                                File.WriteAllBytes(BundleManager.CurrentVersionFilePath, new byte[0]);
                                return;
                            }

                            // abandon parsing if shit happens, so currentData remains to be null and we will try to use manifest from manager
                            if (request.Error != WebRequestError.None) {
                                return;
                            }

                            currentData = BundleVersionManifest.Parse(result);
                            if (currentData == null) {
                                return;
                            }

                            // save remote version file to current version path
                            File.WriteAllBytes(BundleManager.CurrentVersionFilePath, result);
                        } catch (Exception e) {
                            Development.LogError($"BundleManifestDownloader: Failed to fetch currentData! {e}");
                        }
                    });
                yield return request;

                // if the request failed, we may have a current version file in the directory, which would mean that we
                // have been force-updated, or we had an incomplete download, so we nullify the version and don't allow player to
                // bypass server-enforced update of the bundles
                if (currentData == null) {
                    Development.Log("BundleManifestDownloader: Failed to update, attempting to load current manifest.");
                    try {
                        if (File.Exists(BundleManager.CurrentVersionFilePath)) {
                            Development.Log("BundleManifestDownloader: Attempting to load current manifest at path " + BundleManager.CurrentVersionFilePath);
                            var versionData = File.ReadAllBytes(BundleManager.CurrentVersionFilePath);
                            // Check if this data is legit
                            if (versionData.Length > 2) {
                                currentData = BundleVersionManifest.Parse(versionData);
                            }
                            // server-side force update, which requires reloading resources
                            if (currentData == null) {
                                Development.Log("BundleManifestDownloader: Current manifest at path " + BundleManager.CurrentVersionFilePath + " is empty - server-side forced update.");
                                yield break;
                            }
                        } else {
                            Development.Log("BundleManifestDownloader: Current manifest file does not exist.");
                        }
                    } catch (Exception e) {
                        Development.LogError($"BundleManifestDownloader: Failed to read currentData! {e}");
                        // A read failure also stops without falling back to the built-in manifest.
                        yield break;
                    }
                }
            }

            // read built-in manifest - we might want to look at built-in bundles
            BundleVersionManifest builtInData = null;
            // The built-in manifest is always read, even after a remote success, because it
            // supplies the entries for bundles that shipped with the game.
            yield return downloader.RequestBlob("_version", BundleDownloader.RequestType.BuiltIn,
                result => {
                    if (result == null) {
                        return;
                    }

                    builtInData = BundleVersionManifest.Parse(result);
                });

            var builtInBundlesAll = new HashSet<string>();
            // A plain list of bundle names, one per line. If it is missing, no bundle counts as
            // built-in.
            yield return downloader.RequestText("_builtIn", BundleDownloader.RequestType.BuiltInOptional,
                result => {
                    if (result == null) {
                        return;
                    }

                    using (var reader = new StringReader(result)) {
                        var line = reader.ReadLine();
                        while (line != null) {
                            builtInBundlesAll.Add(line);
                            line = reader.ReadLine();
                        }
                    }
                });

            // finalize bundle manifest proxy, to make the queries side more consistent
            if (currentData == null) {
                Development.Log("BundleManifestDownloader: Failed to load remote manifest, using built-in one.");
                currentData = builtInData;
            }

            if (currentData == null) {
                Development.LogError("Failed to load VersionData! Check yout build configuration!", downloader);
                yield break;
            }

            var allBundles = currentData.GetBundles();
            var actuallyBuiltInBundles = new HashSet<string>();
            if (builtInData != null) {
                var builtInBundles = builtInData.GetBundles();
                foreach (var bundleName in allBundles.Keys) {
                    // A bundle counts as built-in only when both the built-in manifest and the
                    // _builtIn list name it.
                    if (builtInBundles.ContainsKey(bundleName) && builtInBundlesAll.Contains(bundleName)) {
                        actuallyBuiltInBundles.Add(bundleName);
                    }
                }

                foreach (var bundleName in actuallyBuiltInBundles) {
                    // Built-in bundles use their shipped size, CRC and hash, so they match the
                    // copies on disk rather than newer remote entries.
                    allBundles[bundleName] = builtInBundles[bundleName];
                }
            }

            Manifest = new BundleManifestDefaultProxy(allBundles, actuallyBuiltInBundles);
        }
    }
}
