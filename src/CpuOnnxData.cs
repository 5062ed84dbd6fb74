/*
 * Holds a Barracuda model reference; DestroySelf drops it and destroys the GameObject.
 */
using UnityEngine;
using Unity.Barracuda;

public class CpuOnnxData : MonoBehaviour {

    public NNModel _cpu_onnx_mode;

    public void DestroySelf()
    {
        _cpu_onnx_mode = null;
        Destroy(this.gameObject);
    }

}
