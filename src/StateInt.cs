/*
 * Keeps an integer clamped between a lower and upper bound and maps it to and from a 0–1 fraction;
 * every setter re-clamps, and the bound setters swap the bounds when they cross.
 */
using UnityEngine;


#pragma warning disable 168
#pragma warning disable 219
public struct StateInt
{
    int m_Now;
    int m_Min;
    int m_Max;

    public int Now
    {
        get { return m_Now; }
        set
        {
            m_Now = value;
            if (m_Max <= m_Now) m_Now = m_Max;
            if (m_Now <= m_Min) m_Now = m_Min;
        }
    }

    public int Max
    {
        get { return m_Max; }
        set
        {
            m_Max = value;
            if (m_Max < m_Min) { int tmp = m_Min; m_Min = m_Max; m_Max = tmp; }
            if (m_Max <= m_Now) m_Now = m_Max;
        }
    }

    public int Min
    {
        get { return m_Min; }
        set
        {
            m_Min = value;
            if (m_Max < m_Min) { int tmp = m_Min; m_Min = m_Max; m_Max = tmp; }
            if (m_Now <= m_Min) m_Now = m_Min;
        }
    }

    public float Rate
    {
        get
        {
            if (m_Max == m_Min) return 0.0f;
            return ((float)m_Now - (float)m_Min) / ((float)m_Max - (float)m_Min);
        }
        set
        {
            float n = value;
            if (1.0f <= n)
            {
                m_Now = m_Max;
                return;
            }

            if (n <= 0.0f)
            {
                m_Now = m_Min;
                return;
            }

            // Values strictly between 0 and 1 round to the nearest step: with Min 0 and Max 10, a
            // rate of 0.26 gives 0 + RoundToInt(2.6) = 3.
            m_Now = m_Min + Mathf.RoundToInt(((float)m_Max - (float)m_Min) * n);
        }
    }


    /// <summary>
    /// Bounds are set before Now so that Now is clamped against the new range.
    /// </summary>
    public void Set(int now, int min, int max)
    {
        this.m_Min = min;
        this.Max = max;
        this.Now = now;
    }
}
