/*
 * Gathers plain delegates and ActionBase objects and fires them together. The + and - operators
 * change the left-hand Event in place and return it, so every reference sees the change. Invoke
 * runs delegates before custom actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AM.Actions
{
    public sealed class Event
    {
        private Action m_actions;
        private List<ActionBase> m_customActions = new List<ActionBase>();

        // Operator overloading to add or remove actions
        public static Event operator +(Event lhv, Action rhv)
        {
            lhv.m_actions += rhv;
            return lhv;
        }

        public static Event operator +(Event lhv, ActionBase rhv)
        {
            lhv.m_customActions.Add(rhv);
            return lhv;
        }

        public static Event operator -(Event lhv, Action rhv)
        {
            lhv.m_actions -= rhv;
            return lhv;
        }

        public static Event operator -(Event lhv, ActionBase rhv)
        {
            lhv.m_customActions.Remove(rhv);
            return lhv;
        }

        // Method to invoke all actions
        public void Invoke()
        {
            m_actions?.Invoke();
            HashSet<ActionBase> invokedActions = new HashSet<ActionBase>();
            ActionBase c;
            // Rescanning the list on each pass, rather than enumerating it, lets actions add or
            // remove entries mid-call; the set runs each instance at most once, even if added
            // twice.
            while ((c = m_customActions.FirstOrDefault(x => !invokedActions.Contains(x))) != null)
            {
                if (c is OneTimeAction)
                {
                    // Dropped before running, so it goes even if it throws.
                    m_customActions.Remove(c);
                }
                c.Invoke();
                invokedActions.Add(c);
            }
        }
    }
}
