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
		GameObject content = Apm3Prefabs.Child("Content", root);
		GameObject item = Apm3Prefabs.Child("RankingListItem", root);
		item.AddComponent<Image>();
		item.AddComponent<RankingListItem>();
		GameObject rank = Apm3Prefabs.Child("RankText", item);
		rank.AddComponent<Text>();
		foreach (string num in new[] { "Num100", "Num10", "Num0" }) { Apm3Prefabs.Child(num, rank).AddComponent<Image>(); }
		Apm3Prefabs.Child("CharaIconImg", item).AddComponent<Image>();
		foreach (string text in new[] { "NameText", "ScoreText", "TimeText", "ComboText", "EatText" }) { Apm3Prefabs.Child(text, item).AddComponent<Text>(); }
		Apm3Prefabs.Set(board, "RankingListItemBase", item);
		Apm3Prefabs.Set(board, "_scroll_content", content.transform);
		return root;
	}
}
