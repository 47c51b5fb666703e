using System;

namespace AM.Actions
{
    /// <summary>
    /// Event.Invoke removes this action before running it, so it runs on the first firing only.
    /// </summary>
    public sealed class OneTimeAction : ActionBase
    {
        private readonly Action m_action;

        public OneTimeAction(Action action)
        {
            m_action = action;
        }

        public override void Invoke()
        {
            m_action();
        }
    }
}
