using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Deterministic generator: one seed always gives the same sequence. It uses two state words, each
/// advanced from its own low and high 16 bits.
/// </summary>
public class RandomWithSeed
{
    private uint m_z;
    private uint m_w;
    private int m_seed;

    /// <summary>
    /// Starts from a seed taken from the clock; read it from seed to replay the sequence.
    /// </summary>
    public RandomWithSeed() : this((uint)Environment.TickCount)
    {
    }

    public RandomWithSeed(uint seed)
    {
        Initialize(seed);
    }

    /// <summary>
    /// The seed the sequence was last started from. Setting it restarts the sequence.
    /// </summary>
    public int seed
    {
        get { return m_seed; }
        set { Initialize((uint)value); }
    }

    /// <summary>
    /// A value between 0 and 1.
    /// </summary>
    public float uniform
    {
        get { return (float)GetDouble(); }
    }

    private void Initialize(uint seed)
    {
        m_seed = (int)seed;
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

    /// <summary>
    /// An integer in [min, max); max is exclusive, so UniformRangeInt(0, list.Count) is a valid
    /// index.
    /// </summary>
    public int UniformRangeInt(int min, int max)
    {
        return Range(min, max);
    }

    /// <summary>
    /// Shuffles the list in place (Fisher-Yates).
    /// </summary>
    public void Shuffle<T>(IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Range(0, i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }
}
