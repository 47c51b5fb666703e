/*
 * Base for save archives. It holds an optional reference resolver and runs subclass cleanup once
 * through Dispose, calling OnBeforeDispose and then OnDispose. The finalizer does not run those
 * hooks; it only reports an archive that was never disposed.
 */
using System;

namespace AM.SaveSystem
{
    public abstract class Archive : IDisposable
    {
        #region Constants
        public const string ArchiveVersionKey = "_archive_version";
        #endregion

        #region Fields
        private bool m_disposed;
        #endregion

        #region Properties
        public abstract ArchiveVersion Version { get; }
        public abstract bool IsLoading { get; }
        #endregion

        protected abstract void OnBeforeDispose();
        protected abstract void OnDispose();

        public IReferenceResolver ReferenceResolver { get; }

        protected Archive(IReferenceResolver resolver = null)
        {
            ReferenceResolver = resolver;
        }

        #region Dispose
        public void Dispose()
        {
            if (!m_disposed)
            {
                // Set before the hooks run, so a second Dispose does nothing, even one made from
                // inside a hook.
                m_disposed = true;
                OnBeforeDispose();
                OnDispose();
            }
        }

        ~Archive()
        {
            if (!m_disposed)
                Development.LogError($"Not disposed archive of type '{GetType()}'!");
        }
        #endregion
    }
}
