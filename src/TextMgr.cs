/*
 * Looks up the game's texts by label in the text list (JsonFileMgr's "text_list", a
 * TextListSheet whose entries hold one text per language, indexed by SaveDataMgr.eLangage). An
 * unknown label gives the fallback text, or the label itself when there is none.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextMgr : SingletonMonoBehaviour<TextMgr>
{
	private Dictionary<string, string[]> m_TextDic;

	public string Get(string label, string fallback, SaveDataMgr.eLangage language)
	{
		if (m_TextDic == null)
		{
			m_TextDic = new Dictionary<string, string[]>();
			string json = SingletonMonoBehaviour<JsonFileMgr>.Instance.GetJsonString("text_list");
			if (json.Length > 0)
			{
				foreach (GameDataXcelObj.TextListData data in JsonUtility.FromJson<GameDataXcelObj.TextListSheet>(json).data_list)
				{
					m_TextDic[data.label] = data.text;
				}
			}
		}
		if (m_TextDic.TryGetValue(label, out string[] texts) && (int)language < texts.Length && texts[(int)language] != null)
		{
			return texts[(int)language];
		}
		return fallback ?? label;
	}
}
