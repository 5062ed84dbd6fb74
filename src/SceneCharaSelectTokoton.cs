/*
 * Single-player character select for the mode that ends in the TokotonPuzzle scene. It builds on
 * the shared character-select scene, adds the ranking and title sprite banks, and hides the 2P,
 * CPU and opponent elements so that only the 1P side is shown. After every decision is made, it
 * waits 1.3 s, commits the chosen character, prepares the versus stage and changes scene with an
 * image fade.
 */
using UnityEngine;
using System.Collections;

public class SceneCharaSelectTokoton : SceneCharaSelect
{
	public GameObject ranking_prefab;
	private SceneRanking sub_scene_ranking = null;

	public SceneCharaSelectTokoton()
	{
		m_UseBankList = new GameDefine.eBank[]
		{
			GameDefine.eBank.CharaSelect,
			GameDefine.eBank.Str_JP,
			GameDefine.eBank.Ranking,
			GameDefine.eBank.Title
		};

		m_UseBgmList = new string[]
		{
			eBgm.B_Charaselect.ToString(),
		};

		m_UseSeList = new string[]
		{
			eSeq.chara_voice_common.ToString(),
		};
	}

	public override void Init()
	{
		base.Init();
		// The ranking pad group is shown and UiPadGroup hidden here, and both are flipped back
		// further down, so Init ends with UiPadGroup visible and the ranking group hidden.
		m_Base.GetObjectByName("UiPadGroupAddRanking").gameObject.SetActive(true);

		m_Base.GetObjectByName("UiPadGroup").gameObject.SetActive(false);

		// キャラ選択枠を非表示
		m_Base.GetObjectByName("charaselect_rollframe_2p").gameObject.SetActive(false);

		// キャラ選択星を非表示
		m_Base.GetObjectByName("charaselect_choicestar_2p").gameObject.SetActive(false);

		// 2PのUPアイコン、矢印画像を非表示
		m_Base.GetObjectByLabel("icon_root_r").gameObject.SetActive(false);
		m_Base.GetObjectByLabel("arrowr_up").gameObject.SetActive(false);
		m_Base.GetObjectByLabel("arrowr_dn").gameObject.SetActive(false);

		// キャラ選択絵文字を非表示
		m_Base.GetObjectByName("charaselect_choicemoji_cpu").gameObject.SetActive(false);
		m_Base.GetObjectByName("charaselect_choicemoji_2p").gameObject.SetActive(false);

		// CPUを非表示
		m_Base.GetObjectByName("game_cpu").gameObject.SetActive(false);

		// 2P名前ラベルを非表示
		m_Base.GetObjectByName("P2Name").gameObject.SetActive(false);

		// オーバーレイ名前ラベルを非表示
		m_Base.GetObjectByName("P1Name").gameObject.SetActive(false);

		// キャラ情報の外輪框を非表示
		m_Base.GetObjectByName("charaselect_nameframe").gameObject.SetActive(false);

		// 対戦相手のキャラは表示しない
		selectDatas[1].spine_root.gameObject.SetActive(false);

		// Hides the Apm-specific UI inherited from the base select screen.
		ApmUnVisibleUI();

		m_Base.GetObjectByName("game_1p").gameObject.SetActive(false);

		// タイトルで押したボタンによって1Pの色が変わるので通常の色にする
		m_Base.GetObjectByName("UiPadGroup").gameObject.SetActive(true);

		// This is the final state: the ranking pad group stays hidden for the rest of the scene.
		m_Base.GetObjectByName("UiPadGroupAddRanking").gameObject.SetActive(false);

		// 1P用の名前ラベルを表示
		m_Base.GetObjectByName("P1Name").gameObject.SetActive(true);
		// Moves the 1P name frame to a fixed slot, because the 2P and overlay labels it would
		// normally sit beside are hidden.
		m_Base.GetObjectByName("P1Name").image.rectTransform.anchoredPosition = new Vector2(492,-157);
		// Only in the CharaSelectTokoton scene, the player name text drops to y -456 while keeping
		// its x, and the 1P block group is hidden.
		if (GameMgr.Instance.Scene == GameDefine.eScene.CharaSelectTokoton)
		{
			var userNameP1 = m_Base.GetObjectByLabel("p1_name").image.rectTransform.anchoredPosition;
			m_Base.GetObjectByLabel("p1_name").image.rectTransform.anchoredPosition = new Vector2(userNameP1.x, -456);
			m_Base.GetObjectByName("p1_block_group").gameObject.SetActive(false);
		}

		// キャラ情報の枠を表示
		m_Base.GetObjectByName("charaselect_nameframe").gameObject.SetActive(true);
		// Swaps in the single-player variant of the name frame sprite.
		m_Base.GetObjectByName("charaselect_nameframe").image.sprite = SpriteBankMgr.Instance.GetSprite("charaselect_nameframe_single");
	}

	protected override bool UpdateSub ()
	{
		// Adds no per-frame logic on top of the base class.
		return false;
	}

	protected override void OnAllDecideProc()
	{
		StartCoroutine(AllDecide());
	}

	/// <summary>
	/// The order matters: SetDecideChara stores the pick before InitVSStage builds the stage from
	/// it, and only then does the scene change.
	/// </summary>
	IEnumerator AllDecide()
	{
		yield return new WaitForSeconds(1.3f);

		SetDecideChara();
		StageMgr.Instance.InitVSStage();
		GameMgr.Instance.ChangeScene(GameDefine.eScene.TokotonPuzzle, GameMgr.eFade.ImageFade);
	}
}
