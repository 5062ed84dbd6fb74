/*
 * After SetShake, jitters the local position by a random amount within ±Power on each axis for the
 * given time, then holds it at zero.
 */
using UnityEngine;

public class ShakeObj: MonoBehaviour
{
    float m_Timer;
    float m_ShakeTimeMax;
    float m_ShakePower;

    void Update()
    {
        if (m_ShakeTimeMax <= m_Timer)
        {
            // This runs every frame once the shake ends, and before any SetShake (0 <= 0), so it
            // keeps overriding any other local position.
            transform.localPosition = Vector3.zero;
        }
        else
        {
            transform.localPosition = new Vector3(Random.Range(-m_ShakePower, m_ShakePower), Random.Range(-m_ShakePower, m_ShakePower), Random.Range(-m_ShakePower, m_ShakePower));
            m_Timer += Time.deltaTime;
        }
    }

    /// <summary>
    /// Calling it during a shake restarts the timer with the new values.
    /// </summary>
    public void SetShake(float Power, float Time)
    {
        m_ShakePower = Power;
        m_Timer = 0.0f;
        m_ShakeTimeMax = Time;
    }
}
