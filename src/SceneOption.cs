/*
 * Runs the options screen: Init loads the "layout_option" layout, reads saved volumes, language
 * and ranking flag into local state, and builds three volume sliders, language icons, ranking
 * on/off icons and a credit button. Each frame UpdateExec waits for fades to finish, handles
 * cancel and up/down cursor moves with wraparound, then UpdateMenuUI applies left/right or confirm
 * input to whichever row is selected. After a slider, language or ranking change, UpdateSaveData
 * copies all five settings into the save manager at once; cancel and the credit button also do
 * this before changing scene. OnDestroy removes the layout and Exit frees the language string
 * banks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Option画面
/// </summary>
public class SceneOption : SceneBase
{
	//=============================================
	// 定数／変数／プロパティ
	//=============================================
	// メニュー
	private enum eMenuUI
	{ 
		/// <summary>
		/// Row order matters: values 0 to 2 also index _slider_ui, the order must match y_table in
		/// SetSelectUI, and Max bounds the cursor wraparound.
		/// </summary>
		Slider_BGM,
		Slider_SE,
		Slider_VOICE,
		Langage_Selsect,
		Ranking_enable,
		Btn_Credit,

		Max,
	}

	// UI
	private LayoutReproduction m_Base = null;	//	Canvas下のLayout展開時の親
	/// <summary>
	/// Holds an eMenuUI value, kept within 0 to Max-1 (0 to 5) by the wraparound in UpdateExec.
	/// </summary>
	private int	select_slider_idx;				//	選択している要素

	// メニュー
	private SliderUI[] _slider_ui = null;
	private MenuButton _credit_btn = null;
	private Image _curor_img = null;
	/// <summary>
	/// Ordered JP, EN, CH, TW, matching the comparisons in SetLangSprite.
	/// </summary>
	private Image[] _lang_img = null;
	/// <summary>
	/// Indexed by the eRankingFlag values, so Disable and Enable must be 0 and 1 to fit this
	/// two-element array.
	/// </summary>
	private Image[] _onoff_img = null;

	// サブ
	private SaveDataMgr.eLangage now_lang;
	/// <summary>
	/// Read from the save manager in Init, where the value 99 is treated as unset; stepped in
	/// UpdateMenuUI.
	/// </summary>
	[SerializeField] [Custom.Disable]
	private int _ranking_flag;

	//=============================================
	// メンバ	public**********************************
	/// <summary>
	/// 使用するBANKの指定
	/// </summary>
	public SceneOption()
	{
		m_UseBankList = new GameDefine.eBank[]
		{
			GameDefine.eBank.Option,
			GameDefine.eBank.GameUI,
			GameDefine.eBank.Str_JP,
			GameDefine.eBank.Title,			//ロゴ等用
		};

		// Title music is listed here, and Exit leaves it playing into the next scene.
		m_UseBgmList = new string[] 
		{
			"B_Title",
		};
	}

	/// <summary>
	/// シーン遷移時に一度だけ呼ばれます
	/// アセットのロードとか
	/// </summary>
	public override void Init()
	{
		//	表示画面を保存
		now_lang = SingletonMonoBehaviour<SaveDataMgr>.Instance.Langage;
		// A stored 99 means the player never chose; it becomes Enable and is saved at once, and is
		// then read back so the field matches what was stored.
		_ranking_flag = SingletonMonoBehaviour<SaveDataMgr>.Instance.UseRanking;
		if(_ranking_flag == 99)
		{
			//	未設定
			SingletonMonoBehaviour<SaveDataMgr>.Instance.UseRanking = (int)SaveDataMgr.eRanking.Yes;
			SingletonMonoBehaviour<SaveDataMgr>.Instance.Save();
			_ranking_flag = SingletonMonoBehaviour<SaveDataMgr>.Instance.UseRanking;
		}

		//	セーブデータから現在の音量を取得
		int snd_volume = Mathf.FloorToInt(8*SingletonMonoBehaviour<SaveDataMgr>.Instance.BGMVolume);
		int se_volume = Mathf.FloorToInt(8 * SingletonMonoBehaviour<SaveDataMgr>.Instance.SEVolume);
		int voice_volume = Mathf.FloorToInt(8 * SingletonMonoBehaviour<SaveDataMgr>.Instance.VoiceVolume);

		//	初期化を生成
		select_slider_idx = 0;

		//	読み込み
		m_Base = LayoutReproduction.Create(
			Vector2.zero,
			"layout_option",
			CanvasMgr.eDispSort.UI,
			null
		);

		//	初期化
		_slider_ui	= new SliderUI[3];
		// SliderUI components are added at run time to the layout's slider objects; the array
		// order BGM, SE, VOICE matches rows 0 to 2 of eMenuUI.
		_slider_ui[0] = m_Base.GetObjectByName("SriderBGM").gameObject.AddComponent<SliderUI>();
		_slider_ui[1] = m_Base.GetObjectByName("SriderSE").gameObject.AddComponent<SliderUI>();
		_slider_ui[2] = m_Base.GetObjectByName("SriderVOICE").gameObject.AddComponent<SliderUI>();
		// Nine gauge x positions 120 apart, from 345 up to 1305, shared by all three sliders.
		int[] gauge_xpos = new int[9];
		for(int i = 0; i < gauge_xpos.Length; ++i)
		{
			gauge_xpos[i] = 345 + i * 120;
		}
		// Each slider gets its starting step, its knob image, its gauge image and the shared
		// positions.
		_slider_ui[0].Init(
			snd_volume,
			m_Base.GetObjectByLabel("gauge_bgm_btn").image,
			m_Base.GetObjectByLabel("gauge_bgm").image,
			gauge_xpos
		);
		_slider_ui[1].Init(
			se_volume,
			m_Base.GetObjectByLabel("gauge_se_btn").image,
			m_Base.GetObjectByLabel("gauge_se").image,
			gauge_xpos
		);
		_slider_ui[2].Init(
			voice_volume,
			m_Base.GetObjectByLabel("gauge_voice_btn").image,
			m_Base.GetObjectByLabel("gauge_voice").image,
			gauge_xpos
		);

		//	カーソルの取得
		_curor_img = m_Base.GetObjectByName("option_choiceframe").image;

		//	表示言語系の初期化
		_lang_img = new Image[4];
		_lang_img[0] = m_Base.GetObjectByName("language_jp").image;
		_lang_img[1] = m_Base.GetObjectByName("language_en").image;
		_lang_img[2] = m_Base.GetObjectByName("language_ch").image;
		_lang_img[3] = m_Base.GetObjectByName("language_tw").image;
		// Shows only the icon of the language read from the save data.
		SetLangSprite(now_lang);

		//	ランキングON・OFF
		_onoff_img = new Image[2];
		_onoff_img[0] = m_Base.GetObjectByName("ranking_off").image;
		_onoff_img[1] = m_Base.GetObjectByName("ranking_on").image;
		// Shows the on or off icon for the flag as corrected above.
		SetRankingEnableFlag(_ranking_flag);

		//	クレジットボタンの生成
		m_Base.GetObjectByName("btngroup").transform.localScale = new Vector3(0.6f, 0.6f, 1.0f);
		var btngroup = m_Base.GetObjectByName("CreditGroup").gameObject;
		_credit_btn = btngroup.AddComponent<MenuButton>();
		// Passes names of the credit group's children; MenuButton's use of them is defined there.
		_credit_btn.InitForChiled(
			"btn_1",
			"btn_2",
			"btn_2_light",
			"btn_moji_option_2",
			"btn_moji_option_1"
		);

		//	Verの表示
		m_Base.GetObjectByName("version text").SetText("ver " + Application.version);

		//	選択->bgmのスライダー
		SetSelectUI(select_slider_idx, true);
	}

	/// <summary>
	/// 破棄時に呼ばれます
	/// </summary>
	void OnDestroy()
	{
		// The layout is created in Init rather than under this object, so it is destroyed here
		// explicitly.
		Destroy(m_Base.gameObject);
		m_Base = null;
	}

	// 終了時に呼ばれます
	public override void Exit()
	{
		base.Exit();

		//	BGMは止める必要なし(そのまま再生)

		//	必要のないbankの開放
		SingletonMonoBehaviour<SpriteBankMgr>.Instance.UnloadBank(GameDefine.eBank.Str_JP);
		// Frees each of the four language string banks, not only the Str_JP bank this scene lists.
		SingletonMonoBehaviour<SpriteBankMgr>.Instance.UnloadBank(GameDefine.eBank.Str_EN);
		SingletonMonoBehaviour<SpriteBankMgr>.Instance.UnloadBank(GameDefine.eBank.Str_CH);
		SingletonMonoBehaviour<SpriteBankMgr>.Instance.UnloadBank(GameDefine.eBank.Str_TW);
	}

	/// <summary>
	/// セーブデータの更新
	/// </summary>
	private void	UpdateSaveData()
	{
		// Writes every setting on each call, whichever one changed; in this class only Init calls
		// Save() directly.
		SingletonMonoBehaviour<SaveDataMgr>.Instance.BGMVolume = _slider_ui[0].GetNormalSlectValue();
		SingletonMonoBehaviour<SaveDataMgr>.Instance.SEVolume = _slider_ui[1].GetNormalSlectValue();
		SingletonMonoBehaviour<SaveDataMgr>.Instance.VoiceVolume = _slider_ui[2].GetNormalSlectValue();
		SingletonMonoBehaviour<SaveDataMgr>.Instance.Langage = now_lang;
		SingletonMonoBehaviour<SaveDataMgr>.Instance.UseRanking = _ranking_flag;
	}

	//=============================================
	// 制御					protected**************************
	/// <summary>
	/// 更新処理
	/// </summary>
	public override void UpdateExec()
	{
		//	入力受け付け禁止中は処理しない
		if(GameMgr.Instance.IsAllFadeFinish() == false)
		{
			// Ignores input while any fade is running, which also blocks repeated presses during a
			// scene change.
			return;
		}

		//	入力チェック
		var pad = SingletonMonoBehaviour<PadMgr>.Instance.GetPad(0);

		//	決定
		if(pad.GetKeyDown(PadData.eBtn.B))
		{
			// Cancel plays its sound, stores all settings and returns to the title with an image
			// fade.
			SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE(
				"se_all",
				"Ui_Cancel",
				false
			);

			//	セーブ
			UpdateSaveData();

			//	タイトルへ
			GameMgr.Instance.ChangeScene(GameDefine.eScene.Title, GameMgr.eFade.ImageFade);
		}
		//	選択
		else if(pad.GetKeyDown(PadData.eBtn.AUp))
		{
			select_slider_idx--;
			if(select_slider_idx < 0)
			{
				// Moving up from the first row wraps to Btn_Credit (index 5).
				select_slider_idx = (int)eMenuUI.Max - 1;
			}

			SetSelectUI(select_slider_idx);
		}
		else if(pad.GetKeyDown(PadData.eBtn.ADown))
		{
			select_slider_idx++;
			if(select_slider_idx >= (int)eMenuUI.Max)
			{
				// Moving down past Btn_Credit wraps back to the BGM row.
				select_slider_idx = 0;
			}

			SetSelectUI(select_slider_idx);
		}

		//	選択->要素更新
		UpdateMenuUI();
	}

	/// <summary>
	/// 選択項目を切り替える
	/// </summary>
	/// <param name="idx">インデックス</param>
	private void	SetSelectUI(int idx, bool init_flg = false)
	{
		//	Ycがたが違うため
		float[] y_table = new float[]
		{
			-80,	//	Slider_BGM,
			-225,	//	Slider_SE,
			-382,	//	Slider_VOICE,
			-526,	//	Langage_Selsect,
			-676,	//	Ranking_enable,
			1000,	//	Btn_Credit,	画面外へ
		};

		//	選択UI
		var curor_tra = _curor_img.rectTransform;
		Vector2 cur_anchor = curor_tra.anchoredPosition;
		// Moves only the cursor's y; the credit row uses 1000 to push the frame off screen,
		// because the button shows its own Select state instead.
		cur_anchor.y = y_table[idx];
		curor_tra.anchoredPosition = cur_anchor;

		//	ボタン
		_credit_btn.SetState(	idx == (int)eMenuUI.Btn_Credit ?
			MenuButton.eState.OnSelect : MenuButton.eState.UnSelect
		);

		//	notinit->SE
		if(!init_flg)
		{
			//	選択音
			SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE(
				"se_all",
				"Ui_Move",
				false
			);
		}
	}

	/// <summary>
	/// 選択要素のUI更新
	/// </summary>
	private void	UpdateMenuUI()
	{
		//	入力チェック
		var pad = SingletonMonoBehaviour<PadMgr>.Instance.GetPad(0);

		// Runs in the same frame as a cursor move, so left/right input applies to the newly
		// selected row.
		switch(select_slider_idx)
		{
			//	音量スライダー
			case (int)eMenuUI.Slider_BGM:
			case (int)eMenuUI.Slider_SE:
			case (int)eMenuUI.Slider_VOICE:
				//	音量セット
				if(pad.GetKeyDown(PadData.eBtn.ALeft))
				{
					SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE(
						"se_all",
						"Ui_Move",
						false
					);

					// The step changes and settings are stored before the sample sound plays, so
					// the sample is heard at the new level.
					_slider_ui[select_slider_idx].PrevPos();
					//	↑で音量調整をしないと効果音が聞こえないので

					//	セーブ
					UpdateSaveData();

					//	試験SE
					if(select_slider_idx == (int)eMenuUI.Slider_SE)
					{
						// Only the SE and voice rows play a sample; the BGM row has none.
						SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE(
							"se_all",
							"Ui_Attack",
							false
						);
					}
					//	試験VOICE
					if(select_slider_idx == (int)eMenuUI.Slider_VOICE)
					{
						// Random.Range with int arguments excludes the upper bound, so the voice
						// number is 1 to 9.
						SingletonMonoBehaviour<SoundMgr>.Instance.PlayVoice(
							0,
							SoundMgr.eVoice.Title,
							UnityEngine.Random.Range(1, 10),
							0
						);
					}
				}
				else if(pad.GetKeyDown(PadData.eBtn.ARight))
				{
					SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE(
						"se_all",
						"Ui_Move",
						false
					);

					_slider_ui[select_slider_idx].NextPos();
					//	↑で音量調整をしないと効果音が聞こえないので

					//	セーブ
					UpdateSaveData();

					//	試験SE
					if(select_slider_idx == (int)eMenuUI.Slider_SE)
					{
						SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE(
							"se_all",
							"Ui_Attack",
							false
						);
					}
					//	試験VOICE
					if(select_slider_idx == (int)eMenuUI.Slider_VOICE)
					{
						SingletonMonoBehaviour<SoundMgr>.Instance.PlayVoice(
							0,
							SoundMgr.eVoice.Title,
							UnityEngine.Random.Range(1, 10),
							0
						);
					}
				}
				break;

			//	言語切替
			case (int)eMenuUI.Langage_Selsect:
				if(pad.GetKeyDown(PadData.eBtn.ALeft))
				{
					SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE(
						"se_all",
						"Ui_Move",
						false
					);

					//	表示言語変更
					now_lang--;
					// Reaching value 0 wraps to TW, making the left key cycle through the
					// languages.
					if(now_lang == SaveDataMgr.eLangage.None)
					{
						now_lang = SaveDataMgr.eLangage.TW;
					}

					//	セーブ
					UpdateSaveData();

					//	表示言語切りかえ
					SetLangSprite(now_lang);
				}
				else if(pad.GetKeyDown(PadData.eBtn.ARight))
				{
					SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE(
						"se_all",
						"Ui_Move",
						false
					);

					//	表示言語変更
					now_lang++;
					// Stepping right past TW reaches Max and wraps to JP.
					if(now_lang == SaveDataMgr.eLangage.Max)
					{
						now_lang = SaveDataMgr.eLangage.JP;
					}

					//	セーブ
					UpdateSaveData();

					//	表示言語切りかえ
					SetLangSprite(now_lang);
				}
				break;

			//	スコアボードの参加有無
			case (int)eMenuUI.Ranking_enable:
				if(pad.GetKeyDown(PadData.eBtn.ALeft))
				{
					SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE(
						"se_all",
						"Ui_Move",
						false
					);

					_ranking_flag--;
					if(_ranking_flag < 0)
					{
						// Going left below 0 wraps to Enable.
						_ranking_flag = (int)SaveDataMgr.eRanking.Yes;
					}

					//	セーブ
					UpdateSaveData();

					//	UI切りかえ
					SetRankingEnableFlag(_ranking_flag);
				}
				else if(pad.GetKeyDown(PadData.eBtn.ARight))
				{
					SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE(
						"se_all",
						"Ui_Move",
						false
					);

					_ranking_flag++;
					if(_ranking_flag == (int)SaveDataMgr.eRanking.Max)
					{
						// Going right past the last flag reaches Max and wraps to Disable.
						_ranking_flag = (int)SaveDataMgr.eRanking.No;
					}

					//	セーブ
					UpdateSaveData();

					//	UI切りかえ
					SetRankingEnableFlag(_ranking_flag);
				}
				break;

			//	クレジットボタン
			case (int)eMenuUI.Btn_Credit:
				// Either the confirm key or a touch on the button opens the credits.
				if(pad.GetKeyDown(PadData.eBtn.A) || _credit_btn.IsTouchHit())
				{
					SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE(
						"se_all",
						"Ui_Ok",
						false
					);

					//	フラグをセット
					_credit_btn.SetState(MenuButton.eState.Decide);

					//	セーブ
					UpdateSaveData();

					//	帰還情報
					SceneCredit.back_scene = GameDefine.eScene.Option;

					//	クレジットへ
					GameMgr.Instance.ChangeScene(GameDefine.eScene.Credit, GameMgr.eFade.ImageFade);
				}
				break;
		}
	}

	/// <summary>
	/// 言語表示アイコンの切替
	/// </summary>
	/// <param name="lang">セットする言語</param>
	private void SetLangSprite(SaveDataMgr.eLangage lang)
	{
		// At most one language icon stays enabled, the one matching lang; index 2 is compared with
		// CN.
		_lang_img[0].enabled = lang	== SaveDataMgr.eLangage.JP;
		_lang_img[1].enabled = lang == SaveDataMgr.eLangage.EN;
		_lang_img[2].enabled = lang == SaveDataMgr.eLangage.CN;
		_lang_img[3].enabled = lang == SaveDataMgr.eLangage.TW;
	}

	/// <summary>
	/// OnOff表示アイコンの切り替え
	/// </summary>
	/// <param name="use_ranking_flag">スコア送信に参加するか</param>
	private void SetRankingEnableFlag(int use_ranking_flag)
	{
		// Enables only the icon whose flag value equals the argument; any other value hides both
		// icons.
		_onoff_img[(int)SaveDataMgr.eRanking.No].enabled = use_ranking_flag ==
			(int)SaveDataMgr.eRanking.No;
		_onoff_img[(int)SaveDataMgr.eRanking.Yes].enabled = use_ranking_flag ==
			(int)SaveDataMgr.eRanking.Yes;
	}
}
