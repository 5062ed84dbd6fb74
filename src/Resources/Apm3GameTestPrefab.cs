/*
 * Builds the operator test-mode screen that SceneGameTest instantiates, with the children
 * Apm3GameTestMode finds by path under Panel/BtnGroup and Panel/DetailGroup and the select menus of
 * the game setting page, and sets the scene's prefab reference as the GameTest scene file would.
 * Art is placeholder sprites.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public static class Apm3GameTestPrefab
{
	/// <summary>
	/// Runs on load and hooks Engine.SceneBuilding. When the GameTest scene is built, its
	/// SceneGameTest gets the prefab that Build makes, loaded by the same Resources path.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	static void SetSceneFields()
	{
		Engine.SceneBuilding += (name, go) =>
		{
			if (name == "GameTest")
			{
				go.GetComponent<SceneGameTest>().apm3_gametest_prefab = Resources.Load<GameObject>("apm3/Apm3GameTestMode");
			}
		};
	}

	[PrefabBuilder("apm3/Apm3GameTestMode")]
	static GameObject Build()
	{
		GameObject root = new GameObject("Apm3GameTestMode");
		GameObject panel = Apm3Prefabs.Child("Panel", root);
		GameObject btn_group = Apm3Prefabs.Child("BtnGroup", panel);
		GameObject detail = Apm3Prefabs.Child("DetailGroup", panel);
		// Each menu value gets a button in BtnGroup and a page of the same name in DetailGroup.
		// Buttons sit at y 300 and x = -750 + 300 × the value, so values 0, 1 and 2 land at -750,
		// -450 and -150.
		foreach (Apm3GameTestMode.eMenu menu in Enum.GetValues(typeof(Apm3GameTestMode.eMenu)))
		{
			GameObject btn = Apm3Prefabs.Child(menu + "Button", btn_group);
			Image(btn, "apm3/test_btn_" + menu).rectTransform.anchoredPosition = new Vector2(-750 + 300 * (int)menu, 300);
			btn.AddComponent<Button>();
			Apm3Prefabs.Child(menu.ToString(), detail);
		}
		Image(Apm3Prefabs.Child("CursorImage", btn_group), "apm3/test_cursor");
		Apm3Prefabs.Child("DetailTitleText", detail).AddComponent<Text>();
		Apm3Prefabs.Child("ControllDiscText", detail).AddComponent<Text>();

		// These Find calls depend on the loop above having made pages named BookKeeping,
		// GameSetting, SoundSetting and BackupClear. If one is not there, Find returns null and
		// reading .gameObject throws.
		Apm3Prefabs.Child("Text", detail.transform.Find("BookKeeping").gameObject).AddComponent<Text>();

		GameObject menu_rect = Apm3Prefabs.Child("MenuRect", detail.transform.Find("GameSetting").gameObject);
		// The two difficulty rows offer their enum's names as choices; the default and save rows
		// have one choice each.
		SelectMenu("SpeedDifficultyGroup", menu_rect, Enum.GetNames(typeof(SaveDataMgr.eSpeedDifficulty)));
		SelectMenu("AttackDifficultyGroup", menu_rect, Enum.GetNames(typeof(SaveDataMgr.eAttackDiffculty)));
		SelectMenu("DefaultMenuGroup", menu_rect, new[] { "設定内容をデフォルトに戻す" });
		SelectMenu("DecideMenuGroup", menu_rect, new[] { "設定を保存してメニューに戻る" });

		GameObject slider = Apm3Prefabs.Child("Slider", detail.transform.Find("SoundSetting").gameObject);
		slider.AddComponent<Slider>();
		Apm3Prefabs.Child("SoundVolumeText", slider).AddComponent<Text>();

		GameObject backup = detail.transform.Find("BackupClear").gameObject;
		GameObject yes = Apm3Prefabs.Child("ClearYesButton", backup);
		// Yes and No sit 200 units left and right of the page centre and share one cursor image.
		Image(yes, "apm3/test_btn_yes").rectTransform.anchoredPosition = new Vector2(-200, 0);
		yes.AddComponent<Button>();
		GameObject no = Apm3Prefabs.Child("ClearNoButton", backup);
		Image(no, "apm3/test_btn_no").rectTransform.anchoredPosition = new Vector2(200, 0);
		no.AddComponent<Button>();
		Image(Apm3Prefabs.Child("ClearCursorImage", backup), "apm3/test_cursor");
		Apm3Prefabs.Child("CompleteText", backup).AddComponent<Text>().text = "バックアップデータを削除しました";
		Apm3Prefabs.Child("NotificationText", backup).AddComponent<Text>().text = "バックアップデータを削除しますか？";

		root.AddComponent<Apm3GameTestMode>();
		return root;
	}

	/// <summary>
	/// One row of the game setting page: its choices, the text showing the chosen one and the
	/// highlight image.
	/// </summary>
	static void SelectMenu(string name, GameObject parent, string[] titles)
	{
		GameObject group = Apm3Prefabs.Child(name, parent);
		Apm3GameTestSelectMenuUI ui = group.AddComponent<Apm3GameTestSelectMenuUI>();
		// Set fills the component's serialized fields by name, and SetCursor(0) runs only once all
		// three fields are set.
		Apm3Prefabs.Set(ui, "select_menu_title", titles);
		Apm3Prefabs.Set(ui, "select_menu_text", Apm3Prefabs.Child("Text", group).AddComponent<Text>());
		Apm3Prefabs.Set(ui, "select_menu_image", Image(Apm3Prefabs.Child("SelectImage", group), "apm3/test_select"));
		ui.SetCursor(0);
	}

	static Image Image(GameObject obj, string sprite)
	{
		Image image = obj.AddComponent<Image>();
		// Resources.Load returns null for a sprite that is not found, which leaves the Image
		// without a sprite.
		image.sprite = Resources.Load<Sprite>(sprite);
		return image;
	}
}
