/*
 * Looks up the game's texts by id in the text table of each language,
 * Resources/json/text_<language>.json (an object of id: text pairs). An unknown id is returned as
 * it is, with the fallback text used first when one is given.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextMgr : SingletonMonoBehaviour<TextMgr>
{
	private readonly Dictionary<int, Dictionary<string, string>> m_Tables = new Dictionary<int, Dictionary<string, string>>();

	public string Get(string id, string fallback, int language)
	{
		if (!m_Tables.TryGetValue(language, out Dictionary<string, string> table))
		{
			string name = ((SaveDataMgr.eLangage)language).ToString().ToLower();
			TextAsset asset = Resources.Load<TextAsset>("json/text_" + name);
			table = m_Tables[language] = asset != null
				? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(asset.text)
				: new Dictionary<string, string>();
		}
		return table.TryGetValue(id, out string text) ? text : fallback ?? id;
	}
}
