using System;

namespace AM
{
    /// <summary>
    /// Holds a set of TEnum flags as an int and notifies the added listeners whenever Set or Clear
    /// changes the value.
    /// </summary>
    public sealed class FlagsHolder<TEnum> where TEnum : struct, Enum
    {
        private int m_value;
        private Action m_changed;

        public int Value
        {
            get { return m_value; }
        }

        public bool IsSet(TEnum flags)
        {
            int bits = Convert.ToInt32(flags);
            return (m_value & bits) == bits;
        }

        public void Set(TEnum flags)
        {
            Change(m_value | Convert.ToInt32(flags));
        }

        public void Clear(TEnum flags)
        {
            Change(m_value & ~Convert.ToInt32(flags));
        }

        public void Add(Action listener)
        {
            m_changed += listener;
        }

        public void Remove(Action listener)
        {
            m_changed -= listener;
        }

        private void Change(int value)
        {
            // Setting a flag that is already set, or clearing one that is not, notifies nobody.
            if (value == m_value)
            {
                return;
            }

            m_value = value;
            m_changed?.Invoke();
        }
    }
}
