/*
 * Spins the object each frame by g_RotateDegPerSec degrees per second about each axis. It uses
 * local or world Euler angles depending on g_isRotateLocal.
 */
using UnityEngine;

public class RotateObj : MonoBehaviour
{
    public bool g_isRotateLocal = true;
    //1秒間に何度回転するか
    public Vector3 g_RotateDegPerSec;

    void Update()
    {
        if (g_isRotateLocal)
        {
            Vector3 E = transform.localEulerAngles;
            // For example, (0, 90, 0) at 60 fps adds 1.5 degrees per frame.
            E += g_RotateDegPerSec * Time.deltaTime;
            transform.localEulerAngles = E;
        }
        else
        {
            Vector3 E = transform.eulerAngles;
            E += g_RotateDegPerSec * Time.deltaTime;
            transform.eulerAngles = E;
        }
    }
}
