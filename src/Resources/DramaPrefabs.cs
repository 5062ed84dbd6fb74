/*
 * The story drama's sub-game prefab that GameMgr.GetSubGamePrefab(Dorama) loads from
 * Resources/SubGame: the DramaController with its roots (drama, action, remain and Spine roots,
 * their canvas groups and the log mask) and its speech-balloon prefab (DramaWidetFukidasi with its
 * balloon image, name plate, message text and end mark). Only what the code reads is built; art is
 * placeholder sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public static class DramaPrefabs
{
	[PrefabBuilder("SubGame/Dorama")]
	static GameObject BuildDorama()
	{
		GameObject root = new GameObject("Dorama");
		DramaController controller = root.AddComponent<DramaController>();
		GameObject drama_root = Apm3Prefabs.Child("DramaRoot", root);
		Apm3Prefabs.Set(controller, "_DramaRoot", drama_root.transform);
		Apm3Prefabs.Set(controller, "_DramaCanvasGroup", drama_root.AddComponent<CanvasGroup>());
		Apm3Prefabs.Set(controller, "_SpineRoot", Apm3Prefabs.Child("SpineRoot", drama_root).transform);
		Apm3Prefabs.Set(controller, "_RemainRoot", Apm3Prefabs.Child("RemainRoot", drama_root).transform);
		Apm3Prefabs.Set(controller, "_log_mask_image", Apm3Prefabs.Child("LogMask", drama_root).AddComponent<Image>());
		GameObject action_root = Apm3Prefabs.Child("ActionRoot", drama_root);
		Apm3Prefabs.Set(controller, "_ActionRoot", action_root.transform);
		Apm3Prefabs.Set(controller, "_ActionCanvasGroup", action_root.AddComponent<CanvasGroup>());
		Apm3Prefabs.Set(controller, "FukidasiBaseObj", Resources.Load<GameObject>("SubGame/DramaFukidasi"));
		return root;
	}

	[PrefabBuilder("SubGame/DramaFukidasi")]
	static GameObject BuildFukidasi()
	{
		GameObject root = new GameObject("DramaFukidasi");
		DramaWidetFukidasi fukidasi = root.AddComponent<DramaWidetFukidasi>();
		Apm3Prefabs.Set(fukidasi, "fukidasi_img", root.AddComponent<Image>());
		Apm3Prefabs.Set(fukidasi, "cgroup", root.AddComponent<CanvasGroup>());
		Apm3Prefabs.Set(fukidasi, "nameText", Apm3Prefabs.Child("NameText", root).AddComponent<Text>());
		Apm3Prefabs.Set(fukidasi, "nameImage", Apm3Prefabs.Child("NameImage", root).AddComponent<Image>());
		Apm3Prefabs.Set(fukidasi, "mesText", Apm3Prefabs.Child("MesText", root).AddComponent<Text>());
		Apm3Prefabs.Set(fukidasi, "end_img", Apm3Prefabs.Child("EndMark", root).AddComponent<Image>());
		return root;
	}
}
