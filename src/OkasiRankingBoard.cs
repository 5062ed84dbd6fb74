/*
 * Keeps a fixed pool of row objects cloned from a hidden template and fills them from a list of
 * ranking entries. Init must run first to build the pool. SetData then stores the list and reports
 * where the player's entry sits, and DispData copies a window of that list, starting at an offset,
 * onto the rows. SetRankSprite must supply the rank background sprites before DispData runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using static RankingData;

/// <summary>
/// ランキング表示ボード
/// </summary>
public class OkasiRankingBoard : MonoBehaviour {
	public const int OUT_OF_RANK_INDEX = -1;
	[SerializeField]
	private GameObject	RankingListItemBase;		//表示するためのベース
	[SerializeField]
	private Transform _scroll_content;

	public Text _dbg_text;

	private List<RankingListItem>	_list_item;

	[SerializeField][Custom.Disable]
	private List<RankingData.DispRankData> _disp_rank_list = new List<RankingData.DispRankData>();

	public int DispDataNum { get { return _disp_rank_list.Count; } }

	/// <summary>
	/// Needs at least four entries, because GetRankBgSprite reads indexes 0 to 3.
	/// </summary>
	private Sprite[] _rank_bg_sprite;		// ランキング順位背景画像：1位, 2位, 3位, それ以外

	// ランキング順位背景画像の設定
	public void SetRankSprite(Sprite[] _rank_sprite)
	{
		_rank_bg_sprite = _rank_sprite;
	}

	// ランキング順位背景画像を取得
	private Sprite GetRankBgSprite(uint rank)
	{
		// Ranks 1 to 3 pick their own sprite, and every other rank, 0 included, falls to index 3;
		// for example, rank 7 gives _rank_bg_sprite[3].
		switch (rank)
		{
			case 1: return _rank_bg_sprite[0];
			case 2: return _rank_bg_sprite[1];
			case 3: return _rank_bg_sprite[2];
			default: return _rank_bg_sprite[3];
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Init(
		int		max_list_item_num
	) {
		// Clones made from an inactive template start inactive, so their Start has not run yet and
		// item.Init is called directly below.
		RankingListItemBase.SetActive(false);

		_list_item = new List<RankingListItem>();

		for(int i = 0; i < max_list_item_num; i++)
		{
			GameObject item_go = Instantiate(RankingListItemBase);
			item_go.transform.SetParent(_scroll_content, false);
			RankingListItem item = item_go.GetComponent<RankingListItem>();
			item.Init();
			// Placeholder rows are numbered from 1 with no background sprite until DispData
			// overwrites them.
			item.SetData(null, (uint)(i+1), string.Format("dummy{0}", i), 1, "", i+1, -1, -1);
			_list_item.Add(item);
		}
	}

	// データセット
	public int SetData(	//-1だったら見つからなかった、それ以外は自分のデータ位置。
		List<RankingData.DispRankData>	data_list, 
		bool connect_data,
		ulong player_pid,
		RankingModule.eCategory disp_mode
	) {
		_disp_rank_list = data_list;
		int myrank = OUT_OF_RANK_INDEX;

		//自分のデータ位置を調べる(基準0)
		for (int i = 0; i < _disp_rank_list.Count; i++)
		{
			// The loop never breaks, so if a PID appears twice the later index is returned.
			if (_disp_rank_list[i].PID == player_pid)
			{
				myrank = i;
			}
		}

		//マイランカーを見つけたとき
		if(myrank != OUT_OF_RANK_INDEX)
		{
			//見つけた位置を返す
			return myrank;
		}
		//見つからなかった場合
		else
		{
			return OUT_OF_RANK_INDEX;
		}
	}

	// 表示位置のランキングデータセット
	public void DispData(
		int		  top_offset,
		int		  disp_num,
		RankingModule.eCategory disp_mode
	) {
		for (int i = 0; i < _list_item.Count; i++)
		{
			RankingListItem item = _list_item[i];
			// For example, top_offset 10 with five rows maps rows 0 to 4 onto entries 10 to 14,
			// and rows past the list end are hidden.
			int data_idx = top_offset + i;
			item.SetVisible(i < disp_num && data_idx < _disp_rank_list.Count);
			// 表示数までセットする
			if (i < disp_num && data_idx < _disp_rank_list.Count) {
				// ランキングデータ位置取得
				RankingData.DispRankData data = _disp_rank_list[data_idx];

				// This must come before SetData, because SetText reads the flag while writing each
				// field.
				item.SetUnInvalidFlag(data.IsInvalid);

				// The Score category leaves the time empty and passes Combo as the last argument,
				// so a value above -1 there shows the character icon in place of the combo text.
				if (disp_mode == RankingModule.eCategory.Score)
				{
					item.SetData(
						GetRankBgSprite(data.rank),
						data.rank, 
						data.UserName, 
						data.Score,
						null, 
						-1,
						-1,
						data.Combo);
				}
				else
				{
					item.SetData(
						GetRankBgSprite(data.rank),
						data.rank, 
						data.UserName, 
						data.Score, 
						data.StrTime, 
						data.Combo, 
						-1, 
						-1);
				}
			}
		}	
	}
}
