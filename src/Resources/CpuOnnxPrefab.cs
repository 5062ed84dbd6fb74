/*
 * Builds the CPU model bundles that StageMgr.LoadOnnx reads (asb/cpu_onnx_level_N): an object
 * holding CpuOnnxData. No trained model is part of the sources, so each holds none and the CPU
 * plays by its own rules.
 */
using UnityEngine;

public static class CpuOnnxPrefab
{
	[PrefabBuilder("asb/cpu_onnx_level_3/cpu_onnx_level_3")]
	[PrefabBuilder("asb/cpu_onnx_level_4/cpu_onnx_level_4")]
	[PrefabBuilder("asb/cpu_onnx_level_5/cpu_onnx_level_5")]
	static GameObject Build()
	{
		GameObject obj = new GameObject("cpu_onnx");
		obj.AddComponent<CpuOnnxData>();
		return obj;
	}
}
