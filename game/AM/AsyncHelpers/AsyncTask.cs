/*
 * Wraps an enumerator so a coroutine can step it while the wrapper catches its exceptions, tracks
 * its state and runs done callbacks once. Run steps the inner logic and forwards each yielded
 * value. When the logic ends, throws or is terminated, the finally block marks the task finished
 * and fires the callbacks. Dispose disposes the inner enumerator if it is disposable and asks the
 * owner to drop the task.
 */
using System;
using System.Collections;

namespace AM.AsyncHelpers
{
    public sealed class AsyncTask : IDisposable
    {
        private IEnumerator AsyncLogic;

        private Action m_doneCallback;
        private readonly ITasksHolder m_owner;
        private bool m_disposed;
        
        public bool IsActive { get; private set; }
        public bool IsDone { get; private set; }
        public Exception Error { get; private set; }

        public AsyncTask(ITasksHolder owner)
        {
            m_owner = owner;
        }

        /// <summary>
        /// Warns when a task is collected without having been disposed.
        /// </summary>
        ~AsyncTask()
        {
            if (!m_disposed)
            {
                Development.LogWarning("Not disposed AsyncTask");
            }
        }

        public IEnumerator Run(IEnumerator asyncLogic)
        {
            IsActive = true;
            AsyncLogic = asyncLogic;

            // The finally block runs on a normal end, after an error, after Terminate, and when
            // the outer enumerator is disposed mid-run.
            try
            {
                while (IsActive)
                {
                    try
                    {
                        if (!AsyncLogic.MoveNext())
                        {
                            yield break;
                        }
                    }
                    catch (Exception e)
                    {
                        Error = e;
                        Development.LogError($"[AsyncRunner] An error occured running Coroutine! ({Error.GetType().Name}) ({Error.Message})");
                        Development.LogError(Error.StackTrace);
                        // Clearing IsActive skips the yield below and ends the loop, so a failed
                        // step is never forwarded.
                        IsActive = false;
                    }

                    if (IsActive)
                    {
                        yield return AsyncLogic.Current;
                    }
                }
            }
            finally
            {
                var hasError = Error != null;
                IsActive = false;
                // IsDone is false only after an error; a terminated task also counts as done.
                IsDone = !hasError;
                m_doneCallback?.Invoke();
                m_doneCallback = null;
            }
        }

        /// <summary>
        /// Takes effect only when Run next resumes: the loop exits before stepping the logic again.
        /// </summary>
        public void Terminate()
        {
            IsActive = false;
        }

        /// <summary>
        /// Before Run starts, or after it has ended, IsActive is false and the callback runs at
        /// once instead of being stored.
        /// </summary>
        public void AttachDoneCallback(Action doneCallback)
        {
            if (!IsActive)
            {
                doneCallback();
                return;
            }

            m_doneCallback += doneCallback;
        }

        public void Dispose()
        {
            if (m_disposed)
            {
                return;
            }

            // The flag is set before KillTask, so the owner's call back into Dispose returns
            // early.
            m_disposed = true;
            (AsyncLogic as IDisposable)?.Dispose();
            m_owner.KillTask(this);
        }
    }
}
