/*
 * Hands out the game's data tables (stage list, block animations, block arrival, Spine character
 * list) as JSON text read from Resources/json/<name>.json, each read once and kept.
 */
using System.Collections.Generic;
using UnityEngine;

public class JsonFileMgr : SingletonMonoBehaviour<JsonFileMgr>
{
	private readonly Dictionary<string, string> m_JsonDic = new Dictionary<string, string>();

	public string GetJsonString(string name)
	{
		if (!m_JsonDic.TryGetValue(name, out string json))
		{
			TextAsset asset = Resources.Load<TextAsset>("json/" + name);
			json = m_JsonDic[name] = asset != null ? asset.text : "";
		}
		return json;
	}
}
