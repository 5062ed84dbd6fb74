/*
 * What the puzzle scenes hold in the Unity editor, set up in code: the scene object of every
 * ScenePuzzle scene with its DropPieceMgr, its two CPU agents, pause/result and attack UI components and the board's
 * prefabs (a board cell with its centre collider, a landing effect, a piece with its three stage
 * images and animation overlay, and a falling 2x2 group with its probe colliders). Only what the
 * code reads is built; art is placeholder sprites.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Unity.MLAgents.Policies;

public static class PuzzlePrefabs
{
	[RuntimeInitializeOnLoadMethod]
	static void HookScenes()
	{
		Engine.SceneBuilding += BuildPuzzleScene;
	}

	static void BuildPuzzleScene(string name, GameObject scene_obj)
	{
		ScenePuzzle scene = scene_obj.GetComponent<ScenePuzzle>();
		if (scene == null) { return; }
		scene._BoardCellPrefab = Resources.Load<GameObject>("game/BoardCell");
		scene._DropGroupPrefab = Resources.Load<GameObject>("game/DropGroup");
		scene._DropObjPrefab = Resources.Load<GameObject>("game/DropObj");
		scene._LandingObjPrefab = Resources.Load<GameObject>("game/LandingCell");
		scene_obj.AddComponent<DropPieceMgr>();
		scene_obj.AddComponent<PauseAndResultUI>();
		scene_obj.AddComponent<AttackUI>();
		for (int i = 0; i < 2; i++)
		{
			GameObject agent = Apm3Prefabs.Child("PuzzleCpuAgent_" + i, scene_obj);
			agent.AddComponent<BehaviorParameters>();
			agent.AddComponent<PuzzleBoard>();
			agent.AddComponent<PuzzleCpu>();
		}
	}

	[PrefabBuilder("game/BoardCell")]
	static GameObject BuildBoardCell()
	{
		GameObject root = new GameObject("BoardCell");
		((RectTransform)root.transform).sizeDelta = new Vector2(80f, 80f);
		root.AddComponent<BoxCollider2D>().size = new Vector2(80f, 80f);
		BoardCellObj cell = root.AddComponent<BoardCellObj>();
		cell.dbg_no = Apm3Prefabs.Child("dbg_no", root).AddComponent<Text>();
		GameObject center = Apm3Prefabs.Child("center", root);
		center.tag = "BoardCellCenter";
		cell.center_collider = center.AddComponent<BoxCollider2D>();
		cell.center_collider.size = new Vector2(40f, 40f);
		center.AddComponent<CircleCollider2D>().radius = 10f;
		return root;
	}

	[PrefabBuilder("game/LandingCell")]
	static GameObject BuildLandingCell()
	{
		GameObject root = new GameObject("LandingCell");
		root.AddComponent<Image>().enabled = false;
		root.AddComponent<LandingCellObj>();
		return root;
	}

	[PrefabBuilder("game/DropObj")]
	static GameObject BuildDropObj()
	{
		GameObject root = new GameObject("DropObj");
		((RectTransform)root.transform).sizeDelta = new Vector2(80f, 80f);
		root.AddComponent<BoxCollider2D>().size = new Vector2(80f, 80f);
		List<Image> images = new List<Image>();
		foreach (string image_name in new[] { "L2Image", "L1Image", "L0Image", "AnimeImage" })
		{
			images.Add(Apm3Prefabs.Child(image_name, root).AddComponent<Image>());
		}
		images[3].gameObject.AddComponent<PataAnimeImage>();
		DropObj drop = root.AddComponent<DropObj>();
		Apm3Prefabs.Set(drop, "_img_list", images);
		Apm3Prefabs.Set(drop, "_anime_data_list", new List<GameDataXcelObj.DropObjAnimeData>());
		return root;
	}

	[PrefabBuilder("game/DropGroup")]
	static GameObject BuildDropGroup()
	{
		GameObject root = new GameObject("DropGroup");
		((RectTransform)root.transform).sizeDelta = new Vector2(160f, 160f);
		DropGroup group = root.AddComponent<DropGroup>();
		group.cgroup = root.AddComponent<CanvasGroup>();
		group.drop_obj_list = new List<DropObj> { null, null, null, null };
		BoxCollider2D[] move_check = new BoxCollider2D[4];
		for (int i = 0; i < move_check.Length; i++)
		{
			move_check[i] = Apm3Prefabs.Child("MoveCheck_" + i, root).AddComponent<BoxCollider2D>();
		}
		Apm3Prefabs.Set(group, "move_check_collider", move_check);
		BoxCollider2D rot_check = Apm3Prefabs.Child("RotCheck", root).AddComponent<BoxCollider2D>();
		rot_check.size = new Vector2(150f, 150f);
		Apm3Prefabs.Set(group, "_rot_checkCollier", rot_check);
		return root;
	}
}
