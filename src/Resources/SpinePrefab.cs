/*
 * Builds the Spine bundle objects that SpineDataMgr loads through FileLoader
 * (asb/<name>/<name>): an object holding SpineSkeletonObj with a skeleton data asset. The
 * skeleton art is not part of the sources, so each asset is a placeholder skeleton that has the
 * motions the game plays by name.
 */
using System.Collections.Generic;
using System.IO;
using Spine.Unity;
using UnityEngine;

public static class SpinePrefab
{
	static readonly string[] ANIME_NAMES = {
		"title_start", "title", "title_loop", "animation",
		"game_1", "game_2", "game_3", "game_4", "game_5", "game_6", "game_7", "game_8", "game_wait",
		"adv_happy", "adv_sad", "charasele_ok", "charaselect_ok", "continue", "gameover", "allclear",
		"combo", "result_win", "result_lose", "result_draw",
		"gamestart", "gamestart_bg", "fever_bg", "fever_bg_header", "fever_lightframe",
		"openattack_in", "openattack_loop", "openattack_out", "wall_open", "wall_open_end",
		"gamestart_bg_loop", "gamestart_bg_header_2", "game_pinch", "fever_1p", "fever_2p", "fever_1p_loop",
		"fever_2p_loop", "fever_1p_end", "fever_2p_end",
	};

	[PrefabBuilder("asb/title/title")]
	[PrefabBuilder("asb/charaselect_ok/charaselect_ok")]
	[PrefabBuilder("asb/effect_continue/effect_continue")]
	[PrefabBuilder("asb/combo/combo")]
	[PrefabBuilder("asb/result_draw/result_draw")]
	[PrefabBuilder("asb/result_win/result_win")]
	[PrefabBuilder("asb/result_lose/result_lose")]
	[PrefabBuilder("asb/gamestart/gamestart")]
	[PrefabBuilder("asb/gamestart_bg/gamestart_bg")]
	[PrefabBuilder("asb/gamestart_bg_header/gamestart_bg_header")]
	[PrefabBuilder("asb/chara_1/chara_1")]
	[PrefabBuilder("asb/chara_2/chara_2")]
	[PrefabBuilder("asb/chara_3/chara_3")]
	[PrefabBuilder("asb/chara_4/chara_4")]
	[PrefabBuilder("asb/chara_5/chara_5")]
	[PrefabBuilder("asb/chara_6/chara_6")]
	[PrefabBuilder("asb/chara_7/chara_7")]
	[PrefabBuilder("asb/chara_8/chara_8")]
	[PrefabBuilder("asb/chara_9/chara_9")]
	[PrefabBuilder("asb/chara_10/chara_10")]
	static GameObject Build(string path)
	{
		string name = Path.GetFileName(path);
		GameObject obj = new GameObject(name);
		SpineSkeletonObj skeleton = obj.AddComponent<SpineSkeletonObj>();
		skeleton.file_name = name;
		skeleton.skeleton_data = SkeletonDataAsset.Create(name, ANIME_NAMES);
		return obj;
	}
}
