/*
 * Loads an asset bundle file by name and hands out the objects in it. The bundle contents ship
 * under Resources/asb/<bundle name>/ (text, prefabs and placeholder art), so LoadAssetBundle
 * finds the bundle at once, LoadObjectCore loads one object by name over a frame and GetObject
 * returns it; UnloadAseetBundle forgets the loaded objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FileLoader
{
	/// <summary>
	/// Names the loaded bundle; null until the bundle is found.
	/// </summary>
	public string assetBundle;

	private readonly Dictionary<string, Object> m_Objects = new Dictionary<string, Object>();

	public static FileLoader LoadAssetBundle(string file_name)
	{
		FileLoader loader = new FileLoader();
		loader.assetBundle = System.IO.Path.GetFileNameWithoutExtension(file_name);
		return loader;
	}

	public IEnumerator LoadObjectCore(string name)
	{
		yield return null;
		string path = "asb/" + assetBundle + "/" + name;
		Object obj = Resources.Load<GameObject>(path);
		if (obj == null) { obj = Resources.Load<TextAsset>(path); }
		m_Objects[name] = obj;
	}

	public T GetObject<T>(string name) where T : Object
	{
		return m_Objects.TryGetValue(name, out Object obj) ? obj as T : null;
	}

	public void UnloadAseetBundle()
	{
		m_Objects.Clear();
	}
}
