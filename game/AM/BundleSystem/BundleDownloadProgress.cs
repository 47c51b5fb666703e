/*
 * Tracks download progress of a fixed set of bundles. The total size is summed once at
 * construction, while the downloaded size and completion are recomputed from the bundles on every
 * read.
 */
using System.Collections.Generic;
using System.Linq;
using AM.LazySystem;

namespace AM.BundleSystem
{
    public class BundleDownloadProgress
    {
        private readonly LazyBundle[] m_bundles;

        public IEnumerable<LazyBundle> Bundles
        {
            get { return m_bundles.AsEnumerable(); }
        }

        public long TotalSize { get; private set; }

        public long DownloadedSize
        {
            get { return m_bundles.Sum(bundle => bundle.AvailableSize); }
        }

        public bool Done
        {
            get { return m_bundles.All(bundle => bundle.Availability == LazyAvailability.RemoteComplete); }
        }

        public float Progress
        {
            get
            {
                // Avoids dividing by zero. For example, sizes 100 and 300 with 100 and 50
                // available give 150 / 400 = 0.375.
                if (TotalSize <= 0)
                    return 1f;
                
                return (float) DownloadedSize / (float) TotalSize;
            }
        }

        internal BundleDownloadProgress(LazyBundle[] bundles)
        {
            m_bundles = bundles;
            TotalSize = m_bundles.Sum(bundle => bundle.Size);
        }
    }
}
