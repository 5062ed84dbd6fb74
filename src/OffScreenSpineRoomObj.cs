/*
 * One render room: its camera draws into the given render texture, and the room owns the skeleton
 * animations created under it. A room counts as in use while it holds any animation. Init must run
 * first, because the list it creates is what the add and remove methods work on.
 */
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;

public class OffScreenSpineRoomObj : MonoBehaviour
{

	[SerializeField]
	private Camera _camera;
	[SerializeField]
	private List<SkeletonAnimation> _animeList;

	public bool IsUse()
	{
		return _animeList.Count > 0;
	}

	/// <summary>
	/// Any skeletons from a previous list are destroyed before a fresh list replaces it.
	/// </summary>
	public void Init(RenderTexture _rt)
	{
		_camera.targetTexture = _rt;
		RemoveAllAnime();
		_animeList = new List<SkeletonAnimation>();
	}

	/// <summary>
	/// The new skeleton is parented at the room's origin and unit scale, so it appears in this
	/// room's camera.
	/// </summary>
	public SkeletonAnimation AddSkeltonAnime(SkeletonDataAsset skeldata)
	{
		SkeletonAnimation anime = SkeletonAnimation.NewSkeletonAnimationGameObject(skeldata);
		anime.transform.SetParent(transform, false);
		anime.transform.localPosition = Vector3.zero;
		anime.transform.localScale = Vector3.one;
		_animeList.Add(anime);

		return anime;
	}

	/// <summary>
	/// Destroys and removes only the first matching entry, and returns at once so the loop never
	/// continues over the shortened list.
	/// </summary>
	public void RemoveAnime(SkeletonAnimation src_anime)
	{
		//指定したものもは消す
		for (int i = 0; i < _animeList.Count; i++)
		{
			if (_animeList[i] == src_anime)
			{
				Destroy(_animeList[i].gameObject);
				_animeList.Remove(src_anime);
				return;
			}
		}
	}

	public void RemoveAllAnime()
	{
		//全てをきす
		if (_animeList != null)
		{
			for (int i = 0; i < _animeList.Count; i++)
			{
				Destroy(_animeList[i].gameObject);
			}
			_animeList.Clear();
		}
	}

	/// <summary>
	/// Matches by GameObject name and changes only the first match.
	/// </summary>
	public void SetVislble(string name, bool v)
	{
		for (int i = 0; i < _animeList.Count; i++)
		{
			if (_animeList[i].name == name)
			{
				_animeList[i].gameObject.SetActive(v);
				break;
			}
		}
	}

	public void SetAllVisible(bool v)
	{
		for (int i = 0; i < _animeList.Count; i++)
		{
			_animeList[i].gameObject.SetActive(v);
		}
	}
}
