/*
 * Builds the ranking layout, places a board prefab set to ten rows, and then asks RankingModule
 * for the rankings once. After that it pages through the received list with the left and right pad
 * buttons. UpdateExec runs a small state machine: Init calls GetRanking, which sets GetWait. The
 * request callback, or an immediate Limit or NexError result, sets GetApply, and the next frame
 * turns that into Idol, where input is read. Cancel either changes to the title scene or, in sub
 * mode, fades out, destroys the layout and board, and ends in the Destroy sub-state that
 * IsSubDestroy reports. Outside sub mode, a 20-second countdown returns to the title while GameMgr
 * is in Main mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using NexPlugin;

/// <summary>
/// シーン：ランキング
/// </summary>
public class SceneRanking : SceneBase
{
	//*----------------------------------------------------------------------*//

	[SerializeField]
	GameObject ranking_board_prefab;

	/// <summary>
	/// Root layout, created in Init and destroyed by GiziFadeChange or OnDestroy, whichever runs
	/// first.
	/// </summary>
	LayoutReproduction m_Base = null;
	LayoutImage m_LR = null;

	int m_Step = 0;
	float m_Timer = 0.0f;

	[SerializeField, Custom.Disable]
	eState now_staete = eState.Init;
	[SerializeField, Custom.Disable]
	int now_page = 0; //複数ページある場合に参照するインデックスだよ
	[SerializeField, Custom.Disable]
	int max_page = 0; //ランキングページの最大数
	[SerializeField, Custom.Disable]
	uint top_offset = 0;
	[SerializeField, Custom.Disable]
	bool _is_submode = false;

	[SerializeField,Custom.Disable]
	private NexPlugin.Ranking2.Ranking2Mode _now_ranking_mode = NexPlugin.Ranking2.Ranking2Mode.RANGE_RANKING;

	LayoutImage[] _page_num = new LayoutImage[2];
	Image[] _arrow_img = new Image[2];
	OkasiRankingBoard _rboard;
	
	/// <summary>
	/// Static, so the category survives across scene instances and must be set before Init, which
	/// picks the label and column headers from it.
	/// </summary>
	static private RankingModule.eCategory disp_category = RankingModule.eCategory.Total;
	public static RankingModule.eCategory DispCategory
	{
		get { return disp_category; }
		set { SceneRanking.disp_category = value; }
	}

	/// <summary>
	/// Row index returned by the board's SetData; stays -1 until data has arrived.
	/// </summary>
	private int _my_ranking_index = -1;

	public enum eState
	{
		Init,
		Idol,
		GetRanking,
		GetWait,
		GetApply,
	}
	public SceneRanking()
	{
		m_UseBankList = new GameDefine.eBank[] {
			GameDefine.eBank.Title,
			GameDefine.eBank.Str_JP,
			GameDefine.eBank.Ranking
		};
		m_UseBgmList = new string[] {
		};
	}

	public void SetRankingPrefab(GameObject prefab)
	{
		ranking_board_prefab = prefab;
	}

	public void SetSubMode(bool sub_mode)
	{
		_is_submode = sub_mode;
	}

	private Image _category_title_img;

	void OnCancelBtn()
	{
		// Exit is set before the coroutine starts so UpdateExec stops reading input during the
		// fade.
		if (_is_submode)
		{
			_sub_state = eSubState.Exit;
			StartCoroutine(GiziFadeChange());
			return;
		}
		GameMgr.Instance.ChangeScene(GameDefine.eScene.Title, GameMgr.eFade.ImageFade);
	}

	private const float YOU_ICON_OFFSET = -63;
	private const float YOU_ICON_POS_Y0 = -187;
	private const float YOU_ICON_OUT_OF_SERVICE = -817;
	Image _you_icon;

	/// <summary>
	/// Covers the screen with a white fade and waits 0.8 s, longer than the 0.5 s fade, before
	/// building the layout, then fades back in.
	/// </summary>
	public IEnumerator InitRanking(GameObject ranking_prefab)
	{
		FadeSwitchin.Instance.SetFadeOut(Color.white, 0.5f, true);
		SoundMgr.Instance.PlaySE("se_all", "Ui_Switchin");
		yield return new WaitForSeconds(0.8f);

		SetRankingPrefab(ranking_prefab);
		Init();

		FadeSwitchin.Instance.SetFadeIN(0.5f);
		yield return new WaitForSeconds(0.6f);

		SetInitDone();
		SetSubMode(true);
		yield return null;
	}

	/// <summary>
	/// Both objects are destroyed while the screen is black, and the fields are nulled so OnDestroy
	/// does not destroy them again; Destroy is set only after the fade-in wait.
	/// </summary>
	private IEnumerator GiziFadeChange()
	{
		FadeSwitchin.Instance.SetFadeOut(Color.black, 0.5f, true);
		yield return new WaitForSeconds(0.5f);

		Destroy(_rboard.gameObject);
		_rboard = null;
		Destroy(m_Base.gameObject);
		m_Base = null;

		FadeSwitchin.Instance.SetFadeIN(0.5f);
		SoundMgr.Instance.PlaySE("se_all", "Ui_Switchin");
		yield return new WaitForSeconds(0.5f);

		_sub_state = eSubState.Destroy;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public override void Init()
	{
		m_Base = LayoutReproduction.Create(Vector2.zero, "layout_ranking", CanvasMgr.eDispSort.Front);
		
		//ページ数設定
		_page_num[0] = m_Base.GetObjectByLabel("page_num");
		_page_num[1] = m_Base.GetObjectByLabel("page_base");
		// A negative x scale mirrors the left arrow horizontally.
		m_Base.GetObjectByLabel("arrow_l").transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
		m_Base.GetObjectByName("page_group").transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);
		_arrow_img[0] = m_Base.GetObjectByLabel("arrow_l").image;
		_arrow_img[1] = m_Base.GetObjectByLabel("arrow_r").image;
		// Shows "0 / 1", because a base of 0 is shown as 1; that makes the right arrow visible,
		// which is why the next line hides both arrows.
		SetPageNum(0, 0);
		_arrow_img[0].enabled = _arrow_img[1].enabled = false;

		//自分アイコン
		_you_icon = m_Base.GetObjectByName("ranking_you").image;
		_you_icon.enabled = false;
		m_Base.GetObjectByName("ranking_outside_frame").gameObject.SetActive(false);

		m_Base.GetObjectByName("page_group").gameObject.SetActive(false);

		_category_title_img = m_Base.GetObjectByLabel("ranking_title_img").image;
		_category_title_img.enabled = false;
		m_Base.GetObjectByName("pad_group").gameObject.SetActive(false);
		_category_title_img.enabled = false;
		_category_title_img.rectTransform.localScale = new Vector3(0.5f, 0.5f, 0.5f);


		//カテゴリ名はサーバーで取ってこられないので、ここでしらべてちょこっと設定
		Text category_txt = FpsDisplay.CreatText("category_txt", Vector2.zero, _category_title_img.rectTransform);
		category_txt.color = Color.white;
		category_txt.alignment = TextAnchor.MiddleRight;
		category_txt.rectTransform.sizeDelta = new Vector2(162, 60);
		category_txt.rectTransform.anchoredPosition = new Vector2(410, -16);
		category_txt.fontSize = 60;
		// Only Total and Score get label text; any other category leaves the text as created.
		if (DispCategory == RankingModule.eCategory.Total)
		{
			category_txt.text = "ひとりでとことんランキング";
		}

		if (DispCategory == RankingModule.eCategory.Score)
		{
			// For Score, the score and time header sprites are swapped and moved, and the
			// max-combo header is hidden.
			category_txt.text = "対戦ランキング";
			//勝利ラウンド数を変更
			m_Base.GetObjectByName("ranking_item_score").image.sprite = SpriteBankMgr.Instance.GetSprite("ranking_wintime");
			m_Base.GetObjectByName("ranking_item_score").image.SetNativeSize();
			m_Base.GetObjectByName("ranking_item_score").image.rectTransform.anchoredPosition = new Vector2(952, -110);
			m_Base.GetObjectByName("ranking_item_time").image.sprite = SpriteBankMgr.Instance.GetSprite("ranking_character");
			m_Base.GetObjectByName("ranking_item_time").image.SetNativeSize();
			m_Base.GetObjectByName("ranking_item_time").image.rectTransform.anchoredPosition = new Vector2(1232, -110);
			m_Base.GetObjectByName("ranking_item_maxcombo").image.enabled = false;
		}


		//すこしクレジット調整
		SingletonMonoBehaviour<Apm3Module>.Instance.SetCreditTextPos(new Vector2(0, -450));

		// ranking_board_prefab must already be set, either serialized or through SetRankingPrefab,
		// or this instantiation has nothing to copy.
		GameObject rankboard = GameObject.Instantiate(ranking_board_prefab, m_Base.GetObjectByName("ranking_prefab_node").gameObject.transform);
		_rboard = rankboard.GetComponent<OkasiRankingBoard>();
		// Passed in the order of the 1, 2, 3 and n frame keys.
		_rboard.SetRankSprite(new Sprite[] {
			SpriteBankMgr.Instance.GetSprite("ranking_1_frame"),
			SpriteBankMgr.Instance.GetSprite("ranking_2_frame"),
			SpriteBankMgr.Instance.GetSprite("ranking_3_frame"),
			SpriteBankMgr.Instance.GetSprite("ranking_n_frame")
		});
		_rboard.Init(10);	//オカシリのページあたりのランキング表示量に合わせて10件設定

		// Restarts the idle countdown each time the layout is built.
		advertise_wait_time = ADVERTISE_DISP_TIME;
	}

	void OnDestroy()
	{
		// GiziFadeChange may already have destroyed and nulled these, hence the null checks.
		if (_rboard != null)
		{
			Destroy(_rboard.gameObject);
		}
		_rboard = null;

		if (m_Base != null)
		{
			Destroy(m_Base.gameObject);
		}
		m_Base = null;
		_page_num = null;
	}

	[SerializeField, Custom.Disable]
	private eSubState _sub_state = eSubState.None;
	private const float ADVERTISE_DISP_TIME = 20.0f;
	private float advertise_wait_time = ADVERTISE_DISP_TIME;
	public enum eSubState
	{
		None,
		Run,
		Exit,
		Destroy,
	}
	public bool IsSubDestroy() { return _sub_state == eSubState.Destroy; }

	public override void UpdateExec()
	{
		// Nothing runs until the fade has finished and no ranking request is in progress.
		if (!ScreenFader.isFadeEnd) { return; }
		if (SingletonMonoBehaviour<RankingModule>.Instance.IsRunning()) { return; }

		if (_is_submode)
		{
			switch (_sub_state)
			{
				case eSubState.Exit:
				case eSubState.Destroy:
					return;
			}
		}

		if (!_is_submode)
		{
			// Only Init resets this, and page input does not, so paging does not delay the return
			// to the title.
			advertise_wait_time -= Time.deltaTime;

			if (advertise_wait_time < 0 && GameMgr.Instance.Mode == GameMgr.eMode.Main)
			{
				OnCancelBtn();
				return;
			}
		}

		switch( now_staete )
		{
		// The request uses offset 0, which takes the first-load path in the callback and resets
		// the page to 0.
		case eState.Init:
			//ページが1つしかない想定の状態で処理しているよ
			GetRanking(disp_category, 0);
			return;

		case eState.Idol:
			UpdateIdol();
			return;
		// The result is applied in the callback; this state only hands control to Idol one frame
		// later.
		case eState.GetApply:	//終了処理
			SetState(eState.Idol);
			return;
		case eState.GetWait:
		case eState.GetRanking:
		default:
			return;
		}
	}

	private void UpdateIdol()
	{
		PadData pad = SingletonMonoBehaviour<PadMgr>.Instance.GetPad(0);
		// Cancel is checked first, and a left press takes priority over a right press in the same
		// frame.
		if (TorretroPad.IsApm3RankingCancel(pad))
		{
			OnCancelBtn();
			return;
		}
		if (pad.GetKeyDown(PadData.eBtn.ALeft))
		{
			if (now_page - 1 >= 0)
			{
				now_page--;
				// Each page shows ten rows starting at now_page * 10; for example, page index 2
				// shows rows 20 to 29.
				_rboard.DispData(now_page * 10, 10, DispCategory);
				SetPageNum(now_page + 1, max_page);
				SetYouIconPos(_my_ranking_index, now_page * 10, 10);
				SoundMgr.Instance.PlaySE("se_all", "Ui_Move");
			}
		}
		else if (pad.GetKeyDown(PadData.eBtn.ARight))
		{
			if(now_page + 1 < max_page)
			{
				now_page++;
				_rboard.DispData(now_page * 10, 10, DispCategory);
				SetPageNum(now_page + 1, max_page);
				SetYouIconPos(_my_ranking_index, now_page * 10, 10);
				SoundMgr.Instance.PlaySE("se_all", "Ui_Move");
			}
		}
	}

	private void SetState(eState next)
	{
		now_staete = next;
	}


	/// <summary>
	/// ランキングを取得
	/// </summary>
	/// <param name="category">取得するランキングのカテゴリ</param>
	private void GetRanking( RankingModule.eCategory category , uint top_offset )
	{
		RankingModule.eNexRet ret = RankingModule.eNexRet.Success;
		SetState( eState.GetWait);
		// A range request asks for 100 entries, while NEAR_RANKING mode asks for 25.
		uint get_param = 100;	//総合ランキング（個人記録）の場合
		if (_now_ranking_mode == NexPlugin.Ranking2.Ranking2Mode.NEAR_RANKING)
		{
			get_param = 25;	//周辺取得の場合
		}
		SingletonMonoBehaviour<RankingModule>.Instance.SetRankingGetParam(top_offset , get_param , _now_ranking_mode);
		ret = SingletonMonoBehaviour<RankingModule>.Instance.GetRanking(disp_category, (api_result, dispdata_list) => 
		{
			// On failure the scene takes the cancel path but still sets GetApply below.
			if (api_result != RankingModule.eNexRet.Success)
			{
				Debug.Log("接続にしっぱい");
				OnCancelBtn();
			}
			else
			{
				ulong my_data_play_id = 0;

				// An offset of 0 means a fresh load that returns to the first page; a nonzero
				// offset moves one page forward when there is a next page.
				bool range = top_offset != 0;
				_my_ranking_index = _rboard.SetData(dispdata_list, range, my_data_play_id, disp_category);
				//最大ページ数の計算
				max_page = Mathf.CeilToInt(_rboard.DispDataNum / 10.0f);    //総数から更新
				if (!range)
				{
					now_page = 0;   //カテゴリ更新なので、1に設定するよ
				}
				else if (now_page + 1 < max_page)
				{
					now_page++; //透かさずこの後に1ページ次に表示したい
				}
				_rboard.DispData(now_page * 10, 10, DispCategory);
				SetPageNum(now_page + 1, max_page);
				SetYouIconPos(_my_ranking_index, now_page * 10, 10);
				m_Base.GetObjectByName("page_group").gameObject.SetActive(true);
			}
			SetState(eState.GetApply);  //処理体制に移行
		});

		// These results mean no callback will follow, so the state leaves GetWait here; any other
		// result waits for the callback.
		if (ret == RankingModule.eNexRet.Limit)
		{
			SetState( eState.GetApply );	//処理体制に移行
		}
		else if (ret == RankingModule.eNexRet.NexError)
		{
			SetState( eState.GetApply );
		}

		Debug.Log("ランキング取得APIリザルト:" + ret.ToString());
	}

	//*----------------------------------------------------------------------*//

	//ページ数表示
	private void SetPageNum(int now_page, int base_page)
	{
		_page_num[0].SetNum(now_page);
		if (base_page == 0) { base_page = 1; } //ページ0枚は無いよビコーズ、1枚目として表記する
		_page_num[1].SetNum(base_page);

		//矢印表示
		_arrow_img[0].enabled = now_page > 1;   //ページが最初じゃない時、左矢印表示
		_arrow_img[1].enabled = !(now_page == base_page); //ページが最後じゃない時、右矢印表示
	}

	private void SetYouIconPos(int list_idx, int list_top_index, int list_page_item_num)
	{
	}
}
