/*
 * Holds the bundle server settings and builds the bucket URL from them by joining the remote URL
 * directly, with no separator, to a bucket name. Shipping builds use the shipping bucket.
 * Development mode prefers an override read from an app property and falls back to the development
 * bucket. The override is read once and cached until OnAppPause clears it, which BundleManager
 * does when the app pauses.
 */
using AM.Android;
using AM.BuildSystem;
using UnityEngine;
using UnityEngine.Serialization;

namespace AM.BundleSystem
{
    public class BundleConfig : BuildConfigBase<BundleConfig>
    {
        [FormerlySerializedAs("RemoteURL"), SerializeField]
        private string m_remoteURL;

        public bool RequireInternetConnection;
        public int BundleBuildNumber;

        [SerializeField]
        private string m_bundleDevelopmentBucket;

        [SerializeField]
        private string m_bundleShippingBucket;

        /// <summary>
        /// Not serialized, so each session starts at null and reads the app property again.
        /// </summary>
        [System.NonSerialized]
        private string m_overridenBucket;

        private string RemoteUrl
        {
            get { return m_remoteURL; }
        }
        
        public string BundleDevelopmentBucket
        {
            get { return m_bundleDevelopmentBucket; }
            set { m_bundleDevelopmentBucket = value; }
        }

        public string BundleShippingBucket
        {
            private get { return m_bundleShippingBucket; }
            set { m_bundleShippingBucket = value;}
        }

        public string BucketUrl
        {
            get
            {
                if (Platform.developmentMode)
                {
                    // A missing property is stored as empty so it is not queried again, and empty
                    // then selects the development bucket.
                    if (m_overridenBucket == null)
                        m_overridenBucket = Platform.GetAppProperty("AM_BundleBucket") ?? string.Empty;

                    if (m_overridenBucket != string.Empty)
                        return RemoteUrl + m_overridenBucket;

                    return RemoteUrl + BundleDevelopmentBucket;
                }

                return RemoteUrl + BundleShippingBucket;
            }
        }

        /// <summary>
        /// Allows to change bucket url outside of the app (use shell properties for that)
        /// </summary>
        internal void OnAppPause()
        {
            m_overridenBucket = null;
        }
    }
}
