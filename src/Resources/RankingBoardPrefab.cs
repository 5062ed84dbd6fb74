/*
 * Builds the ranking board that SceneRanking instantiates (OkasiRankingBoard with its row template
 * and the content node the rows go under, each row with the children RankingListItem finds), and
 * sets the Ranking scene's board reference as the scene file would. Art is placeholder sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public static class RankingBoardPrefab
{
	[RuntimeInitializeOnLoadMethod]
	static void SetSceneFields()
	{
		Engine.SceneBuilding += (name, go) =>
		{
			if (name == "Ranking")
			{
				go.GetComponent<SceneRanking>().SetRankingPrefab(Resources.Load<GameObject>("ranking/OkasiRankingBoard"));
			}
		};
	}

	[PrefabBuilder("ranking/OkasiRankingBoard")]
	static GameObject Build()
	{
		GameObject root = new GameObject("OkasiRankingBoard");
		OkasiRankingBoard board = root.AddComponent<OkasiRankingBoard>();
		GameObject content = Child("Content", root);
		GameObject item = Child("RankingListItem", root);
		item.AddComponent<Image>();
		item.AddComponent<RankingListItem>();
		GameObject rank = Child("RankText", item);
		rank.AddComponent<Text>();
		foreach (string num in new[] { "Num100", "Num10", "Num0" }) { Child(num, rank).AddComponent<Image>(); }
		Child("CharaIconImg", item).AddComponent<Image>();
		foreach (string text in new[] { "NameText", "ScoreText", "TimeText", "ComboText", "EatText" }) { Child(text, item).AddComponent<Text>(); }
		Apm3Prefabs.Set(board, "RankingListItemBase", item);
		Apm3Prefabs.Set(board, "_scroll_content", content.transform);
		return root;
	}

	static GameObject Child(string name, GameObject parent)
	{
		GameObject obj = new GameObject(name);
		obj.transform.SetParent(parent.transform, false);
		return obj;
	}
}
