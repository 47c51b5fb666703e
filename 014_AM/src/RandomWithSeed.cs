using System;
using UnityEngine;

/// <summary>
/// Deterministic generator: one seed always gives the same sequence. It uses two state words, each
/// advanced from its own low and high 16 bits.
/// </summary>
public class RandomWithSeed
{
    private uint m_z;
    private uint m_w;

    public RandomWithSeed(uint seed)
    {
        Initialize(seed);
    }

    private void Initialize(uint seed)
    {
        m_w = seed;
        m_z = m_w % 434234u;

        AssureSeedsNotZero();
    }

    /// <summary>
    /// A zero state word would stay zero forever under the update in GetUint, so it is replaced
    /// with a fixed nonzero value.
    /// </summary>
    private void AssureSeedsNotZero()
    {
        if (m_w == 0)
        {
            m_w = 68767832u;
        }
        if (m_z == 0)
        {
            m_z = 7897432u;
        }
    }

    private uint GetUint()
    {
        m_z = 36969 * (m_z & 65535) + (m_z >> 16);
        m_w = 18000 * (m_w & 65535) + (m_w >> 16);

        AssureSeedsNotZero();

        return (m_z << 16) + m_w;
    }

    private double GetDouble()
    {
        return (GetUint() + 1.0) * 2.328306435454494E-10;
    }

    /// <summary>
    /// The result lies in [min, max), and min is returned when min &gt;= max. Example: Range(3, 7)
    /// gives 3 + n % 4, which is 3 to 6.
    /// </summary>
    public int Range(int min, int max)
    {
        if (min >= max)
            return min;

        return min + (int)(GetUint() % (max - min));
    }

    public float Range(float min, float max)
    {
        return min + (float)((max - min) * GetDouble());
    }
}
