using System;

namespace AM
{
    /// <summary>
    /// IDisposable that runs the given action on Dispose, for scopes such as using blocks. There is
    /// no guard: every Dispose call runs the action again.
    /// </summary>
    public sealed class DisposableAction : IDisposable
    {
        private readonly Action m_action;

        public DisposableAction(Action action)
        {
            m_action = action;
        }

        public void Dispose()
        {
            m_action();
        }
    }
}
