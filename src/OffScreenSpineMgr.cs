/*
 * A scene singleton that builds one render room per serialized render texture at Start. Each
 * room's camera draws into its texture, and room i is placed at x = -2000 × (i + 1), giving -2000,
 * -4000 and so on. Callers address rooms by index to find a free one, add or remove skeleton
 * animations, or switch rooms on and off.
 */
using UnityEngine;
using System.Collections.Generic;

//　オフスクリーンスパインの管理クラス

public class OffScreenSpineMgr : SingletonMonoBehaviour<OffScreenSpineMgr>
{
	public const int ROOM_MAX = 4;

	[SerializeField]
	private RenderTexture[] _offscrean_tex_array;

	[SerializeField]
	private GameObject _offscreanRoomPrefab;
	[SerializeField]
	private List<OffScreenSpineRoomObj> _roomList;

	public void Start()
	{
		// ゲーム起動時に部屋を作る（可能性）
		CreateOffScreanRoom();
	}

	public void CreateOffScreanRoom()
	{
		_roomList = new List<OffScreenSpineRoomObj>();
		for (int i = 0; i < _offscrean_tex_array.Length; i++)
		{
			// The room prefab must carry OffScreenSpineRoomObj, which receives the texture with
			// the same index.
			var go = Instantiate(_offscreanRoomPrefab);
			go.transform.SetParent(transform, false);
			go.transform.localPosition = new Vector3(-2000 + (-2000 * i), 0, 0);
			go.transform.localScale = Vector3.one;

			var room = go.GetComponent<OffScreenSpineRoomObj>();
			room.Init(_offscrean_tex_array[i]);
			_roomList.Add(room);
		}
	}

	/// <summary>
	/// Returns the first room with no skeletons. When every room is in use it falls back to room 0.
	/// </summary>
	public int GetUnUseRoomID()
	{
		for (int i = 0; i < _roomList.Count; i++)
		{
			if (_roomList[i].IsUse() == false)
			{
				return i;
			}
		}
		return 0;
	}

	public RenderTexture GetRoomRenderTex(int room_id)
	{
		return _offscrean_tex_array[room_id];
	}

	public Spine.Unity.SkeletonAnimation SetSkeltonAnime(int room_id, Spine.Unity.SkeletonDataAsset sda)
	{
		return _roomList[room_id].AddSkeltonAnime(sda);
	}

	public void AllDestroy()
	{
		for (int i = 0; i < _roomList.Count; i++)
		{
			_roomList[i].RemoveAllAnime();
		}
	}

	public void DestroyAnime(int room_id, Spine.Unity.SkeletonAnimation sa)
	{
		_roomList[room_id].RemoveAnime(sa);
	}


	//部屋を取り出す
	public OffScreenSpineRoomObj GetRoomObj(int room_idx)
	{
		return _roomList[room_idx];
	}


	/// <summary>
	/// Needs at least one entry per room. The endless puzzle scene passes four values and enables
	/// only room 0.
	/// </summary>
	public void SetEnableRoom(bool[] enable)
	{
		for (int i = 0; i < _roomList.Count; i++)
		{
			_roomList[i].gameObject.SetActive(enable[i]);
		}
	}

	/// <summary>
	/// Makes an empty child under parent with a 1920 × 1200 RectTransform at the origin.
	/// </summary>
	public GameObject CreateSpineRootObj(Transform parent)
	{
		GameObject go = new GameObject();
		go.transform.SetParent(parent, false);
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		var rectTr = go.AddComponent<RectTransform>();
		rectTr.sizeDelta = new Vector2(1920f, 1200f);


		return go;
	}

}
