/*
 * Runs the single-player endless puzzle scene on top of ScenePuzzle. Init and InitLastProc set
 * endless mode, hide the second board and set up the time, score and background UI. Each frame,
 * UpdateExec derives speed and colour levels from the turn count, advances the play timer, copies
 * board totals into the score digits, and ends the run once the score reaches 9999999. Both
 * endings, a clear through OnClearTokoton and a loss through OnGameoverProc, first call
 * SendRankingScore. They then play a result animation, wait in UploadWait and finish in
 * Apm3EndProc, which may show the network rank before the scene returns to the logo.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Spine.Unity;
using DG.Tweening;
using UnityEngine.UI;

/// とことんぱずる
public class SceneTokotonPuzzle : ScenePuzzle
{
	/// <summary>
	/// Returning Tokoton makes the mode checks in InitLastProc and SendRankingScore take their
	/// endless-mode branch unless a subclass overrides this.
	/// </summary>
	protected override StageMgr.ePlayMode DropPiceMode { get { return StageMgr.ePlayMode.Tokoton; } }
	protected override string StartBg0AnimeName { get { return "gamestart_bg_1P"; } }
	protected override string LoopBg0AnimeName { get { return "gamestart_bg_loop_1P"; } }
	protected override string StartBg1AnimeName { get { return "gamestart_bg_header_1"; } }
	const int MAX_TIME_HHMM = 99;

	/// <summary>
	/// Play time in milliseconds as last drawn. It is also the time passed to the high score check
	/// and the ranking send, so it stays pinned at max_ts once that cap is passed.
	/// </summary>
	[SerializeField][Custom.Disable] protected double		total_play_ms;
	TimeSpan max_ts = new TimeSpan(999, 59, 59); // 999:59:59が最大

	/// <summary>
	/// Seconds of play summed from Time.deltaTime, counted only while unpaused and in the Play
	/// step.
	/// </summary>
	protected double   _total_count_time;
	private BoardOne _my_board;

	/// <summary>
	/// Each speed step is multiplied by this value, which is read from the saved speed difficulty
	/// in InitLastProc.
	/// </summary>
	private float		difficurity_speed_val = 1.0f;

	protected LayoutImage[] time_img;
	[SerializeField][Custom.Disable][Tooltip("スピードレベル")]
	private int speed_level_num = 0;
	/// <summary>
	/// Set to -1 after the third colour level-up, which stops any further level-ups.
	/// </summary>
	[SerializeField][Custom.Disable][Tooltip("色レベル")]
	private int color_level_num = 0;
	/// <summary>
	/// Cached board totals: the UI digits are rewritten only when a board value differs. These
	/// caches are also the values that get saved and sent.
	/// </summary>
	private int _save_get_num = 0;
	private int _save_max_combo = 0;
	private int _save_score = 0;
	/// <summary>
	/// The colour level for which the background was last changed. It keeps counting after colour
	/// level-ups stop.
	/// </summary>
	private int _bg_change_count;

	const float BG_CHANGE_TIME = 0.8f;

	/// <summary>
	/// Index 0 shows pieces eaten, 1 the max combo and 2 the total score.
	/// </summary>
	protected LayoutImage[] score_num_ojb = new LayoutImage[3];

	public GameObject ranking_prefab;
	SceneRanking sub_scene_ranking;

	private LayoutImage _local_highscore_img;

	int dbg_clear_count = -1;

	public SceneTokotonPuzzle() : base()
	{
		// Asset banks and BGM names this scene needs loaded.
		m_UseBankList = new GameDefine.eBank[] {
			GameDefine.eBank.GameUI,
			GameDefine.eBank.Str_JP,
			GameDefine.eBank.GameAndDorama,
			GameDefine.eBank.Game,
			GameDefine.eBank.Title,
			GameDefine.eBank.Ranking,
		};


		m_UseBgmList = new string[]
		{
			"B_Battle_Normal",
			"B_Battle_Pinch",
		};
	}

	public override void Init()
	{
		// The play mode and arrival data are set before base.Init runs.
		SingletonMonoBehaviour<StageMgr>.Instance.SetPlayMode(StageMgr.ePlayMode.Tokoton);
		SingletonMonoBehaviour<DropPieceMgr>.Instance.InitTokotonArrivalData();

		base.Init();

		PuzzleBoard.DebugLog(0,"シーンとことんパズル初期化");

		// Single-player setup: no CPU boards, no second player board, and the second cup hidden.
		ALL_CPU_MODE = false;
		ENABLE_P2_BOARD = false;
		puzzle_cup_array[1].gameObject.SetActive(false);
	}

	public override void SetInitDone()
	{
	}

	public override bool IsFastInit()
	{
		return false;
	}

	protected override void InitLastProc()
	{
		//！ランキング送信用の設定
		if ( DropPiceMode == StageMgr.ePlayMode.Tokoton )
		{
			DropGroup.InitTokotonEnvParam();

			// The saved difficulty picks the multiplier that scales every later speed step in
			// UpdateExec.
			int speed_hard = (int)SingletonMonoBehaviour<SaveDataMgr>.Instance.SpeedDifficuly;
			difficurity_speed_val = SingletonMonoBehaviour<StageMgr>.Instance.GetDifficltySpeed(speed_hard);
		}
		else
		{
			DropGroup.InitEnvParam();
		}

		SingletonMonoBehaviour<SoundMgr>.Instance.PlayBGM("B_Battle_Normal", 1.0f);

		InitGame();

		LoadSpine(layout_bg.GetObjectByLabel("spine_node_back").transform);

		// Fixed anchored positions shift the UI, board and score groups into the single-player
		// layout.
		RectTransform ui_group_rect = layout_board.GetObjectByName("UIGroup").transform as RectTransform;
		ui_group_rect.anchoredPosition = new Vector2(261, -50);

		RectTransform board_group_rect = layout_board.GetObjectByName("BoardGroup").transform as RectTransform;
		board_group_rect.anchoredPosition = new Vector2(584, 0);
		RectTransform score_1p_group = layout_bg.GetObjectByName("Score1PGroup").transform as RectTransform;
		score_1p_group.anchoredPosition = new Vector2(286, 0);

		layout_bg.GetObjectByLabel("p1_attack_num").gameObject.SetActive(false);

		// Board 1 is unused in this mode, so its next-piece preview is hidden.
		_pboard.GetBoardOne(1)._nextDropGroup.gameObject.SetActive(false);

		//ルーム
		SingletonMonoBehaviour<OffScreenSpineMgr>.Instance.SetEnableRoom(new bool[] { true, false , false , false });

		//プレイ時間表示の設定
		InitPlayTimeUI();

		// The local board's totals feed UpdateScore and the clear check every frame.
		_my_board = _pboard.GetBoardOne(0);

		score_num_ojb[0] = InitNumObj(layout_bg.GetObjectByLabel("eat_num"));
		score_num_ojb[1] = InitNumObj(layout_bg.GetObjectByLabel("combo_num"));
		score_num_ojb[2] = InitNumObj(layout_bg.GetObjectByLabel("tscore_num"));

		_local_highscore_img = layout_bg.GetObjectByLabel("high_score_text");
		_local_highscore_img.gameObject.SetActive(false);
		InitBg ();
	}

	void InitPlayTimeUI()
	{
		//プレイ時間表示
		time_img = new LayoutImage[4];
		// Only indices 1 to 3 receive values in UpdateExec. Index 0 is hidden below, and index 1
		// is widened to three digits for the large first field.
		time_img[0] = layout_bg.GetObjectByLabel("time_h");
		time_img[1] = layout_bg.GetObjectByLabel("time_m");
		time_img[2] = layout_bg.GetObjectByLabel("time_s");time_img[3] = layout_bg.GetObjectByLabel("time_ms");
		Color dcolor = Color.magenta;
		ColorUtility.TryParseHtmlString("#5f6c8a", out dcolor);
		Vector2[] pos_ary = 	{
			new Vector2(0,-37),
			new Vector2(-85,-37),
			new Vector2(32,-37),
			new Vector2(149,-37),
		};

		for (int i = 0; i < time_img.Length; i++)
		{
			time_img[i].transform.localScale = new Vector3(0.8f,0.8f,1);
			// Every digit group starts at zero in the shared tint.
			time_img[i].SetColor(dcolor); time_img[i].SetNum(0, string.Format("{0:00}", 0));
			time_img[i].rectTransform.anchoredPosition = pos_ary[i];
		}
		time_img[0].gameObject.SetActive(false);
		time_img[1].SetNum(0, string.Format("{0:000}", 0));

		// Places and tints the two separator images between the digit groups.
		layout_bg.GetObjectByLabel("num_1_ten_1").SetColor(dcolor);
		layout_bg.GetObjectByLabel("num_1_ten_1").image.rectTransform.localScale = new Vector3(0.8f,0.8f,1);
		layout_bg.GetObjectByLabel("num_1_ten_1").image.rectTransform.anchoredPosition = new Vector2(67,-37);

		layout_bg.GetObjectByName("num_1_ten_2").SetColor(dcolor);
		layout_bg.GetObjectByName("num_1_ten_2").image.rectTransform.localScale = new Vector3(0.8f,0.8f,1);
		layout_bg.GetObjectByName("num_1_ten_2").image.rectTransform.anchoredPosition = new Vector2(-50,-39);
	}

	/// <summary>
	/// Resets one counter image to zero with the shared tint and position and returns the same
	/// object, so it can be stored directly in score_num_ojb.
	/// </summary>
	LayoutImage InitNumObj(LayoutImage num_obj)
	{
		Color dcolor = Color.magenta;
		ColorUtility.TryParseHtmlString("#5f6c8a", out dcolor);
		num_obj.transform.localScale = new Vector3(0.8f,0.8f,1);
		num_obj.SetColor(dcolor); num_obj.SetNum(0);
		num_obj.rectTransform.anchoredPosition = new Vector2(149,-37);

		return num_obj;
	}

	/// <summary>
	/// Runs only the base update, without the timer, level, score or clear logic of the override
	/// below.
	/// </summary>
	protected void PuzzleUpdate()
	{
		base.UpdateExec();

	}

	public override void UpdateExec()
	{
		base.UpdateExec();

		// After the game ends, only the result menu toggle is handled. B shows or hides the result
		// layout unless an exit has already been chosen.
		if ( game_step == eStep.GameOver )
		{
			if ( controlle_gameover_visible )
			{
				if (_pause_and_result_ui.IsExitDecide() == false)
				{
					if (SingletonMonoBehaviour<PadMgr>.Instance.GetPad(0).GetKeyDown(PadData.eBtn.B))
					{
						toggle_gameover_menu = !toggle_gameover_menu;
						layout_result.gameObject.SetActive(toggle_gameover_menu);
					}
				}
			}
			return;
		}

		DropPieceMgr.ReservationDataList reserve_data = SingletonMonoBehaviour<DropPieceMgr>.Instance.GetReserveationData(0);

		// Turns are counted from the first player turn. While all_turn_num is below 4 the result
		// is negative, but C# integer division truncates toward zero, so the levels below still
		// start at 0.
		int total_play_turn = reserve_data.all_turn_num - Board.FIRST_SET_DROP_GROUP_TURN_NUM;//ゲーム開始時に4が呼ばれる。

		//最低単位0.2f中単位10ターン
		const float C_MODIFY_NUM = 0.2f;
		const int middle_turn = 10;//ターン数
		// One speed level per 10 turns. For example, all_turn_num 27 gives 23 turns and level 2.
		// Each level change adds one step of 0.2 times the difficulty value, capped at a
		// multiplier of 3.0.
		int speed_lv = (int)Mathf.Floor(total_play_turn/middle_turn);

		if (speed_lv != speed_level_num)
		{
			speed_level_num = speed_lv;
			DropGroup.FALL_SPEED_MUL_VALUE += C_MODIFY_NUM*difficurity_speed_val;

			if (DropGroup.FALL_SPEED_MUL_VALUE > Board.TOKOTON_SPEED_MAX)
			{
				DropGroup.FALL_SPEED_MUL_VALUE = Board.TOKOTON_SPEED_MAX;
			}
			PuzzleBoard.DebugLog(0, "スピードアップ" + speed_level_num+" : "+C_MODIFY_NUM*difficurity_speed_val);
		}

		// One colour level per 90 turns. At turn 270, level 3 fires a last arrival level-up and
		// then sets color_level_num to -1, which blocks any more.
		int color_lv = (int)Mathf.Floor(total_play_turn / Board.TOKOTON_COLOR_UP_TURN_NUM);

		if (color_level_num >= 0 && color_lv != color_level_num)
		{
			color_level_num = color_lv;

			PuzzleBoard.DebugLog(0, "色数アップ" + color_level_num);
			SingletonMonoBehaviour<DropPieceMgr>.Instance.TokotonArrivalLevelUp(total_play_turn);

			//ぼっこんリストをリセット
			reserve_data.turn_num = 0;
			reserve_data.reservation_list.Clear();
			SingletonMonoBehaviour<DropPieceMgr>.Instance.SetDropGroupRasevationData(reserve_data,true);

			if (color_level_num >= 3)
			{
				color_level_num = -1;
			}
		}
		// Every 90 turns, including after colour levels stop, the fall multiplier drops by 0.4 and
		// the background and skin change. At turn 90 this runs after the speed step for level 9 in
		// the same frame.
		if (color_lv != _bg_change_count)
		{
			DropGroup.FALL_SPEED_MUL_VALUE-=0.4f;

			_bg_change_count = color_lv;
			SetNextBg();
			SingletonMonoBehaviour<Apm3Module>.Instance.KeepPlayABaaSgs();
		}

		if ( pause_flag == false )
		{
			if ( game_step == eStep.Play )
			{
				_total_count_time += Time.deltaTime;

				TimeSpan ts = TimeSpan.FromSeconds(_total_count_time);

				//表示が変わるタイミングは誤差が出るため、double値で比較するようにした
				if ( ts.TotalMilliseconds != total_play_ms )
				{
					if (ts.TotalSeconds > max_ts.TotalSeconds)
					{
						//MAX値を超えるため、次以降の値を設定しない
						time_img[1].SetNum(999, string.Format("{0:00}", 999));//最大時間
						time_img[2].SetNum(59						, string.Format("{0:00}", 59));
						time_img[3].SetNum(59						, string.Format("{0:00}", 59));
						total_play_ms = max_ts.TotalMilliseconds;
					}
					else//ぎり正常値ならここに来る
					{
						int[] disp_time = RankingData.GetDispTime(ts);
						time_img[1].SetNum(disp_time[0], string.Format("{0:000}", disp_time[0]));//時
						time_img[2].SetNum(disp_time[1], string.Format("{0:00}" , disp_time[1]));
						time_img[3].SetNum(disp_time[2], string.Format("{0:00}" , disp_time[2]));
						total_play_ms = ts.TotalMilliseconds;
					}
				}
			}
		}

		UpdateScore();

		// The clear triggers only between piece cycles while playing. OnClearTokoton sets the step
		// to GameOver at once, so the clear and the ranking send do not repeat on later frames.
		if (_save_score >= Board.MAX_SCORE && _my_board.CycleState == BoardOne.CState.Next && game_step == eStep.Play)
		{
			SendRankingScore();
			StartCoroutine(OnClearTokoton());
		}
	}

	protected void UpdateScore()
	{
		if (_save_get_num != _my_board.TOTAL_EAT_NUM)
		{
			_save_get_num = _my_board.TOTAL_EAT_NUM;
			score_num_ojb[0].SetNum(_my_board.TOTAL_EAT_NUM);
		}
		// Max combo is only ever raised on screen, never lowered.
		if (_save_max_combo < _my_board.MAX_COMBO)
		{
			_save_max_combo = _my_board.MAX_COMBO;
			score_num_ojb[1].SetNum(_my_board.MAX_COMBO);
		}
		if (_save_score != _my_board.SCORE)
		{
			_save_score = _my_board.SCORE;
			score_num_ojb[2].SetNum(_my_board.SCORE);
		}

	}

	protected override void PauseProc(PauseAndResultUI.ePauseResult ret)
	{
		switch (ret)
		{
		// Cancel resumes play, Exit reloads this scene with the music fading out, and TokotonEnd
		// returns to the title.
		case PauseAndResultUI.ePauseResult.Cance:
			{
				pause_flag = false;
				_pause_and_result_ui.DispPause(false, 0);
			}
			break;
		case PauseAndResultUI.ePauseResult.Exit:
			{
				SingletonMonoBehaviour<SoundMgr>.Instance.StopBGM(0.3f, true);

				GameMgr.Instance.ChangeScene(GameDefine.eScene.TokotonPuzzle, GameMgr.eFade.ImageFade);
			}
			break;
		case PauseAndResultUI.ePauseResult.TokotonEnd:
			{
				_pause_and_result_ui.DispPause(false, 0);
				GameMgr.Instance.ChangeScene(GameDefine.eScene.Title, GameMgr.eFade.ImageFade);
			}
			break;
		}
	}

	protected override void ExitProc(PauseAndResultUI.eEndResult ret)
	{
		switch (ret)
		{
		// Character select goes to the endless-mode selection. Replay reloads this scene. Title
		// ends the play session and loads the logo scene.
		case PauseAndResultUI.eEndResult.CharaSele:
			{
				GameMgr.Instance.ChangeScene(GameDefine.eScene.CharaSelectTokoton, GameMgr.eFade.ImageFade);
			}
			break;
		case PauseAndResultUI.eEndResult.Replay:
			{
				SingletonMonoBehaviour<SoundMgr>.Instance.StopBGM(0.3f, true);

				GameMgr.Instance.ChangeScene(GameDefine.eScene.TokotonPuzzle, GameMgr.eFade.ImageFade);
			}
			break;
		case PauseAndResultUI.eEndResult.Title:
			{
				SingletonMonoBehaviour<Apm3Module>.Instance.EndPlay(true);
				GameMgr.Instance.ChangeScene(GameDefine.eScene.Logo, GameMgr.eFade.ImageFade);
			}
			break;
		}
	}

	protected virtual IEnumerator OnClearTokoton()
	{
		// Setting GameOver first stops UpdateExec's play logic and the clear check on the next
		// frame.
		game_step = eStep.GameOver;
		SingletonMonoBehaviour<SoundMgr>.Instance.StopBGM(1f, true);
		SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("jingle_all", "J_Win");

		spine_data[3].rectTransform.anchoredPosition = new Vector2Int(0, 0);

		yield return new WaitForSeconds(0.5f);

		// After half a second the win pose on spine_data[3] plays, then the clear waits for the
		// upload and the rank display, like a loss does.
		SetGameOver(0, 1);

		SingletonMonoBehaviour<SoundMgr>.Instance.PlayVoice(0, SoundMgr.eVoice.Win, StageMgr.GetSelectCharaIndex(StageMgr.Side.P1));

		spine_data[3].gameObject.SetActive(true);
		spine_data[3].OneShowtAnimation("result_win");

		yield return UploadWait();

		yield return Apm3EndProc();
	}

	protected override void OnGameoverProc(Board.State lose_case)
	{
		// The ranking and high score are sent before any result animation starts.
		SendRankingScore();

		StartCoroutine(ontokotongameover(lose_case));
	}

	protected IEnumerator ontokotongameover(Board.State lose_case)
	{
		SingletonMonoBehaviour<SoundMgr>.Instance.StopBGM(1f, true);
		SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("jingle_all", "J_Lose");

		spine_data[4].rectTransform.anchoredPosition = new Vector2Int(0, 0);
		SingletonMonoBehaviour<SoundMgr>.Instance.PlayVoice(0, SoundMgr.eVoice.Lose, StageMgr.GetSelectCharaIndex(StageMgr.Side.P1));

		yield return new WaitForSeconds (0.5f);

		// The lose animation is hidden on a draw but is still started.
		spine_data[4].gameObject.SetActive(lose_case != Board.State.GameOverDraw);
		spine_data[4].OneShowtAnimation("result_lose");

		yield return UploadWait();

		yield return Apm3EndProc();
	}

	public void LocalHighScoreCheck()
	{
		// A new record is decided by the return value of SetHihgScore. If it is true, the label
		// pops in from scale 0 to 1.02 over 0.2s, settles at 1 in 0.03s, and the new_record_2
		// image spins one turn every 6 seconds without end.
		if(SingletonMonoBehaviour<SaveDataMgr>.Instance.SetHihgScore(_save_score, total_play_ms, _save_max_combo))
		{
			Debug.Log("ハイスコア更新");

			Transform hs_trans = _local_highscore_img.transform;
			Image t_image = layout_bg.GetObjectByName("new_record_2").image;

			hs_trans.localScale = Vector3.zero;

			_local_highscore_img.gameObject.SetActive(true);

			Sequence scale_seq = DOTween.Sequence();
			scale_seq.Append(hs_trans.DOScale(1.02f, 0.2f).SetEase(Ease.OutQuint));
			scale_seq.Append(hs_trans.DOScale(new Vector3(1, 1, 1), 0.03f).SetEase(Ease.InQuart));
			scale_seq.Play();

			//ハイスコアアニメーション中くるくると回すやつ
			t_image.transform.DOLocalRotate(new Vector3(0, 0, 360), 6, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
		}
	}

	void SendRankingScore()
	{
		// Only endless mode records scores. The local high score is checked even when network
		// ranking is off.
		if ( DropPiceMode != StageMgr.ePlayMode.Tokoton)
		{
			return;
		}

		//ハイスコアを先にチェックする
		LocalHighScoreCheck();

		if ( SingletonMonoBehaviour<SaveDataMgr>.Instance.UseRanking != 0 )
		{
			Debug.Log("ランキング送信開始");
			// The callback only logs. Completion is detected in UploadWait by polling
			// RankingModule.IsRunning.
			SingletonMonoBehaviour<RankingModule>.Instance.SendRanking( _save_score, total_play_ms , _save_max_combo , _save_get_num , delegate( int comp_act )
			{
				Debug.Log("ランキング送信終わり");
			} );
		}
		else
		{
			Debug.Log("ランキングへ送信しない");
		}
		
	}

	/// <summary>
	/// Makes the result pause last about three seconds in total. If the upload finishes after 1.2s,
	/// the wait is another 1.8s. With ranking off, it waits a flat 3s.
	/// </summary>
	private IEnumerator UploadWait()
	{
		//スコア送信待機
		if ( SingletonMonoBehaviour<SaveDataMgr>.Instance.UseRanking != 0 )
		{
			Debug.Log("ランキング送信待機");
			float wait_time = 0;
			while( true )
			{
				yield return null;
				if ( SingletonMonoBehaviour<RankingModule>.Instance.IsRunning() == false )
				{
					break;
				}
				wait_time += Time.deltaTime;
			}
			yield return new WaitForSeconds(3.0f - wait_time);
		}
		else
		{
			yield return new WaitForSeconds(3.0f);
		}
	}

	int _stage_bg_id;
	/// <summary>
	/// Clones game_1 under BgGroup so that two background images can crossfade. Slot 0 is the
	/// original and slot 1 is the copy.
	/// </summary>
	void InitBg()
	{
		_stage_bg_id = SingletonMonoBehaviour<StageMgr>.Instance.StageBgID;

		GameObject org_img = Instantiate (layout_bg.GetObjectByName ("game_1").gameObject,layout_bg.GetObjectByName("BgGroup").transform,false);

		bg_img_array [0] = layout_bg.GetObjectByName ("game_1").image;
		bg_img_array [1] = org_img.GetComponent <Image> ();
	}
		
	const int MAX_BG_NO = 8;
	/// <summary>
	/// The first change draws into the copy, leaving the original as the image underneath the fade.
	/// </summary>
	int _next_bg_img_idx = 1; //1で初期化しないと抜ける
	bool is_loaded;
	Image[] bg_img_array = new Image[2];
	void SetNextBg ()
	{
		// Stage background IDs cycle from 1 to MAX_BG_NO. For example, 8 becomes 9 and wraps to 1.
		_stage_bg_id++;
		if (_stage_bg_id > MAX_BG_NO)
		{
			_stage_bg_id = 1;
		}

		string str = string.Format ("adv_BG_{0}_1", _stage_bg_id);
		bg_img_array [_next_bg_img_idx].sprite = SingletonMonoBehaviour<SpriteBankMgr> .Instance.GetSprite (str);
		bg_img_array [_next_bg_img_idx].color = new Color (1, 1, 1, 0);
		// The incoming image is moved on top and faded from transparent to opaque over
		// BG_CHANGE_TIME. The slot index then flips so the next change reuses the other image.
		bg_img_array [_next_bg_img_idx].transform.SetAsLastSibling ();

		bg_img_array [_next_bg_img_idx].DOFade (1, BG_CHANGE_TIME);

		_next_bg_img_idx = (_next_bg_img_idx + 1) % 2;
		is_loaded = true;

		StartCoroutine (ChangeSkinAsync());
	}

	/// <summary>
	/// Fades skeleton 0 out for 0.1s, swaps its skin to the one mapped from the new stage ID, and
	/// fades it back in. Skeleton 13 gets the same skin without the fade.
	/// </summary>
	IEnumerator ChangeSkinAsync ()
	{
		float time = 0.1f;
		spine_data [0].cGroup.DOFade (0,time);
		yield return new WaitForSeconds (time);
		int skin_id = SingletonMonoBehaviour<StageMgr>.Instance.GetSkinIDbyStageID (_stage_bg_id);
		spine_data [0].SetSkin (SingletonMonoBehaviour<SpineDataMgr>.Instance.GetSkinName (skin_id));
		spine_data [0].InitSkin ();

		if (spine_data[13] != null)
		{
			spine_data[13].SetSkin(SingletonMonoBehaviour<SpineDataMgr>.Instance.GetSkinName(skin_id));
			spine_data[13].InitSkin();
		}

		spine_data [0].cGroup.DOFade (1,time);

		yield return null;
	}

	/// <summary>
	/// When the service data is valid, this downloads the player's entry on ranking board 1 and
	/// shows their rank for up to 5 seconds or until a key press. It then ends the play session,
	/// shows the game-over overlay and goes back to the logo scene after another wait of up to 5
	/// seconds or a key press.
	/// </summary>
	protected virtual IEnumerator Apm3EndProc()
	{
		//とことんリザルトで順位を取るようにしています
		if ( SingletonMonoBehaviour<Apm3Module>.Instance.IsValidABaaSGsData(true) == true )
		{
			//ダウンロード処理
			var param = new ABaaSGs.SendDownloadUserData();
			
			//自分のユーザ
			param.user.user_id = SingletonMonoBehaviour<Apm3Module>.Instance.GetAimeID();
			//スコアランキングと時間ランキングのボードを取得する

			param.user.rankings = new ABaaSGs.SendDownloadUserData_User_Ranking[] {
				new ABaaSGs.SendDownloadUserData_User_Ranking()
				{ranking_id = 1,type = 0,teid = 0}
			};

			// Stays null unless the download callback runs, which makes the failure branch log
			// instead of showing a rank.
			ABaaSGs.ResponseUserAll result_data = null;
			ABaaSGs.ABAASGS_STATUS rt = SingletonMonoBehaviour<Apm3ABaaSGsModule>.Instance.DownloadUserData(param,false, delegate (ABaaSGs.ABAASGS_STATUS status, string json)
			{
				result_data = JsonUtility.FromJson<ABaaSGs.ResponseUserAll>(json);
			});
			yield return Apm3ABaaSGsModule.WaitComplete(rt);

			if (result_data != null)
			{
				Apm3Debug.AddLog("名前:" + result_data.user.name + " UID:" + result_data.user.user_id);
				
				Apm3Debug.AddLog("ランキング:" + result_data.user.rankings[0].rank + " / " + result_data.user.rankings[0].total);
				Apm3Debug.AddLog("スコア:" + result_data.user.rankings[0].score);
				Apm3Debug.AddLog("日付:" + result_data.user.rankings[0].modified);

				SingletonMonoBehaviour<Apm3MessageWindow>.Instance.SetPos(-240);
				SingletonMonoBehaviour<Apm3MessageWindow>.Instance.SetDisp("ランキングリザルト " + SingletonMonoBehaviour<Apm3Module>.Instance.GetUserName() + " " + result_data.user.rankings[0].rank.ToString() + "位", 0.3f, 60);
			}
			else
			{
				Apm3Debug.AddLog("とことんリザルトのランキング結果取得失敗");
			}
			yield return WaitAnyKeyTime(5.0f);
			SingletonMonoBehaviour<Apm3MessageWindow>.Instance.SetUnDisp();
		}
		else
		{
			yield return new WaitForSeconds(0.5f);
		}
		
		SingletonMonoBehaviour<Apm3Module>.Instance.EndPlay(true);

		_continue_black.gameObject.SetActive(true);
		if ( spine_data[22] != null )
		{
			spine_data[22].gameObject.SetActive(true);
			spine_data[22].OneShowtAnimation("gameover");
			SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("jingle_all", "J_Lose");
			yield return new WaitForSeconds(0.5f);
		}
		yield return null;
		
		//↑でタイトル側でGETが入っていると即時DLしないその対策
		
		SingletonMonoBehaviour<Apm3ABaaSGsModule>.Instance.SetRankingDownloadTime(0);

		yield return WaitAnyKeyTime(5.0f);

		GameMgr.Instance.ChangeScene(GameDefine.eScene.Logo, GameMgr.eFade.ImageFade);
	}

	/// <summary>
	/// Finishes on the first pad-0 button press or once need_wait_time seconds have passed,
	/// whichever comes first, plus one extra frame.
	/// </summary>
	protected IEnumerator WaitAnyKeyTime ( float need_wait_time )
	{
		float wait_time = 0;
		while ( true )
		{
			if ( TorretroPad.IsAnyDownBtn( SingletonMonoBehaviour<PadMgr>.Instance.GetPad(0) ) )
			{
				break;
			}
			wait_time += Time.deltaTime;
			if ( wait_time >= need_wait_time )
			{
				break;
			}

			yield return null;
		}
		yield return null;
	}

}
