/*
 * What the DramaTest scene file holds besides SceneDramaTest: the root the skeletons are put under
 * and the DBGDramaTestCanvas debug menu, whose buttons call SceneDramaTest.OnClickAnime with the
 * action numbers it knows.
 */
using UnityEngine;
using UnityEngine.UI;

public static class DramaTestScene
{
	[RuntimeInitializeOnLoadMethod]
	static void SetSceneFields()
	{
		Engine.SceneBuilding += (name, go) =>
		{
			if (name != "DramaTest") { return; }
			SceneDramaTest scene = go.GetComponent<SceneDramaTest>();
			scene.spine_root = Apm3Prefabs.Child("SpineRoot", go).transform;
			GameObject canvas = Apm3Prefabs.Child("DBGDramaTestCanvas", go);
			canvas.AddComponent<DbgDramaTest>();
			canvas.SetActive(false);
			string[] buttons = { "SadButton", "", "ComboButton", "SkinButton", "StageSkinButton", "StageSkinTaskButton", "BugTestButton", "BugTestTaskButton" };
			for (int i = 0; i < buttons.Length; i++)
			{
				if (buttons[i] == "") { continue; }
				int anime_idx = i - 1;
				GameObject btn = Apm3Prefabs.Child(buttons[i], canvas);
				btn.AddComponent<Image>().sprite = Resources.Load<Sprite>("dbg/dbg_btn");
				btn.AddComponent<Button>().onClick.AddListener(() => scene.OnClickAnime(anime_idx));
			}
		};
	}
}
