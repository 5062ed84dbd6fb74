/*
 * What the boot scene and the prefabs hold in the Unity editor, set up in code: the object kept
 * across scenes with the managers, the display layers, and the switch-in and loading screens with
 * the children they look up. Only what the code reads is built.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class SceneSetup
{
	[RuntimeInitializeOnLoadMethod]
	static void CreateManagers()
	{
		GameObject root = new GameObject("GameMgr");
		// DontDestroyOnLoad keeps this root and every manager created under root.transform alive
		// across scene loads, so they are built once per run.
		Object.DontDestroyOnLoad(root);
		// CanvasMgr is added ahead of the fader screens at the end, because CreateFaderUI
		// registers their objects through CanvasMgr.Instance.
		root.AddComponent<CanvasMgr>();
		root.AddComponent<GameMgr>();
		SingletonMonoBehaviour<SoundMgr>.Create("SoundMgr", root.transform);
		SingletonMonoBehaviour<SpriteBankMgr>.Create("SpriteBankMgr", root.transform);
		SingletonMonoBehaviour<ScreenFader>.Create("ScreenFader", root.transform);
		SingletonMonoBehaviour<JsonFileMgr>.Create("JsonFileMgr", root.transform);
		SingletonMonoBehaviour<TextMgr>.Create("TextMgr", root.transform);
		SingletonMonoBehaviour<SaveDataMgr>.Create("SaveDataMgr", root.transform);
		SingletonMonoBehaviour<PadMgr>.Create("PadMgr", root.transform);
		SingletonMonoBehaviour<StageMgr>.Create("StageMgr", root.transform);
		SingletonMonoBehaviour<SpineDataMgr>.Create("SpineDataMgr", root.transform);
		// The Spine manager's private material list is filled after Create, with two new
		// materials.
		Apm3Prefabs.Set(SpineDataMgr.Instance, "_spine_default_material", new List<Material> { new Material(), new Material() });
		SingletonMonoBehaviour<OffScreenSpineMgr>.Create("OffScreenSpineMgr", root.transform);
		RenderTexture[] room_tex = new RenderTexture[OffScreenSpineMgr.ROOM_MAX];
		// Each of the ROOM_MAX rooms gets its own 1024 by 1024 render texture with a 24-bit depth
		// buffer.
		for (int i = 0; i < room_tex.Length; i++) { room_tex[i] = new RenderTexture(1024, 1024, 24); }
		Apm3Prefabs.Set(OffScreenSpineMgr.Instance, "_offscrean_tex_array", room_tex);
		// This path matches the PrefabBuilder on BuildOffScreenSpineRoom below, so the loaded
		// object is the room that method builds.
		Apm3Prefabs.Set(OffScreenSpineMgr.Instance, "_offscreanRoomPrefab", Resources.Load<GameObject>("offscreen/OffScreenSpineRoom"));
		SingletonMonoBehaviour<RankingModule>.Create("RankingModule", root.transform);
		SingletonMonoBehaviour<Apm3ABaaSGsModule>.Create("Apm3ABaaSGsModule", root.transform);
		SingletonMonoBehaviour<Apm3Module>.Create("Apm3Module", root.transform);
		SingletonMonoBehaviour<OnlineVSModule>.Create("OnlineVSModule", root.transform);
		// Both screens go through the same helper, so each gets the full set of children; Init
		// runs only after the fields are set.
		CreateFaderUI<FadeSwitchin>("FadeSwitchin").Init();
		CreateFaderUI<LoadingText>("LoadingText").Init();
	}

	[PrefabBuilder("offscreen/OffScreenSpineRoom")]
	static GameObject BuildOffScreenSpineRoom()
	{
		GameObject room = new GameObject("OffScreenSpineRoom");
		GameObject camera = new GameObject("Camera");
		// Passing false keeps the camera's local transform at its defaults under the room.
		camera.transform.SetParent(room.transform, false);
		Apm3Prefabs.Set(room.AddComponent<OffScreenSpineRoomObj>(), "_camera", camera.AddComponent<Camera>());
		return room;
	}

	/// <summary>
	/// The object's display layer comes from T's DispZ. Type.GetField with no binding flags finds
	/// only a public field, so T must declare a public _load_side_anime. Otherwise GetField returns
	/// null and SetValue throws.
	/// </summary>
	static T CreateFaderUI<T>(string name) where T : DefaultUIBase
	{
		GameObject obj = new GameObject(name);
		T ui = obj.AddComponent<T>();
		CanvasMgr.Instance.EntryDispObj(obj, ui.DispZ);
		Image loading = AddImage("loading_img", obj.transform);
		// SideImage is a child of loading_img, not of the screen root.
		AddImage("SideImage", loading.transform);
		AddImage("LowerImage", obj.transform);
		GameObject group = new GameObject("SwitchinGroup");
		group.transform.SetParent(obj.transform, false);
		// A CanvasGroup's alpha also applies to its children, which here are the three switchin
		// images added next.
		group.AddComponent<CanvasGroup>();
		AddImage("switchin_pink", group.transform);
		AddImage("switchin_white", group.transform);
		AddImage("switchin_black", group.transform);
		Sprite[] anime = new Sprite[6];
		// Six sprites are loaded, common/load_side_0 through common/load_side_5.
		for (int i = 0; i < anime.Length; i++) { anime[i] = Resources.Load<Sprite>("common/load_side_" + i); }
		typeof(T).GetField("_load_side_anime").SetValue(ui, anime);
		return ui;
	}

	static Image AddImage(string name, Transform parent)
	{
		GameObject obj = new GameObject(name);
		obj.transform.SetParent(parent, false);
		return obj.AddComponent<Image>();
	}
}
