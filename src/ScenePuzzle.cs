/*
 * Runs one two-sided falling-block match as a Unity scene. Init builds the layouts, number
 * displays, attack effect modules and board synchronously, then starts asynchronous Spine loads.
 * Each load callback fills a slot of spine_data and calls CheckLoadComplete; once every required
 * slot is filled, that method moves game_step to StartPlay. UpdateExec is the per-frame driver. It
 * waits for fades, the start delay and the wall effect, starts the intro coroutine once, then
 * advances PuzzleBoard each frame until it reports a game-over state. At that point a coroutine
 * plays the result jingles, voices, confetti and animations, then runs the continue countdown and
 * changes scene. The public methods drive spine_data and the number displays during play for other
 * code to call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Custom;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Debug = UnityEngine.Debug;
using Unity.Barracuda;
using Random = UnityEngine.Random;

/// <summary>
/// Virtual members (DropPiceMode, the intro animation names, InitCottonRandomColor, InitLastProc,
/// OnPlayLatestInit, OnGameoverProc, PauseProc, ExitProc) let a subclass swap the drop table, intro
/// animations, init tail and end-of-match flow while keeping the rest of this class.
/// </summary>
public class ScenePuzzle : SceneBase
{
	/// <summary>
	/// Passed to PuzzleBoard.InitBoardCell in InitGame, which builds the cells under the 1p and 2p
	/// frame objects.
	/// </summary>
	public GameObject	_BoardCellPrefab;

	/// <summary>
	/// Passed to PuzzleBoard.InitDropGroup in InitGame together with both board frames and both
	/// next-piece frames.
	/// </summary>
	public GameObject	_DropGroupPrefab;

	/// <summary>
	/// Handed both to DropPieceMgr.Init in Init and to PuzzleBoard.Init in InitGame.
	/// </summary>
	public GameObject	_DropObjPrefab;
	public GameObject	_LandingObjPrefab;

	/// <summary>
	/// Half-transparent 1920x1080 black Image created in LoadSpine under the character Spine root.
	/// SetWallOpenSpinePlay shows it, and SetFeverBg shifts it sideways.
	/// </summary>
	private Image		oa_black_img;

	/// <summary>
	/// Indices into spine_data, with Max as its length. Chara1 and Chara2 come first so that a side
	/// index of 0 or 1 can index spine_data directly, as SetCharaSpineAnime, SetCharaSpineWaitAnime
	/// and SetGameOver do. Every 1p/2p pair sits next to each other, so "first entry + side"
	/// selects the entry for that side.
	/// </summary>
	protected enum eSpain
	{
		Chara1,
		Chara2,
		Start,
		Win,
		Lose,
		Draw,
		GameBg0,
		GameBgOpenAttack,
		GameBg1,
		Combo1,
		Combo2,
		AllClear1,
		AllClear2,
		/// <summary>
		/// The extra-character slots are filled only when StageMgr reports an extra character for
		/// that side. CheckLoadComplete never waits for them.
		/// </summary>
		ExtraChara1,
		ExtraChara2,
		WallOpen,
		FeverBg,
		FeverBgLight,
		FeverBgHeader,
		FeverMoji1,
		FeverMoji2,
		/// <summary>
		/// Continue and GameOver are loaded with the other Spine data but skipped by
		/// CheckLoadComplete. The match can therefore start before they exist.
		/// </summary>
		Continue,
		GameOver,
		Max
	}

	/// <summary>
	/// Phases in order. Load lasts until all required Spine slots are filled. OnPlayLatestInit sets
	/// StartPlay. StartAnime lasts while the intro coroutine runs. StartSpinePlayEndDelegate sets
	/// Play. GameOver follows once the board reports a loss or a draw.
	/// </summary>
	protected enum eStep
	{
		Load,
		StartPlay,
		StartAnime,
		Play,
		GameOver
	}

	/// <summary>
	/// Public so the inspector can set them, but Init overwrites ALL_CPU_MODE with false and
	/// ENABLE_P2_BOARD with true on every run.
	/// </summary>
	public bool ALL_CPU_MODE = false;
	public bool ENABLE_P2_BOARD = true;
	/// <summary>
	/// While false, UpdateExec returns before any step handling, so the intro, pause input, board
	/// update and game-over input all stop.
	/// </summary>
	public bool FRAME_PALAY_FLAG = true;

	/// <summary>
	/// Board logic component added to this GameObject in Init. UpdateExec advances it once per Play
	/// frame, and its returned state ends the match.
	/// </summary>
	[SerializeField, Disable]
	protected PuzzleBoard _pboard					= null;
	/// <summary>
	/// Set when any active pad presses pause. While it is set, UpdateExec feeds the pause menu
	/// instead of the board, and only the Cance result clears it.
	/// </summary>
	[SerializeField, Disable]
	protected bool pause_flag						= false;

	/// <summary>
	/// Taken from this same GameObject in Init and initialised with the AttackOne template and the
	/// left and right attack nodes.
	/// </summary>
	[SerializeField, Disable]
	private AttackUI _attackUI						= null;
	/// <summary>
	/// Read every frame by UpdateExec to choose what runs. It starts at Load and is reset to Load
	/// in InitGame.
	/// </summary>
	[SerializeField, Disable]
	protected eStep game_step						= eStep.Load;
	/// <summary>
	/// Created in Init from named layouts, each registered at a CanvasMgr sort layer: Board, BG and
	/// Front.
	/// </summary>
	[SerializeField, Disable]
	protected LayoutReproduction layout_board		= null;
	[SerializeField, Disable]
	protected LayoutReproduction layout_bg			= null;
	[SerializeField, Disable]
	protected LayoutReproduction layout_front		= null;

	/// <summary>
	/// Replaced with a fresh array in Init, so any slot may still be null until CheckLoadComplete
	/// succeeds. The Chara2 slot stays null in Tokoton mode because its load is never started.
	/// </summary>
	[SerializeField, Disable]
	protected LayoutSpine[] spine_data				= new LayoutSpine[(int)eSpain.Max];

	/// <summary>
	/// Fourteen modules, seven per destination side. PlayAttackEffect selects one by color +
	/// dest_side * 7, and IsPlayAttackEffect splits the list at its halfway point.
	/// </summary>
	[SerializeField, Disable]
	private AttackEffectModule[] _attack_effect_list= null;

	/// <summary>
	/// The pause and result layouts are handed to PauseAndResultUI in Init. The continue layout
	/// hosts the countdown number, the dim overlay and the continue/game-over Spine objects.
	/// </summary>
	protected LayoutReproduction layout_pause		= null;
	protected LayoutReproduction layout_result		= null;
	protected PauseAndResultUI _pause_and_result_ui	= null;

	/// <summary>
	/// Seconds UpdateExec waits before doing anything past the fade and pad checks. InitGame sets
	/// it to 0.001, so with a normal frame time it is used up on the first counted frame.
	/// </summary>
	[SerializeField, Disable]
	private float start_wait_time					= 1f;

	protected LayoutReproduction layout_continue	= null;

	/// <summary>
	/// Null when no confetti exists. ShowConfetto destroys the previous pieces before building a
	/// new list.
	/// </summary>
	private List<Confetto> confetto_list			= null;

	/// <summary>
	/// Both arrays are indexed by StageMgr.Side and filled in Init from labelled layout images.
	/// </summary>
	private LayoutImage[] _attack_num				= null;
	private LayoutImage[] _score_num				= null;

	/// <summary>
	/// Fetched only in Normal play mode for the current stage number. Its NNModel goes to
	/// PuzzleBoard.Init, and DestroySelf frees it.
	/// </summary>
	protected CpuOnnxData _cpu_onnx_data_obj		= null;
	/// <summary>
	/// Last Board.BGM_TYPE value that was played. UpdateExec compares it every frame with
	/// PuzzleBoard.CheckBgmMode.
	/// </summary>
	private int now_bgm_mode						= 0;
	private Transform _chara_spine_root				= null;

	/// <summary>
	/// Wall-clock time of the last BGM switch, first taken when the object is constructed.
	/// UpdateExec allows a switch only when more than 5 seconds have passed since then.
	/// </summary>
	private DateTime bgm_change_time				= DateTime.Now;

	/// <summary>
	/// When true outside Tokoton mode, the B button in the GameOver step toggles the result layout
	/// on and off, tracked by toggle_gameover_menu.
	/// </summary>
	protected bool controlle_gameover_visible		= false;
	protected bool toggle_gameover_menu				= true;

	/// <summary>
	/// Countdown number and 30% black overlay for the continue screen. Both are built in Init and
	/// stay hidden until Apm3ContinueEffect or Apm3GameoverEffect shows them.
	/// </summary>
	protected LayoutImage _continue_num				= null;
	protected	Image	_continue_black				= null;


	/// <summary>
	/// Serialized, but Init always overwrites both arrays with five sprites each from the sprite
	/// bank.
	/// </summary>
	[SerializeField]
	public Sprite[] _normal_langin_effect_array;
	[SerializeField]
	public Sprite[] _cat_landing_effect_array;

	/// <summary>
	/// The two PuzzleCpu children found by name in InitCpuObj. Init deactivates agents according to
	/// the player count.
	/// </summary>
	protected PuzzleCpu[] puzzle_cup_array;

	//================================

	protected static ScenePuzzle s_Instance = null;

	/// <summary>
	/// Found or added on game_frame_center in InitGame and shared with PuzzleBoard. OpenWallEffect
	/// drives its movement frame by frame.
	/// </summary>
	private CenterWall _center_wall = null;

	/// <summary>
	/// Written by SetFeverBg when it receives a negative side.
	/// </summary>
	private int onece_fever_bg_idx = -1;
	/// <summary>
	/// Side whose fever text is currently playing, or -1. It makes SetFeverEffrect ignore repeat
	/// calls and lets EndFeverEffrect end only the active side.
	/// </summary>
	private int onece_fever_idx = -1;

	//　アタック砲関連
	protected bool apm3_continue_play = false;
	/// <summary>
	/// True while OpenWallEffect runs. UpdateExec returns early during that time, so the board does
	/// not advance while the wall moves.
	/// </summary>
	private bool wall_open_effect_play = false;
	/// <summary>
	/// Starts true. UnshowOpenAttackUI clears it, so the out animation and the fades run only on
	/// the first call.
	/// </summary>
	private bool ones_openattack_out = true;

	/// <summary>
	/// Three life icons and three crossed-out icons, looked up by label in InitVSCountUI.
	/// </summary>
	protected Image[]	life_icon_array		= null;
	protected	Image[]	life_x_icon_array	= null;

	/// <summary>
	/// Name labels for both sides, configured and hidden by InitVSName and filled by SetVSName.
	/// </summary>
	protected Text[] vs_name_text_array = null;


	/// <summary>
	/// The index is not range-checked. After InitCpuObj, valid values are 0 and 1; before it, the
	/// array is null.
	/// </summary>
	public PuzzleCpu GetCpuAgent(int idx)
	{
		return this.puzzle_cup_array[idx];
	}

	//========================
	public static ScenePuzzle Instance
	{
		// Assigned during Init and cleared in OnDestroy, so it is null outside that span.
		get	{ return s_Instance; }
	}
	
	public static ScenePuzzle GetInstance()
	{
		return Instance;
	}

	/// <summary>
	/// Init passes this to DropPieceMgr.SetDropPiceTableMode. The base class returns Normal
	/// whatever StageMgr.PlayMode is.
	/// </summary>
	protected virtual StageMgr.ePlayMode DropPiceMode
	{
		get
		{
			return StageMgr.ePlayMode.Normal;
		}
	}

	/// <summary>
	/// Played once on GameBg0 during the intro. When it ends, TrackEntryDelegateGameBg switches
	/// GameBg0 to LoopBg0AnimeName on a loop.
	/// </summary>
	protected virtual string StartBg0AnimeName
	{
		get
		{
			return "gamestart_bg";
		}
	}
	protected virtual string LoopBg0AnimeName
	{
		get
		{
			return "gamestart_bg_loop";
		}
	}
	/// <summary>
	/// Played once on GameBg1 during the intro. Its end callback fades the board UI in through
	/// SetDispBoardSpinAnimted(true).
	/// </summary>
	protected virtual string StartBg1AnimeName
	{
		get
		{
			return "gamestart_bg_header_2";
		}
	}

	public ScenePuzzle()
	{
		m_UseBankList = new GameDefine.eBank[]
		{
			// ここに書かれたバンクが遷移終了まで保持される.
			GameDefine.eBank.GameUI,
			GameDefine.eBank.Str_JP,
			GameDefine.eBank.GameAndDorama,
			GameDefine.eBank.Game,
			GameDefine.eBank.ApmGame,
		};

		// The two tracks UpdateExec switches between when PuzzleBoard.CheckBgmMode changes.
		m_UseBgmList = new string[]{
			"B_Battle_Normal",
			"B_Battle_Pinch"
		};
	}

	/// <summary>
	/// Left empty. m_isInitDone is set to false by Init and set to true only by CheckLoadComplete.
	/// </summary>
	public override void SetInitDone() {}

	/// <summary>
	/// Both named children must exist under this transform; otherwise Find returns null and the
	/// GetComponent call throws.
	/// </summary>
	protected void InitCpuObj()
	{
		puzzle_cup_array = new PuzzleCpu[2];
		puzzle_cup_array[0] = this.transform.Find("PuzzleCpuAgent_0").GetComponent<PuzzleCpu>();
		puzzle_cup_array[1] = this.transform.Find("PuzzleCpuAgent_1").GetComponent<PuzzleCpu>();
	}

	/// <summary>
	/// Only the Puzzle and OnlineMatchingTokoton scenes change anything here; other scenes keep
	/// their colors. In Puzzle, P1 is randomised when arrival flag 0 is disabled, and P2 when flag
	/// 1 is disabled. Online, flag 2 chooses between randomising and copying, or restoring.
	/// </summary>
	protected virtual void InitCottonRandomColor()
	{
		switch(GameMgr.Instance.Scene)
		{
		// ワタモードシーンは全ブロック対象をランダムセット
		case GameDefine.eScene.Puzzle:
			// ローカル
			if(SingletonMonoBehaviour<StageMgr>.Instance.IsEnableCottonRandomArrivalColor(0) == false)
			{
				SingletonMonoBehaviour<StageMgr>.Instance.RandomCottonBlockColor(StageMgr.Side.P1);
			}
			// Leaving the switch here skips the P2 randomisation, so P2 keeps its colors whenever
			// flag 1 is enabled.
			if(SingletonMonoBehaviour<StageMgr>.Instance.IsEnableCottonRandomArrivalColor(1) == true)
			{
				break;
			}
			SingletonMonoBehaviour<StageMgr>.Instance.RandomCottonBlockColor(StageMgr.Side.P2);
			break;
		case GameDefine.eScene.OnlineMatchingTokoton:
			Debug.Log("マッチング色");
			if(SingletonMonoBehaviour<StageMgr>.Instance.IsEnableCottonRandomArrivalColor(2) == false)
			{
				// ゲスト側のみ
				// 7色分のランダムセット
				SingletonMonoBehaviour<StageMgr>.Instance.RandomCottonBlockColor(StageMgr.Side.P1);
				// ホストにのみもらったデータをセット
				SingletonMonoBehaviour<StageMgr>.Instance.CopyMyCottonArrivalColor();
				Debug.Log("ランダム更新");
			}
			else
			{
				SingletonMonoBehaviour<StageMgr>.Instance.RestorMyCottonArrivalColor();
				Debug.Log("７色にもどした");
			}
			break;
		}
	}

	//　初期化設定
	public override void Init()
	{
		// Everything up to InitLastProc runs synchronously in this call. The Spine loads it starts
		// finish later, and only then does the match begin.
		this.InitCottonRandomColor();

		// Stays false until CheckLoadComplete finds every required Spine slot filled.
		m_isInitDone = false;
		PuzzleBoard.DebugLog(0, "シーンパズル初期化");

		this.PlayBgm("B_Battle_Normal", 1.0f);

		DropGroup.InitEnvParam();

		SingletonMonoBehaviour<OffScreenSpineMgr>.Instance.SetEnableRoom(new bool[]{true, true, false, false});

		InitCpuObj();		
		// Overrides whatever the inspector set.
		ALL_CPU_MODE = false;
		ENABLE_P2_BOARD = true;

		// PlayerNum 1 disables agent 0 and keeps agent 1 for the second board. PlayerNum 2
		// disables both agents. Any other count leaves both active.
		if(SingletonMonoBehaviour<StageMgr>.Instance.PlayerNum == 1)
		{
			this.puzzle_cup_array[0].gameObject.SetActive(false);
		}
		if(SingletonMonoBehaviour<StageMgr>.Instance.PlayerNum == 2)
		{
			this.puzzle_cup_array[0].gameObject.SetActive(false);
			this.puzzle_cup_array[1].gameObject.SetActive(false);
		}

		// Assigned before the layouts and board exist, so Instance is already non-null while the
		// rest of Init runs.
		s_Instance = this;

		_pause_and_result_ui = base.gameObject.GetComponent<PauseAndResultUI>();
		// A fresh array discards any serialized slots. Every entry starts null, and
		// CheckLoadComplete waits on them.
		spine_data = new LayoutSpine[(int)eSpain.Max];

		// A new PuzzleBoard component is added on every Init.
		_pboard = base.gameObject.AddComponent<PuzzleBoard>();

		_attackUI = base.GetComponent<AttackUI>();
		// レイアウトを作る.
		layout_board	= LayoutReproduction.Create(
						Vector2.zero,
						"layout_game",
						CanvasMgr.eDispSort.Board);
		layout_bg		= LayoutReproduction.Create(
						Vector2.zero,
						"layout_game_bg",
						CanvasMgr.eDispSort.BG);

		layout_front	= LayoutReproduction.Create(
						Vector2.zero,
						"layout_game_front",
						CanvasMgr.eDispSort.Front);
		// Tokoton mode uses its own pause layout; every other mode shares the standard one.
		if(SingletonMonoBehaviour<StageMgr>.Instance.PlayMode == StageMgr.ePlayMode.Tokoton)
		{
			layout_pause	= LayoutReproduction.Create(
							Vector2.zero,
							"layout_game_pause_tokoton",
							CanvasMgr.eDispSort.Front);
		}
		else
		{
			layout_pause	= LayoutReproduction.Create(
							Vector2.zero,
							"layout_game_pause",
							CanvasMgr.eDispSort.Front);
		}

		layout_result	= LayoutReproduction.Create(
						Vector2.zero,
						"layout_game_end",
						CanvasMgr.eDispSort.Front);

		this._pause_and_result_ui.Init(layout_pause, layout_result);
		// The ranking footer is shown only in Tokoton mode.
		layout_result.GetObjectByName("footer_ranking").gameObject.SetActive(SingletonMonoBehaviour<StageMgr>.Instance.PlayMode == StageMgr.ePlayMode.Tokoton);

		// result_hide moves to x = 845 only when the footer is hidden, which means every mode
		// except Tokoton.
		Vector2 v = layout_result.GetObjectByName("result_hide").image.rectTransform.anchoredPosition;
		v.x = 845f;
		if(layout_result.GetObjectByName("footer_ranking").gameObject.activeSelf == false)
		{
			layout_result.GetObjectByName("result_hide").image.rectTransform.anchoredPosition = v;
		}


		layout_front.GetObjectByName("AnounseGroup").gameObject.SetActive(false);
		this.layout_front.GetObjectByName("PushAnyButton").gameObject.AddComponent<Outline>();

		this.layout_continue = LayoutReproduction.Create(Vector2.zero, "layout_continue", CanvasMgr.eDispSort.Front);
		this._continue_num = this.layout_continue.GetObjectByLabel("continue_num");
		// FloorToInt(10.5f) gives 10, the starting value. The number stays hidden until the
		// countdown writes real values.
		this._continue_num.SetNum(Mathf.FloorToInt(10.5f), null);
		this._continue_num.image.rectTransform.anchoredPosition = new Vector2(0f, -220f);
		this._continue_num.gameObject.SetActive(false);

		// Dim overlay parented under black_node of the continue layout. The continue and game-over
		// effects show it, and Apm3ContinueDecideEffect fades it out.
		GameObject continue_go = new GameObject("continue_black_go");
		this._continue_black = continue_go.AddComponent<Image>();
		this._continue_black.color = new Color(0f, 0f, 0f, 0.3f);
		this._continue_black.rectTransform.sizeDelta = new Vector2(1920f, 1080f);
		this._continue_black.transform.SetParent(this.layout_continue.GetObjectByName("black_node").transform, false);
		this._continue_black.gameObject.SetActive(false);



		//===============

		SetConvWinNum(0, false, true);
		// Both consecutive-win groups start hidden because visible is false and the count is 0.
		SetConvWinNum(0, false, false);
		this.layout_front.GetObjectByName("OnlineVSExitMenuGroup").gameObject.SetActive(false);

		// The table mode must be set before DropPieceMgr.Init, which comes next.
		SingletonMonoBehaviour<DropPieceMgr>.Instance.SetDropPiceTableMode(this.DropPiceMode);
		SingletonMonoBehaviour<DropPieceMgr>.Instance.Init(
			_DropObjPrefab,
			StageMgr.GetSelectCharaIndex(StageMgr.Side.P1),
			StageMgr.GetSelectCharaIndex(StageMgr.Side.P2));

		layout_bg.GetObjectByName("game_header").image.enabled = false;

		layout_board.GetObjectByName("game_outside_frame").gameObject.SetActive(false);

		layout_bg.GetObjectByName("push").gameObject.SetActive(false);

		// Only the group for the current mode is shown: TokotonGroup in Tokoton, game_cpu in
		// Normal and game_2p in Versus.
		layout_bg.GetObjectByName("TokotonGroup").gameObject.SetActive(SingletonMonoBehaviour<StageMgr>.Instance.PlayMode == StageMgr.ePlayMode.Tokoton);

		layout_front.GetObjectByName("game_cpu").gameObject.SetActive(SingletonMonoBehaviour<StageMgr>.Instance.PlayMode == StageMgr.ePlayMode.Normal);
		layout_front.GetObjectByName("game_2p").gameObject.SetActive(SingletonMonoBehaviour<StageMgr>.Instance.PlayMode == StageMgr.ePlayMode.Versus);

		layout_front.GetObjectByName("VSLifeGroup").gameObject.SetActive(false);

		//=======================
		layout_bg.GetObjectByName("openattack_frame").image.sprite = SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite("openattack_frame");
		layout_bg.GetObjectByName("openattack_frame").image.color = Color.white;
		layout_bg.GetObjectByName("openattack_frame").image.enabled = true;
		layout_bg.GetObjectByName("push").gameObject.SetActive(true);
		layout_bg.GetObjectByName("push").image.sprite = SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite("apm_push");

		// SetDispBoardSpinAnimted reads a CanvasGroup from all four objects, so they must exist
		// before its first call below. The presence of one on UIGroup alone decides whether all
		// four are added.
		if(layout_bg.GetObjectByName("UIGroup").gameObject.GetComponent<CanvasGroup>() == null)
		{
			layout_bg.GetObjectByName("UIGroup").gameObject.AddComponent<CanvasGroup>();
			layout_board.GetObjectByName("game_frame_center").gameObject.AddComponent<CanvasGroup>();
			layout_board.GetObjectByName("game_frame_center_cap").gameObject.AddComponent<CanvasGroup>();
			layout_bg.GetObjectByName("WallIconGroup").gameObject.AddComponent<CanvasGroup>();
		}
		// The board UI starts at alpha 0 and is faded in when the header intro animation ends.
		SetDispBoardSpinAnimted(false);

		_attack_num = new LayoutImage[(int)StageMgr.Side.Max];
		_attack_num[(int)StageMgr.Side.P1] = layout_bg.GetObjectByLabel("p1_attack_num");
		_attack_num[(int)StageMgr.Side.P1].image.rectTransform.anchoredPosition = new Vector2(-210f, 480f);
		_attack_num[(int)StageMgr.Side.P2] = layout_bg.GetObjectByLabel("p2_attack_num");
		_attack_num[(int)StageMgr.Side.P2].image.rectTransform.anchoredPosition = new Vector2(360f, 480f);

		_score_num = new LayoutImage[(int)StageMgr.Side.Max];
		_score_num[(int)StageMgr.Side.P1] = layout_bg.GetObjectByLabel("p1_score");
		_score_num[(int)StageMgr.Side.P1].image.rectTransform.anchoredPosition = new Vector2(-190f, -523f);
		_score_num[(int)StageMgr.Side.P2] = layout_bg.GetObjectByLabel("p2_score");
		_score_num[(int)StageMgr.Side.P2].image.rectTransform.anchoredPosition = new Vector2(580f, -523f);

		// Both score displays are drawn at 70% scale.
		for(int i = 0; i < (int)StageMgr.Side.Max; i++)
		{
			_score_num[i].rectTransform.localScale = new Vector3(0.7f, 0.7f, 1f);
		}

		// Header label height is 72 by default and 60 in the Puzzle, TokotonPuzzle and Advertise
		// scenes.
		float org_pos_y = 72f;
		if(GameMgr.Instance.Scene == GameDefine.eScene.Puzzle ||
			GameMgr.Instance.Scene == GameDefine.eScene.TokotonPuzzle ||
			GameMgr.Instance.Scene == GameDefine.eScene.Advertise)
		{
			org_pos_y = 60f;
		}

		layout_front.GetObjectByName("game_1p").image.rectTransform.anchoredPosition =
			new Vector2(layout_front.GetObjectByName("game_1p").image.rectTransform.anchoredPosition.x, org_pos_y);
		layout_front.GetObjectByName("game_2p").image.rectTransform.anchoredPosition =
			new Vector2(layout_front.GetObjectByName("game_2p").image.rectTransform.anchoredPosition.x, org_pos_y);
		layout_front.GetObjectByName("game_cpu").image.rectTransform.anchoredPosition =
			new Vector2(layout_front.GetObjectByName("game_cpu").image.rectTransform.anchoredPosition.x, org_pos_y);


		this.InitVSName();

		layout_front.GetObjectByName("OnlineVSCommonGroup").gameObject.SetActive(false);

		_attackUI.Init(layout_bg.GetObjectByName("AttackOne").gameObject,
						layout_bg.GetObjectByLabel("attack_node_L").transform,
						layout_bg.GetObjectByLabel("attack_node_R").transform);

		// One module per block color per destination side. For example, color 2 sent to side 1
		// uses module 2 + 1 * 7 = 9, and a new effect of the same color and side reuses that
		// module.
		_attack_effect_list = new AttackEffectModule[7*2];
		for(int i = 0; i < _attack_effect_list.Length; i++)
		{
			GameObject go = new GameObject(string.Format("AttackEffectModule_{0}", i));
			go.transform.SetParent(layout_front.GetObjectByName("AttackEffect").transform, false);
			this._attack_effect_list[i] = go.AddComponent<AttackEffectModule>();
			this._attack_effect_list[i].Init();
		}
		GameObject ef_go = layout_front.GetObjectByName("AttackEffect").gameObject;
		// Registers the effect root with CanvasMgr at the UI sort layer.
		SingletonMonoBehaviour<CanvasMgr>.Instance.EntryDispObj(ef_go, CanvasMgr.eDispSort.UI);

		layout_bg.GetObjectByLabel("bg_node").image.sprite = SingletonMonoBehaviour<StageMgr>.Instance.GetStageBgSprite();
		layout_bg.GetObjectByLabel("bg_node").image.color = Color.white;
		layout_bg.GetObjectByLabel("bg_node").image.enabled = true;

		this.SetupLoseLineImage(layout_front.GetObjectByLabel("lose_p1").image, 0);
		this.SetupLoseLineImage(layout_front.GetObjectByLabel("lose_p2").image, 1);

		// Five landing-effect frames for normal blocks and five for cat blocks, loaded by name
		// from the sprite bank.
		this._normal_langin_effect_array = new Sprite[5];
		for(int i = 0; i < this._normal_langin_effect_array.Length; i++)
		{
			this._normal_langin_effect_array[i] = SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite(string.Format("game_block_landing_{0}", i));
		}

		this._cat_landing_effect_array = new Sprite[5];
		for(int i = 0; i < this._cat_landing_effect_array.Length; i++)
		{
			this._cat_landing_effect_array[i] = SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite(string.Format("game_cat_landing_{0}", i));
		}

		// Virtual last step, so a subclass can replace what follows the shared setup.
		this.InitLastProc();
	}

	/// <summary>
	/// In the Puzzle scene it calls KeepPlayABaaSgs on Apm3Module before starting the init
	/// coroutine.
	/// </summary>
	protected virtual void InitLastProc()
	{
		//　ノーコンごとにABaaSパケット送信
		if(GameMgr.Instance.Scene == GameDefine.eScene.Puzzle)
		{
			SingletonMonoBehaviour<Apm3Module>.Instance.KeepPlayABaaSgs();
		}

		StartCoroutine(this.InitCorutin());
	}

	/// <summary>
	/// The ONNX data must be fetched before InitGame, which passes its model to the board.
	/// StartCoroutine runs this body up to the yield at once, so the board and the Spine load
	/// requests are set up during Init.
	/// </summary>
	protected IEnumerator InitCorutin()
	{
		if(SingletonMonoBehaviour<StageMgr>.Instance.PlayMode == StageMgr.ePlayMode.Normal)
		{
			this._cpu_onnx_data_obj = SingletonMonoBehaviour<StageMgr>.Instance.GetONNXData(SingletonMonoBehaviour<StageMgr>.Instance.NowStageNum);
		}

		InitGame();

		this.LoadSpine(this.layout_bg.GetObjectByLabel("spine_node_back").transform);

		yield return null;
	}

	protected void InitGame()
	{
		// Overrides the 1 second default so the start delay lasts about one frame.
		this.start_wait_time = 0.001f;

		game_step = eStep.Load;

		NNModel nn_obj = null;
		// nn_obj stays null unless Normal mode produced ONNX data.
		if(this._cpu_onnx_data_obj != null)
		{
			nn_obj = this._cpu_onnx_data_obj._cpu_onnx_mode;
		}

		Debug.Log("パズル・ボード初期化");
		_pboard.Init(_DropObjPrefab, nn_obj);
		//　盤面作成
		Transform cell_p1_board = layout_board.GetObjectByName("game_frame_1p").transform;
		Transform cell_p2_board = layout_board.GetObjectByName("game_frame_2p").transform;
		// Cells are built before the drop groups because InitDropGroup receives the same board
		// frame transforms.
		_pboard.InitBoardCell(_BoardCellPrefab, cell_p1_board, cell_p2_board);

		//　次パネル作成.
		Transform drop_p1_next_board = layout_board.GetObjectByName("game_nextframe_1p").transform;
		Transform drop_p2_next_board = layout_board.GetObjectByName("game_nextframe_2p").transform;
		_pboard.InitDropGroup(_DropGroupPrefab, cell_p1_board, drop_p1_next_board, cell_p2_board, drop_p2_next_board);

		// An existing CenterWall is reused, and one is added only if missing. It is initialised
		// and handed to the board either way.
		CenterWall retval = layout_board.GetObjectByName("game_frame_center").gameObject.GetComponent<CenterWall>();
		if(retval == null)
		{
			retval = layout_board.GetObjectByName("game_frame_center").gameObject.AddComponent<CenterWall>();
		}
		this._center_wall = retval;
		retval.Init();
		this._pboard.SetCenterWall(retval);

		layout_front.GetObjectByLabel("lose_p1").image.enabled = false;
		layout_front.GetObjectByLabel("lose_p2").image.enabled = false;

		// Scores and attack counts for both sides start at 0.
		for(int i = 0; i < (int)StageMgr.Side.Max; i++)
		{
			_score_num[i].SetNum(0, null);
			_attack_num[i].SetNum(0, null);
		}
	}


	/// <summary>
	/// シーンの破棄
	/// </summary>
	void OnDestroy()
	{
		// The static instance is cleared first, so Instance returns null while teardown runs.
		s_Instance = null;
		this.DestroySelf();
	}

	/// <summary>
	/// 自分が持っているリソースを開放して全てを消す.  
	/// </summary>
	void DestroySelf()
	{
		// Releases the board, every non-null Spine slot (extras may be null), the off-screen Spine
		// rooms when that manager still exists, all attack modules and the ONNX data.
		_pboard.DestroySelf();

		for(int i = 0; i < spine_data.Length; i++)
		{
			if(this.spine_data[i] != null)
			{
				this.spine_data[i].DestroySelf();
			}
		}

		if(SingletonMonoBehaviour<OffScreenSpineMgr>.Instance != null)
		{
			SingletonMonoBehaviour<OffScreenSpineMgr>.Instance.AllDestroy();
		}

		for(int i = 0; i < this._attack_effect_list.Length; i++)
		{
			this._attack_effect_list[i].DestroySelf();
			this._attack_effect_list[i] = null;
		}
		this._attack_effect_list = null;

		if(this._cpu_onnx_data_obj != null)
		{
			this._cpu_onnx_data_obj.DestroySelf();
		}
	}

	public override void UpdateExec()
	{
		// Nothing runs until every fade has finished and GameMgr is in Main mode.
		if(!GameMgr.Instance.IsAllFadeFinish() || GameMgr.Instance.Mode != GameMgr.eMode.Main)
		{
			return;
		}

		// If PadMgr refuses the stage's player count, the pad count is reset to 1 and the scene
		// returns to Title.
		if(!SingletonMonoBehaviour<PadMgr>.Instance.SetPlayerNum(SingletonMonoBehaviour<StageMgr>.Instance.PlayerNum))
		{
			SingletonMonoBehaviour<PadMgr>.Instance.SetPlayerNum(1);
			GameMgr.Instance.ChangeScene(GameDefine.eScene.Title, GameMgr.eFade.ImageFade);
			return;
		}

		// The subtraction happens before the second test so play can start on the same frame the
		// delay runs out. For example, 0.001 - 0.016 = -0.015, so execution falls through.
		if(this.start_wait_time > 0)
		{
			this.start_wait_time -= Time.deltaTime;
			if(this.start_wait_time > 0)
			{
				return;
			}
		}

		// The board is frozen while OpenWallEffect drives the centre wall.
		if(wall_open_effect_play)
		{
			return;
		}

		// Load and StartAnime both wait on Spine callbacks to move game_step forward.
		// FRAME_PALAY_FLAG false halts everything below.
		if(game_step == eStep.Load || game_step == eStep.StartAnime || this.FRAME_PALAY_FLAG == false )
		{
			return;
		}
		else if(game_step == eStep.StartPlay)
		{
			if(this.FRAME_PALAY_FLAG == true)
			{
				StartCoroutine(StartAnimePlay());
			}
			return;
		}
		else if(game_step == eStep.GameOver)
		{
			_pboard.UpdateObjArray();

			PauseAndResultUI.eEndResult ret_res = PauseAndResultUI.eEndResult.None;
			if(this._pause_and_result_ui.IsVisibleExit())
			{
				ret_res = this._pause_and_result_ui.UpdateExit();
				this.ExitProc(ret_res);
			}

			// B toggles the result layout only when allowed, outside Tokoton mode, before an exit
			// choice is decided, and only on the pad that owns the result menu.
			if(controlle_gameover_visible && 
				SingletonMonoBehaviour<StageMgr>.Instance.PlayMode != StageMgr.ePlayMode.Tokoton &&
				this._pause_and_result_ui.IsExitDecide() == false &&
					SingletonMonoBehaviour<PadMgr>.Instance.GetPad(this._pause_and_result_ui.ControlPlayerIdx).GetKeyDown(PadData.eBtn.B))
			{
				toggle_gameover_menu = !toggle_gameover_menu;
				this.layout_result.gameObject.SetActive(toggle_gameover_menu);
			}

			return;
		}

		// While paused, only the pause menu runs, so board updates and attack effects hold still.
		if(this.pause_flag)
		{
			PauseAndResultUI.ePauseResult pause_ret = this._pause_and_result_ui.UpdatePause();
			this.PauseProc(pause_ret);
		}
		else
		{
			// Any active pad can pause. Its index is passed so the pause menu is driven by that
			// pad, and the return skips this frame's board update.
			for(int i = 0; i < SingletonMonoBehaviour<StageMgr>.Instance.PlayerNum; i++)
			{
				if(TorretroPad.IsPauseBtn(SingletonMonoBehaviour<PadMgr>.Instance.GetPad(i)))
				{
					this.pause_flag = true;
					this._pause_and_result_ui.DispPause(this.pause_flag, i);
					return;
				}
			}

		//==============================
			Board.State ret = _pboard.UpdateSelf(pause_flag);

			// game_step changes before OnGameoverProc, so from the next frame UpdateExec takes the
			// GameOver branch and the board is no longer advanced.
			if(ret == Board.State.GameOver1P || ret == Board.State.GameOver2P || ret == Board.State.GameOverDraw)
			{
				// ゲームオーバー処理
				game_step = eStep.GameOver;
				OnGameoverProc(ret);
			}
			else
			{
				// A BGM change is applied only when the mode differs from the current one and more
				// than 5 seconds have passed since the last switch. If pinch is requested 3
				// seconds after a switch, it is retried every frame and applied after 5 seconds if
				// still requested.
				int next_mode = _pboard.CheckBgmMode();
				if(next_mode != this.now_bgm_mode)
				{
					// 切り替え間隔を超えているか.
					if((DateTime.Now - this.bgm_change_time).TotalSeconds > 5)
					{
						this.now_bgm_mode = next_mode;
						this.bgm_change_time = DateTime.Now;
						switch(next_mode)
						{
						case (int)Board.BGM_TYPE.Normal:
							this.PlayBgm("B_Battle_Normal", 0.2f);
							break;
						// ピンチBGMに変更するタイミング
						case (int)Board.BGM_TYPE.Pinch:
							this.PlayBgm("B_Battle_Pinch", 0.2f);
							break;
						}
					}
				}
			}

			// Attack effects advance only on unpaused play frames, so they stop during pause and
			// after game over.
			for(int i = 0; i < this._attack_effect_list.Length; i++)
			{
				this._attack_effect_list[i].UpdateSelf();
			}
		}
	}

	/// <summary>
	/// In the Advertise and Ranking scenes, music plays only when EnableAdvertiseSound is set;
	/// otherwise BGM is stopped at once. All other scenes always play the key with the given fade
	/// time.
	/// </summary>
	protected void PlayBgm(string key, float fade_time)
	{
		if(GameMgr.Instance.Scene == GameDefine.eScene.Advertise ||
			GameMgr.Instance.Scene == GameDefine.eScene.Ranking)
		{
			if(SingletonMonoBehaviour<Apm3Module>.Instance.EnableAdvertiseSound)
			{
				SingletonMonoBehaviour<SoundMgr>.Instance.PlayBGM(key, fade_time, 0f, 0f);
			}
			else
			{
				SingletonMonoBehaviour<SoundMgr>.Instance.StopBGM(0f, true);
			}
		}
		else
		{
			SingletonMonoBehaviour<SoundMgr>.Instance.PlayBGM(key, fade_time, 0f, 0f);
		}
	}

	/// <summary>
	/// Virtual entry point for the end-of-match flow. The base class runs the OnGameover coroutine.
	/// </summary>
	protected virtual void OnGameoverProc(Board.State lose_case)
	{
		StartCoroutine(OnGameover(lose_case));
	}

	/// <summary>
	/// Plays the result sound and visuals, waits, then branches. A one-player win goes to EyeCatch;
	/// every other case goes through the continue flow, and Versus waits for a key press first.
	/// </summary>
	IEnumerator OnGameover(Board.State lose_case)
	{
		// BGM fades out over 1 second while the jingle plays.
		SingletonMonoBehaviour<SoundMgr>.Instance.StopBGM(1f, true);

		if(lose_case == Board.State.GameOverDraw)
		{
			this.spine_data[(int)eSpain.Draw].rectTransform.anchoredPosition = new Vector2Int(0, 0);

			SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("jingle_all", "J_Draw", false, 0, false);
		}
		else
		{
			// With one player, the win jingle plays only when P2 lost; with any other player
			// count, every decided match plays the win jingle. Confetti then falls over the
			// winner's half: side 1 when P1 lost, otherwise side 0.
			if(SingletonMonoBehaviour<StageMgr>.Instance.PlayerNum == 1)
			{
				if(lose_case == Board.State.GameOver2P)
				{
					SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("jingle_all", "J_Win", false, 0, false);
				}
				else
				{
					SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("jingle_all", "J_Lose", false, 0, false);
				}
			}
			else
			{
				SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("jingle_all", "J_Win", false, 0, false);
			}
			///　紙吹雪
			this.ShowConfetto(lose_case == Board.State.GameOver1P ? 1 : 0);

			// 勝敗方針の表示位置
			if(lose_case == Board.State.GameOver1P)
			{
				// When P1 lost, the Win banner goes to x = 480 and the Lose banner to x = -480,
				// and the P1 lose line is shown. The winner's voice is played with 0 as the last
				// argument and the loser's with 200.
				this.spine_data[(int)eSpain.Win].rectTransform.anchoredPosition = new Vector2Int(480, 0);
				this.spine_data[(int)eSpain.Lose].rectTransform.anchoredPosition = new Vector2Int(-480, 0);

				layout_front.GetObjectByLabel("lose_p1").image.enabled = true;

				SingletonMonoBehaviour<SoundMgr>.Instance.PlayVoice(
					(int)eSpain.Chara2,
					SoundMgr.eVoice.Win,
					StageMgr.GetSelectCharaIndex(StageMgr.Side.P2),
					0
				);
				SingletonMonoBehaviour<SoundMgr>.Instance.PlayVoice(
					(int)eSpain.Chara1,
					SoundMgr.eVoice.Lose,
					StageMgr.GetSelectCharaIndex(StageMgr.Side.P1),
					200
				);
			}
			else
			{
				// Mirror of the P1-lost case: Win at x = -480, Lose at x = 480, and the P2 lose
				// line shown.
				this.spine_data[(int)eSpain.Win].rectTransform.anchoredPosition = new Vector2Int(-480, 0);
				this.spine_data[(int)eSpain.Lose].rectTransform.anchoredPosition = new Vector2Int(480, 0);

				layout_front.GetObjectByLabel("lose_p2").image.enabled = true;

				SingletonMonoBehaviour<SoundMgr>.Instance.PlayVoice(
					(int)eSpain.Chara1,
					SoundMgr.eVoice.Win,
					StageMgr.GetSelectCharaIndex(StageMgr.Side.P1),
					0
				);
				SingletonMonoBehaviour<SoundMgr>.Instance.PlayVoice(
					(int)eSpain.Chara2,
					SoundMgr.eVoice.Lose,
					StageMgr.GetSelectCharaIndex(StageMgr.Side.P2),
					200
				);
			}
		}

		// Normal mode holds 1.5 seconds before the result banners; other modes hold 0.5 seconds.
		if(SingletonMonoBehaviour<StageMgr>.Instance.PlayMode == StageMgr.ePlayMode.Normal)
		{
			yield return new WaitForSeconds(1.5f);
		}
		else
		{
			yield return new WaitForSeconds(0.5f);
		}

		// Win/Lose or Draw is made visible depending on the outcome, but all three animations are
		// started; the hidden ones play unseen.
		this.spine_data[(int)eSpain.Win].gameObject.SetActive(lose_case != Board.State.GameOverDraw);
		this.spine_data[(int)eSpain.Lose].gameObject.SetActive(lose_case != Board.State.GameOverDraw);
		this.spine_data[(int)eSpain.Draw].gameObject.SetActive(lose_case == Board.State.GameOverDraw);

		this.spine_data[(int)eSpain.Win].OneShowtAnimation("result_win");
		this.spine_data[(int)eSpain.Lose].OneShowtAnimation("result_lose");
		this.spine_data[(int)eSpain.Draw].OneShowtAnimation("result_draw");

		// The banners stay on screen for 3 seconds before the next step.
		yield return new WaitForSeconds(3.0f);

		//　１人プレイかつ勝ちで終了したらアイキャッチにのお知らせする
		if(SingletonMonoBehaviour<StageMgr>.Instance.PlayerNum == 1 &&
			lose_case == Board.State.GameOver2P)
		{
			// A one-player win skips the continue flow entirely.
			GameMgr.Instance.ChangeScene(GameDefine.eScene.EyeCatch, GameMgr.eFade.ColorFade);
			yield break;
		}

		if(SingletonMonoBehaviour<StageMgr>.Instance.PlayMode == StageMgr.ePlayMode.Versus)
		{
			// In Versus, the players must press a key before the continue flow.
			yield return this.AnyKeyWait();
		}
		// Reached for draws and for every non-solo result, so a draw also goes to the continue
		// countdown.
		yield return this.Apm3GamoverAndContinueFlow();
	}

	/// <summary>
	/// Shows the announce group and polls the pads of all PlayerNum players each frame. The first
	/// check happens a frame after the wait starts, and the loop ends on the first frame any of
	/// them reports a pressed button.
	/// </summary>
	protected IEnumerator AnyKeyWait()
	{
		this.layout_front.GetObjectByName("AnounseGroup").gameObject.SetActive(true);
		bool anykey_flag;
		do
		{
			yield return null;
			anykey_flag = false;
			for(int i = 0; i < SingletonMonoBehaviour<StageMgr>.Instance.PlayerNum; i++)
			{
				if(TorretroPad.IsAnyDownBtn(SingletonMonoBehaviour<PadMgr>.Instance.GetPad(i)))
				{
					anykey_flag = true;
				}
			}
		}
		while(anykey_flag == false);
		this.layout_front.GetObjectByName("AnounseGroup").gameObject.SetActive(false);
		yield return null;
	}

	//　コンテニュー演出
	protected IEnumerator Apm3ContinueEffect()
	{
		// Reset at start. It becomes true only when Apm3Module reaches its GameOver state, and
		// Apm3GamoverAndContinueFlow reads it as is_gameover.
		this.apm3_continue_play = false;

		this._continue_black.gameObject.SetActive(true);
		this.spine_data[(int)eSpain.Continue].gameObject.SetActive(true);
		this.spine_data[(int)eSpain.Continue].OneShowtAnimation("continue");

		yield return new WaitForSeconds(0.5f);

		SingletonMonoBehaviour<Apm3Module>.Instance.SetCreditTextPos(new Vector2(0f, -360f));
		SingletonMonoBehaviour<Apm3Module>.Instance.SetCreditTextVisible(true, false);
		SingletonMonoBehaviour<Apm3Module>.Instance.SetContinueMode();
		// Starting at -1 forces the first value to be drawn. After that, the number and the tick
		// sound update only when dispTimeNum changes.
		int check_time = -1;
		while(true)
		{
			int dispTimeNum = SingletonMonoBehaviour<Apm3Module>.Instance.apm3Continue.dispTimeNum;

			if(check_time != dispTimeNum)
			{
				check_time = dispTimeNum;
				this._continue_num.gameObject.SetActive(true);
				this._continue_num.SetNum(
					dispTimeNum,
					null);
				SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("se_all", "Ui_Move");
			}

			// Pad 0's Plus button asks the module to continue with 1u. Only a true result ends the
			// loop; a false result keeps the countdown running.
			if(SingletonMonoBehaviour<PadMgr>.Instance.GetPad(0).GetKeyDown(PadData.eBtn.Plus))
			{
				if(SingletonMonoBehaviour<Apm3Module>.Instance.ContinuePlay(1u))
				{
					SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("se_all", "Ui_Ok");
					break;
				}
			}
			// When the module reports GameOver, the loop ends with the game-over flag set.
			if(SingletonMonoBehaviour<Apm3Module>.Instance.ModuleState == Apm3Module.eState.GameOver)
			{
				this.apm3_continue_play = true;
				break;
			}

			yield return null;
		}
		// Credit text is hidden whichever way the loop ended.
		SingletonMonoBehaviour<Apm3Module>.Instance.SetCreditTextVisible(false, false);
	}

	//　ゲームオーバー演出
	protected IEnumerator Apm3GameoverEffect()
	{
		// Shows the overlay, the game-over animation and the lose jingle, then after 0.5 seconds
		// waits for any button on pad 0 or for 5 seconds to pass, whichever comes first.
		this._continue_black.gameObject.SetActive(true);
		this.spine_data[(int)eSpain.GameOver].gameObject.SetActive(true);
		this.spine_data[(int)eSpain.GameOver].OneShowtAnimation("gameover");
		SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("jingle_all", "J_Lose", false, 0, false);

		yield return new WaitForSeconds(0.5f);

		float gameover_time = 5f;
		while(true)
		{
			gameover_time -= Time.deltaTime;
			if(TorretroPad.IsAnyDownBtn(SingletonMonoBehaviour<PadMgr>.Instance.GetPad(0)) ||
				gameover_time < 0f)
			{
				break;
			}

			yield return null;
		}

	}

	//　コンテニュー選択演出
	protected IEnumerator Apm3ContinueDecideEffect(int side_idx = 0)
	{
		// Clears the result banners and lose lines, fades the overlay over 0.5 seconds, and plays
		// game_8 with the Rensa_8 voice on the given side. The flow passes 0, so the P1 character
		// is used.
		layout_front.GetObjectByLabel("lose_p1").image.enabled = false;
		layout_front.GetObjectByLabel("lose_p2").image.enabled = false;
		this.spine_data[(int)eSpain.Win].gameObject.SetActive(false);
		this.spine_data[(int)eSpain.Lose].gameObject.SetActive(false);
		this.spine_data[(int)eSpain.Draw].gameObject.SetActive(false);

		this._continue_black.DOFade(0f, 0.5f);
		SetContinueCharaAnime(side_idx, "game_8");
		SingletonMonoBehaviour<SoundMgr>.Instance.PlayVoice(
			side_idx,
			SoundMgr.eVoice.Rensa_8,
			StageMgr.GetSelectCharaIndex((StageMgr.Side)(side_idx))
		);

		yield return new WaitForSeconds(1.0f);
	}



	protected IEnumerator Apm3GamoverAndContinueFlow()
	{
		//　コンテニュー演出
		yield return Apm3ContinueEffect();

		// True means the countdown ended in Apm3Module's GameOver state rather than a paid
		// continue.
		bool is_gameover = this.apm3_continue_play;
		this.spine_data[(int)eSpain.Continue].gameObject.SetActive(false);

		this._continue_num.gameObject.SetActive(false);

		if(is_gameover)
		{
			//　ユーザデータ送信演出
			ABaaSGs.ABAASGS_STATUS _state = SingletonMonoBehaviour<Apm3Module>.Instance.ABaaSGsEndPlay();
			// The end-play status from Apm3Module must finish before the game-over effect.
			// ExitProc with Title then ends play and loads the Logo scene.
			yield return Apm3ABaaSGsModule.WaitComplete(_state);

			//　ゲームオーバー演出
			yield return Apm3GameoverEffect();

			//　タイトルに戻る
			this.ExitProc(PauseAndResultUI.eEndResult.Title);
		}
		else
		{
			//　コンテニュー選択演出
			yield return Apm3ContinueDecideEffect(0);

			//　続きから始める
			this.ExitProc(PauseAndResultUI.eEndResult.Replay);
		}
		yield return null;
	}


	/// <summary>
	/// A value of -1 from GetLoadExtraChara means no extra character. Otherwise its skeleton is
	/// loaded, parented under the main character, offset by -1 on z and stored in the ExtraChara
	/// slot for that side. It starts at alpha 0, so it stays invisible until something raises its
	/// alpha.
	/// </summary>
	public void LoadExtraCharaSpint(StageMgr.Side side, Transform parent, string name, Vector3 pos)
	{
		int extra_num = SingletonMonoBehaviour<StageMgr>.Instance.GetLoadExtraChara(side);
		if(extra_num != -1)
		{
			SingletonMonoBehaviour<SpineDataMgr>.Instance.Load(
				string.Format("chara_{0}",      extra_num),
				delegate(SpineDataMgr.SpineData spdata)
				{
					LayoutSpine ls = LayoutSpine.CreateSkeltonAnime(
						(int)(side),
						string.Format("spine_ex_{0}", side),
						parent,
						spdata);
					ls.SetSkin(SingletonMonoBehaviour<SpineDataMgr>.Instance.GetSkinName(SingletonMonoBehaviour<StageMgr>.Instance.getSelectSkinID(side)));
					ls.SetAnimation("game_wait", true);
					ls.SetPos(pos + new Vector3(0f, 0f, -1f));
					ls.SetScale(0.8f, 0.8f, 1f);
					ls.gameObject.name = name;
					ls.rectTransform.anchoredPosition = new Vector2(0f, 0f);
					ls.cGroup.alpha = 0f;
					ls.RawImg.raycastTarget = false;
					this.spine_data[(int)eSpain.ExtraChara1+(int)side] = ls;
				}
			);
		}
	}

	/// <summary>
	/// Creates a skeleton named obj_name, holds the animation of that same name at its first frame,
	/// and sets visibility. A null name becomes an empty string.
	/// </summary>
	LayoutSpine InitSpineObj(SpineDataMgr.SpineData spdata,
							Transform parent,
							string obj_name,
							Vector2 pos,
							bool visible)
	{
		LayoutSpine ls = LayoutSpine.CreateSkeletonGraphic(obj_name ?? "", parent, spdata);
		ls.rectTransform.anchoredPosition = pos;
		ls.SetAnimeFirstFrame(obj_name, true);
		ls.gameObject.SetActive(visible);

		return ls;
	}

	/// <summary>
	/// 盤面のスポーンをロードする
	/// </summary>
	protected void LoadSpine(Transform spine_root)
	{
		// Names go through GetLangSpineName, so the data matches the chosen language. Each
		// callback fills its slots and then calls CheckLoadComplete; callbacks can complete in any
		// order because the check rescans the whole array.
		SingletonMonoBehaviour<SpineDataMgr>.Instance.Load(
							SingletonMonoBehaviour<SaveDataMgr>.Instance.GetLangSpineName("gamestart_bg_header"),
							delegate(SpineDataMgr.SpineData spine_data)
							{
								// One skeleton data set supplies the header, the fever header, the
								// wall-open effect and both fever texts.
								this.spine_data[(int)eSpain.GameBg1]
									= LayoutSpine.CreateSkeletonGraphic("gamestart_bg_header", layout_bg.GetObjectByName("BgHeader").transform, spine_data);
								this.spine_data[(int)eSpain.GameBg1].rectTransform.anchoredPosition = new Vector2Int(0, 0);
								this.spine_data[(int)eSpain.GameBg1].SetAnimeFirstFrame("animation");
								// Moved to the first sibling position under BgHeader, so it draws
								// behind the other children there.
								this.spine_data[(int)eSpain.GameBg1].transform.SetAsFirstSibling();


								Transform parent_tr = layout_bg.GetObjectByName("SpineBackFiver").transform;
								this.spine_data[(int)eSpain.FeverBgHeader] =
									InitSpineObj(spine_data,
												parent_tr,
												"fever_bg_header",
												Vector2.zero,
												false);

								parent_tr = layout_front.GetObjectByName("SpineFront").transform;
								this.spine_data[(int)eSpain.WallOpen] =
									InitSpineObj(spine_data,
												parent_tr,
												"wall_open",
												new Vector2Int(0, 0),
												false);

								this.spine_data[(int)eSpain.FeverMoji1] =
									InitSpineObj(spine_data,
												parent_tr,
												"fever_1p",
												new Vector2Int(0, 0),
												false);

								this.spine_data[(int)eSpain.FeverMoji2] =
									InitSpineObj(spine_data,
												parent_tr,
												"fever_2p",
												new Vector2Int(0, 0),
												false);

								this.CheckLoadComplete();
							}
);
		SingletonMonoBehaviour<SpineDataMgr>.Instance.Load(
							SingletonMonoBehaviour<SaveDataMgr>.Instance.GetLangSpineName("gamestart_bg"),
							delegate(SpineDataMgr.SpineData spine_data)
							{
								Transform parent_tr = layout_bg.GetObjectByName("SpineBack").transform;
								this.spine_data[(int)eSpain.GameBg0] = LayoutSpine.CreateSkeletonGraphic("gamestart_bg", parent_tr, spine_data);
								this.spine_data[(int)eSpain.GameBg0].rectTransform.anchoredPosition = new Vector2Int(0, 0);
								this.spine_data[(int)eSpain.GameBg0].SetAnimeFirstFrame("gamestart_bg");

								// The open-attack animation is visible in every mode except
								// Tokoton.
								bool open_attack_on = SingletonMonoBehaviour<StageMgr>.Instance.PlayMode != StageMgr.ePlayMode.Tokoton;
								this.spine_data[(int)eSpain.GameBgOpenAttack] =
									InitSpineObj(spine_data,
												parent_tr,
												"openattack_in",
												new Vector2Int(0, -400),
												open_attack_on);

								parent_tr = layout_bg.GetObjectByName("SpineBackFiver").transform;
								this.spine_data[(int)eSpain.FeverBg] =
									InitSpineObj(spine_data,
												parent_tr,
												"fever_bg",
												Vector2.zero,
												false);


								this.spine_data[(int)eSpain.FeverBgLight] =
									InitSpineObj(spine_data,
												parent_tr,
												"fever_lightframe",
												Vector2.zero,
												false);


								this.CheckLoadComplete();
							}
);
		SingletonMonoBehaviour<SpineDataMgr>.Instance.Load(
							SingletonMonoBehaviour<SaveDataMgr>.Instance.GetLangSpineName("gamestart"),
							delegate(SpineDataMgr.SpineData spine_data)
							{
								this.spine_data[(int)eSpain.Start]
									= LayoutSpine.CreateSkeletonGraphic("start_anime", layout_front.GetObjectByName("UIEffect").transform, spine_data);
								this.spine_data[(int)eSpain.Start].rectTransform.anchoredPosition = new Vector2Int(0, 0);
								this.spine_data[(int)eSpain.Start].SetAnimeFirstFrame("gamestart");

								this.CheckLoadComplete();
							}
		);

		//==============
		GameObject srint_root_go = SingletonMonoBehaviour<OffScreenSpineMgr>.Instance.CreateSpineRootObj(spine_root);
		srint_root_go.name = "spine_root";
		_chara_spine_root = srint_root_go.transform;

		// オープンアタック用黒幕
		GameObject black_go = new GameObject("オープンアタック用黒幕");
		oa_black_img = black_go.AddComponent<UnityEngine.UI.Image>();
		oa_black_img.transform.SetParent(srint_root_go.transform, false);
		oa_black_img.rectTransform.sizeDelta = new Vector2(1920, 1080);
		oa_black_img.color = new Color(0f, 0f, 0f, 0.5f);
		oa_black_img.enabled = false;

		// Characters start 650 units out from the centre on their own side. StartAnimePlay slides
		// them in by tweening local X to 0.
		int first_x = 650;
		if(SingletonMonoBehaviour<StageMgr>.Instance.PlayMode == StageMgr.ePlayMode.Tokoton)
		{
			first_x = 650;
		}
		SingletonMonoBehaviour<SpineDataMgr>.Instance.Load(
			SingletonMonoBehaviour<StageMgr>.Instance.GetSelectCharaSpineName(StageMgr.Side.P1),
			delegate(SpineDataMgr.SpineData spdata)
			{
				// P1 sits at x = -776, with its height taken from GAME_SPINE_POS_Y for the chosen
				// character; Tokoton uses x = -600 instead.
				Vector3 pos = new Vector3(-776f, (float)Board.GAME_SPINE_POS_Y[SingletonMonoBehaviour<StageMgr>.Instance.Get1PChara()]);
				if(SingletonMonoBehaviour<StageMgr>.Instance.PlayMode == StageMgr.ePlayMode.Tokoton)
				{
					pos.x = -600f;
				}

				LayoutSpine ls = LayoutSpine.CreateSkeltonAnime((int)(StageMgr.Side.P1), "spine", srint_root_go.transform, spdata);
				ls.SetSkin(SingletonMonoBehaviour<SpineDataMgr>.Instance.GetSkinName(SingletonMonoBehaviour<StageMgr>.Instance.getSelectSkinID(StageMgr.Side.P1)));
				ls.SetAnimation("game_wait", true);
				ls.SetPos(pos);
				ls.SetScale(0.8f, 0.8f, 1f);
				ls.gameObject.name = "p1_spine";
				ls.rectTransform.anchoredPosition = new Vector2(-first_x, 0f);
				this.spine_data[(int)eSpain.Chara1] = ls;

				// CheckLoadComplete runs before the extra character is requested, so the match
				// start never waits for extras.
				this.CheckLoadComplete();

				this.LoadExtraCharaSpint(StageMgr.Side.P1, ls.rectTransform, "ex_chara_p1", pos);
			}
		);
		// Tokoton has no P2 character, which is why CheckLoadComplete skips Chara2 in that mode.
		if(SingletonMonoBehaviour<StageMgr>.Instance.PlayMode != StageMgr.ePlayMode.Tokoton)
		{
			SingletonMonoBehaviour<SpineDataMgr>.Instance.Load(
				SingletonMonoBehaviour<StageMgr>.Instance.GetSelectCharaSpineName(StageMgr.Side.P2),
				delegate(SpineDataMgr.SpineData spdata2p)
				{
					Vector3 pos2p = new Vector3(776f, (float)Board.GAME_SPINE_POS_Y[SingletonMonoBehaviour<StageMgr>.Instance.Get2PChara()]);

					LayoutSpine ls = LayoutSpine.CreateSkeltonAnime((int)(StageMgr.Side.P2), "spine", srint_root_go.transform, spdata2p);
					ls.SetSkin(SingletonMonoBehaviour<SpineDataMgr>.Instance.GetSkinName(SingletonMonoBehaviour<StageMgr>.Instance.getSelectSkinID(StageMgr.Side.P2)));
					ls.SetAnimation("game_wait", true);
					ls.SetPos(pos2p);
					ls.SetScale(0.8f, 0.8f, 1f);
					ls.gameObject.name = "p2_spine";
					ls.rectTransform.anchoredPosition = new Vector2(first_x, 0f);
					this.spine_data[(int)eSpain.Chara2] = ls;

					this.CheckLoadComplete();

					this.LoadExtraCharaSpint(StageMgr.Side.P2, ls.rectTransform, "ex_chara_p2", pos2p);
				}
			);
		}

		SingletonMonoBehaviour<SpineDataMgr>.Instance.Load(
			SingletonMonoBehaviour<SaveDataMgr>.Instance.GetLangSpineName("result_win"),
			delegate(SpineDataMgr.SpineData spine_data)
			{
				this.spine_data[(int)eSpain.Win]
					= LayoutSpine.CreateSkeletonGraphic("result_win", layout_front.GetObjectByName("UIEffect").transform, spine_data);
				this.spine_data[(int)eSpain.Win].SetAnimeFirstFrame("result_win");
				this.spine_data[(int)eSpain.Win].gameObject.SetActive(false);

				this.CheckLoadComplete();
			}
		);
		SingletonMonoBehaviour<SpineDataMgr>.Instance.Load(
			SingletonMonoBehaviour<SaveDataMgr>.Instance.GetLangSpineName("result_lose"),
			delegate(SpineDataMgr.SpineData spine_data)
			{
				this.spine_data[(int)eSpain.Lose]
					= LayoutSpine.CreateSkeletonGraphic("result_lose", layout_front.GetObjectByName("UIEffect").transform, spine_data);
				this.spine_data[(int)eSpain.Lose].SetAnimeFirstFrame("result_lose");
				this.spine_data[(int)eSpain.Lose].gameObject.SetActive(false);

				this.CheckLoadComplete();
			}
		);
		SingletonMonoBehaviour<SpineDataMgr>.Instance.Load(
			SingletonMonoBehaviour<SaveDataMgr>.Instance.GetLangSpineName("result_draw"),
			delegate(SpineDataMgr.SpineData spine_data)
			{
				this.spine_data[(int)eSpain.Draw]
					= LayoutSpine.CreateSkeletonGraphic("result_draw", layout_front.GetObjectByName("UIEffect").transform, spine_data);
				// Initial draw position. OnGameover resets it to (0, 0) before the draw animation
				// plays.
				this.spine_data[(int)eSpain.Draw].rectTransform.anchoredPosition = new Vector2Int(960, -540);
				this.spine_data[(int)eSpain.Draw].SetAnimeFirstFrame("result_draw");
				this.spine_data[(int)eSpain.Draw].gameObject.SetActive(false);

				this.CheckLoadComplete();
			}
		);
		SingletonMonoBehaviour<SpineDataMgr>.Instance.Load(
			SingletonMonoBehaviour<SaveDataMgr>.Instance.GetLangSpineName("combo"),
			delegate(SpineDataMgr.SpineData spine_data)
			{
				// The all-clear text sits at the centre in Tokoton mode and at x = -310 or 310 for
				// side 0 or 1 otherwise.
				for(int i = 0; i < (int)StageMgr.Side.Max; i++)
				{
					LayoutSpine comp = LayoutSpine.CreateSkeletonGraphic(string.Format("allclear_{0}p", (i+1)), layout_front.GetObjectByName("ComboEffect").transform, spine_data);
					if(SingletonMonoBehaviour<StageMgr>.Instance.PlayMode == StageMgr.ePlayMode.Tokoton)
					{
						comp.rectTransform.anchoredPosition = new Vector2Int(0, 0);
					}
					else
					{
						comp.rectTransform.anchoredPosition = new Vector2Int(i == 0 ? -310 : 310, 0);
					}
					comp.SetAnimeFirstFrame("combo");
					this.spine_data[(int)eSpain.AllClear1+i] = comp;
				}


				for(int i = 0; i < (int)StageMgr.Side.Max; i++)
				{
					LayoutSpine comp = LayoutSpine.CreateSkeletonGraphic(string.Format("combo_{0}p", (i+1)), layout_front.GetObjectByName("ComboEffect").transform, spine_data);
					// With i = 0 this gives (0, -540) and with i = 1 it gives (-960, -540).
					// PlayComboEffect later overrides the world position on every combo.
					comp.rectTransform.anchoredPosition = new Vector2Int(960 * -1 * i, -540);
					comp.SetAnimeFirstFrame("combo");
					this.spine_data[(int)eSpain.Combo1+i] = comp;
				}

				this.CheckLoadComplete();
			}
		);

		// Continue and game-over are built here without calling CheckLoadComplete; that check
		// skips both slots.
		SingletonMonoBehaviour<SpineDataMgr>.Instance.Load(
			SingletonMonoBehaviour<SaveDataMgr>.Instance.GetLangSpineName("effect_continue"),
			delegate(SpineDataMgr.SpineData spine_data)
			{

				Transform parent_tr = this.layout_continue.GetObjectByName("spine_root").transform;
				this.spine_data[(int)eSpain.Continue] =
					InitSpineObj(spine_data,
								parent_tr,
								"continue",
								new Vector2Int(0, 0),
								false);

				this.spine_data[(int)eSpain.GameOver] =
					InitSpineObj(spine_data,
								parent_tr,
								"gameover",
								new Vector2Int(0, 0),
								false);
			
			}
		);
	}

	/// <summary>
	/// Each required load callback calls this method, and only the call that finds no required slot
	/// null triggers OnPlayLatestInit, so it runs once. Extras, Continue, GameOver and, in Tokoton
	/// mode, Chara2 are not required. In Tokoton the first seven of eight calls hit a null slot and
	/// stop.
	/// </summary>
	private void CheckLoadComplete()
	{
		m_isInitDone = true;
		for(int i = 0; i < spine_data.Length; i++)
		{
			if(i != (int)eSpain.ExtraChara1 && i != (int)eSpain.ExtraChara2)
			{
				if(i == (int)eSpain.Chara2 && SingletonMonoBehaviour<StageMgr>.Instance.PlayMode == StageMgr.ePlayMode.Tokoton)
				{
					continue;
				}
				else if(i == (int)eSpain.Continue || i == (int)eSpain.GameOver)
				{
					continue;
				}
				if(this.spine_data[i] == null)
				{
					m_isInitDone = false;
					break;
				}
			}
		}
		if(m_isInitDone)
		{
			PuzzleBoard.DebugLog(0, "ロード完了");
			this.OnPlayLatestInit();
		}
	}

	//　あらかじめ動作していないといけないものを１度だけ実行する
	protected virtual void OnPlayLatestInit()
	{
		// キャラクターのスパインをスパイン用のレイヤーに移動する
		this._chara_spine_root.SetAsFirstSibling();
		// ボード側の初期化
		_pboard.InitOnPlay();

		// StartPlay lets the next UpdateExec call start the intro coroutine.
		game_step = eStep.StartPlay;
	}


	IEnumerator StartAnimePlay()
	{
		// Set before any yield so UpdateExec does not start a second intro.
		game_step = eStep.StartAnime;

		this.spine_data[(int)eSpain.Start].gameObject.SetActive(true);
		this.spine_data[(int)eSpain.GameBg0].OneShowtAnimation(this.StartBg0AnimeName, 0f, TrackEntryDelegateGameBg);
		this.spine_data[(int)eSpain.GameBgOpenAttack].OneShowtAnimation("openattack_in", 0f, TrackEntryDelegateGameOpenAttack);
		this.spine_data[(int)eSpain.GameBg1].OneShowtAnimation(this.StartBg1AnimeName, 0f, TrackEntryDelegateGameBgHeader);

		// After a 0.2 second delay, both characters slide to local x = 0 together over 1.4
		// seconds. P2 joins only if its slot exists.
		Sequence intro = DOTween.Sequence();
		intro.AppendInterval(0.2f);
		intro.Append(spine_data[(int)eSpain.Chara1].transform.DOLocalMoveX(0f, 1.4f).SetEase(Ease.OutExpo));
		if(spine_data[(int)eSpain.Chara2] != null)
		{
			intro.Join(spine_data[(int)eSpain.Chara2].transform.DOLocalMoveX(0f , 1.4f).SetEase(Ease.OutExpo));
		}
		intro.Play();

		yield return new WaitForSeconds(0.3f);
		// The start animation begins 0.3 seconds in, and its end callback moves the game into
		// Play.
		spine_data[(int)eSpain.Start].OneShowtAnimation("gamestart", 0f, StartSpinePlayEndDelegate);

		SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("jingle_all", "J_GameStart", false, 0, false);
		SingletonMonoBehaviour<SoundMgr>.Instance.PlayVoice(
					(int)eSpain.Chara1,
					SoundMgr.eVoice.GameStart,
					StageMgr.GetSelectCharaIndex(StageMgr.Side.P1));
		if(SingletonMonoBehaviour<StageMgr>.Instance.PlayMode != StageMgr.ePlayMode.Tokoton)
		{
			SingletonMonoBehaviour<SoundMgr>.Instance.PlayVoice(
						(int)eSpain.Chara2,
						SoundMgr.eVoice.GameStart,
						StageMgr.GetSelectCharaIndex(StageMgr.Side.P2));
		}
	}

	public void StartSpinePlayEndDelegate(TrackEntry trackEntry)
	{
		// From the next frame, UpdateExec advances the board.
		game_step = eStep.Play;

		this.spine_data[(int)eSpain.Start].gameObject.SetActive(false);
	}

	public void TrackEntryDelegateGameBg(TrackEntry trackEntry)
	{
		// The intro finishes into its loop animation, and the board is notified that the
		// background intro has ended.
		this.spine_data[(int)eSpain.GameBg0].SetAnimation(this.LoopBg0AnimeName, true);
		this._pboard.OnBgAnimeEnd();
	}

	public void TrackEntryDelegateGameBgHeader(TrackEntry trackEntry)
	{
		SetDispBoardSpinAnimted(true);
	}

	public void TrackEntryDelegateGameOpenAttack(TrackEntry trackEntry)
	{
		this.spine_data[(int)eSpain.GameBgOpenAttack].SetAnimation("openattack_loop", true);
	}

	/// <summary>
	/// true fades the four CanvasGroups to 1 over 0.2 seconds; false snaps them to 0. Tokoton mode
	/// then forces the wall icons, centre frame, attack group and both score groups off regardless
	/// of the argument.
	/// </summary>
	private void SetDispBoardSpinAnimted(bool visible)
	{
		float fade_time = 0.2f;
		layout_board.GetObjectByName("game_frame_center").gameObject.SetActive(visible);
		layout_bg.GetObjectByName("AttackGroup").gameObject.SetActive(visible);
		layout_bg.GetObjectByName("Score1PGroup").gameObject.SetActive(visible);
		layout_bg.GetObjectByName("Score2PGroup").gameObject.SetActive(visible);
		layout_board.GetObjectByName("game_frame_center_cap").gameObject.SetActive(visible);
		layout_bg.GetObjectByName("WallIconGroup").gameObject.SetActive(visible);
		if(visible == true)
		{
			layout_bg.GetObjectByName("UIGroup").gameObject.GetComponent<CanvasGroup>().DOFade(1f, fade_time);
			layout_board.GetObjectByName("game_frame_center").gameObject.GetComponent<CanvasGroup>().DOFade(1f, fade_time);
			layout_board.GetObjectByName("game_frame_center_cap").gameObject.GetComponent<CanvasGroup>().DOFade(1f, fade_time);
			layout_bg.GetObjectByName("WallIconGroup").gameObject.GetComponent<CanvasGroup>().DOFade(1f, fade_time);
		}
		else
		{
			layout_bg.GetObjectByName("UIGroup").gameObject.GetComponent<CanvasGroup>().alpha = 0f;
			layout_board.GetObjectByName("game_frame_center").gameObject.GetComponent<CanvasGroup>().alpha = 0f;
			layout_board.GetObjectByName("game_frame_center_cap").gameObject.GetComponent<CanvasGroup>().alpha = 0f;
			layout_bg.GetObjectByName("WallIconGroup").gameObject.GetComponent<CanvasGroup>().alpha = 0f;
		}

		if(SingletonMonoBehaviour<StageMgr>.Instance.PlayMode == StageMgr.ePlayMode.Tokoton)
		{
			layout_bg.GetObjectByName("WallIconGroup").gameObject.SetActive(false);
			layout_board.GetObjectByName("game_frame_center_cap").gameObject.SetActive(false);
			layout_board.GetObjectByName("game_frame_center").gameObject.SetActive(false);
			layout_bg.GetObjectByName("AttackGroup").gameObject.SetActive(false);
			layout_bg.GetObjectByName("Score2PGroup").gameObject.SetActive(false);
			layout_bg.GetObjectByName("Score1PGroup").gameObject.SetActive(false);

		}
	}


	/// <summary>
	/// 操作キャラのアニメーションを切り替える（一回きり）
	/// </summary>
	public void SetCharaSpineAnime(int pos, string act_name, string loop_name)
	{
		// pos is a side index, 0 or 1, matching Chara1 and Chara2. A null or empty loop_name falls
		// back to the current animation, so the action plays once and returns to whatever was
		// looping. The extra character mirrors the call.
		if(this.spine_data[pos] == null)
		{
			return;
		}

		if (String.IsNullOrEmpty(loop_name) &&
			!String.IsNullOrEmpty(this.spine_data[pos].NowAnimeName))
		{
			loop_name = this.spine_data[pos].NowAnimeName;
		}

		this.spine_data[pos].SetGameEffectAnime(act_name, loop_name);
		if(this.spine_data[(int)eSpain.ExtraChara1 + pos] != null)
		{
			this.spine_data[(int)eSpain.ExtraChara1 + pos].SetGameEffectAnime(act_name, loop_name);
		}
	}

	/// <summary>
	/// Plays the action once on the side's character and on its extra character when one exists.
	/// </summary>
	protected void SetContinueCharaAnime(int pos, string act_name)
	{
		this.spine_data[pos].OneShowtAnimation(act_name);
		if(this.spine_data[(int)eSpain.ExtraChara1 + pos] != null)
		{
			this.spine_data[(int)eSpain.ExtraChara1 + pos].OneShowtAnimation(act_name);
		}
	}


	/// <summary>
	/// Acts only when the loop actually changes, so repeated calls with the same name do nothing.
	/// The pinch voice plays only when switching into game_pinch.
	/// </summary>
	public void SetCharaSpineWaitAnime(int side, string loop_name)
	{
		if(this.spine_data[side] == null)
		{
			return;
		}
		//　起動状態を更新
		if (this.spine_data[side].NowAnimeName != loop_name)
		{
			if(loop_name == "game_pinch")
			{
				SingletonMonoBehaviour<SoundMgr>.Instance.PlayVoice(
							side,
							SoundMgr.eVoice.Pinchi,
							StageMgr.GetSelectCharaIndex((StageMgr.Side)(side)));
			}

			this.spine_data[side].SetAnimation(loop_name, true);
			if(this.spine_data[(int)eSpain.ExtraChara1 + side] != null)
			{
				this.spine_data[(int)eSpain.ExtraChara1 + side].SetAnimation(loop_name, true);
			}
		}
	}

	//　勝敗アニメーション
	public void SetGameOver(int win, int lose)
	{
		// Equal indices mean a draw, and both characters look sad. Otherwise win and lose are side
		// indices into spine_data, and null slots are skipped.
		if (win == lose)
		{
			this.spine_data[(int)StageMgr.Side.P1].SetAnimation("adv_sad", true);
			if(this.spine_data[(int)StageMgr.Side.P2] != null)
			{
				this.spine_data[(int)StageMgr.Side.P2].SetAnimation("adv_sad", true);
			}
		}
		else
		{
			if(this.spine_data[win] != null)
			{
				this.spine_data[win].SetAnimation("adv_happy", true);
			}
			if(this.spine_data[lose] != null)
			{
				this.spine_data[lose].SetAnimation("adv_sad", true);
			}
		}
	}

	private void SetupLoseLineImage(Image _line_image, int side)
	{
		// 解像度設定し、反映したらレイアウトしなおす.
		_line_image.rectTransform.sizeDelta = new Vector2(988, 1200);
		// Both lines are 988x1200. P1's is mirrored horizontally with scale x = -1 and anchored at
		// x = 986, P2's at x = 932. Both start hidden and ignore raycasts.
		if (side == (int)StageMgr.Side.P1)
		{
			_line_image.rectTransform.anchoredPosition = new Vector2(986, 600);
			_line_image.rectTransform.localScale = new Vector3(-1, 1, 1);	// 反転させる
		}
		else
		{
			_line_image.rectTransform.anchoredPosition = new Vector2(932, 600);
		}
		_line_image.enabled = false;
		_line_image.raycastTarget = false;
	}

	/// <summary>
	/// アタックエフェクトを表示させる
	/// </summary>
	public void PlayAttackEffect(int dest_side, DropPieceMgr.BlockColor color, int start_cell_id, int vanish_num, int combo_num)
	{
		// No effect is shown in Tokoton mode, for cat blocks, or for a combo_num below 2.
		if(SingletonMonoBehaviour<StageMgr>.Instance.PlayMode == StageMgr.ePlayMode.Tokoton)
		{
			return;
		}

		if(color == DropPieceMgr.BlockColor.Cat)
		{
			return;
		}
		if(combo_num < 2)
		{
			return;
		}

		// The effect flies from the vanished cell to the destination side's attack label. On
		// arrival its callback passes the count to PuzzleBoard.UpdateAttackUI with the same
		// combo_num.
		int attack_idx = (int)color + dest_side * 7;
		this._attack_effect_list[attack_idx].SetEffect(
			color,
			this.layout_bg.GetObjectByLabel(string.Format("p{0}_attack_moji", dest_side+1)).transform.position,
			this._pboard.GetCellObj(start_cell_id).transform.position,
			vanish_num,
			(int vnum) => {
				this._pboard.UpdateAttackUI(dest_side, vnum, combo_num);
			}
		);
	}

	public bool IsPlayAttackEffect(int side)
	{
		// base_num is floor(14 * 0.5) = 7. For side P1 this checks modules 7–13, the half
		// PlayAttackEffect uses for dest_side 1; for any other side it checks modules 0–6.
		int base_num = Mathf.FloorToInt(this._attack_effect_list.Length * 0.5f);
		int start = side == (int)StageMgr.Side.P1 ? base_num : 0;
		int end = side == (int)StageMgr.Side.P1 ? this._attack_effect_list.Length : base_num;
		for(int i = start; i < end; i++)
		{
			if(this._attack_effect_list[i].IsPlaying())
			{
				return true;
			}
		}
		return false;
	}

	public void ShowConfetto(int side)
	{
		Sprite[] sprite_array = new Sprite[]
		{
			SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite("result_confetti_1"),
			SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite("result_confetti_2"),
			SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite("result_confetti_3"),
			SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite("result_confetti_4"),
			SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite("result_confetti_5"),
		};

		// P1's half spans x = -960 to -160 in steps of 200, five columns; P2's half spans 0 to
		// 800. With five sprites that makes 25 pieces, each starting at a height between 700 and
		// 720.
		int start_x = -960;
		int end_x = 0;
		int add_x = 200;
		if(side == (int)StageMgr.Side.P2)
		{
			start_x = 0;
			end_x = 960;
		}

		// Earlier confetti is destroyed before the new list is built, so calls do not pile up
		// pieces.
		this.DestroyConfetto();
		this.confetto_list = new List<Confetto>();
		for(int j = 0; j < sprite_array.Length; j++)
		{
			for(int i = start_x; i < end_x; i += add_x)
			{
				GameObject go = new GameObject(string.Format("Confetto{0}", j));
				go.transform.SetParent(this.layout_front.GetObjectByName("UIEffect").transform, false);
				Confetto confetto = go.AddComponent<Confetto>();
				confetto.Init(sprite_array[j], new Vector3(i, 700 + (20f * Random.value), 0f));
				this.confetto_list.Add(confetto);
			}
		}
	}
	void DestroyConfetto()
	{
		// Destroys every piece's GameObject and drops the list; calling it with no confetti does
		// nothing.
		if(this.confetto_list != null)
		{
			foreach(Confetto source in this.confetto_list)
			{
				GameObject.Destroy(source.gameObject);
			}
			this.confetto_list = null;
		}
	}

	protected virtual void PauseProc(PauseAndResultUI.ePauseResult ret)
	{
		// Cance resumes play. Exit hides the menu and goes to Title. Any other result leaves the
		// pause open.
		switch(ret)
		{
		case PauseAndResultUI.ePauseResult.Cance:
			this.pause_flag = false;
			this._pause_and_result_ui.DispPause(false, 0);
			break;
		case PauseAndResultUI.ePauseResult.Exit:
			this._pause_and_result_ui.DispPause(false, 0);
			GameMgr.Instance.ChangeScene(GameDefine.eScene.Title, GameMgr.eFade.ImageFade);
			break;
		}
	}

	protected  virtual void ExitProc(PauseAndResultUI.eEndResult ret)
	{
		// CharaSele opens character select, and Replay reloads Puzzle. Title ends play through
		// Apm3Module and loads the Logo scene. None, returned on most frames while the menu is
		// open, does nothing.
		switch(ret)
		{
		case PauseAndResultUI.eEndResult.CharaSele:
			GameMgr.Instance.ChangeScene(GameDefine.eScene.CharaSelect, GameMgr.eFade.ImageFade);
			break;
		case PauseAndResultUI.eEndResult.Replay:
			GameMgr.Instance.ChangeScene(GameDefine.eScene.Puzzle, GameMgr.eFade.ImageFade);
			break;
		case PauseAndResultUI.eEndResult.Title:
			SingletonMonoBehaviour<Apm3Module>.Instance.EndPlay(true);
			GameMgr.Instance.ChangeScene(GameDefine.eScene.Logo, GameMgr.eFade.ImageFade);
			break;
		}
	}


	public void PlayComboEffect(int side, int combo_num, Vector3 disp_postion, bool all_clear)
	{
		if(all_clear)
		{
			this.PlayAllVanishEffect(side, disp_postion);
		}

		// The skin name carries the side and the combo count as given, for example combo_2p_3 for
		// side 1 with 3 chains.
		this.spine_data[(int)eSpain.Combo1+side].SetSkin(string.Format("combo_{0}p_{1}", (side+1), combo_num));
		this.spine_data[(int)eSpain.Combo1+side].transform.position = disp_postion;
		this.spine_data[(int)eSpain.Combo1+side].OneShowtAnimation("combo");
		SetComboSpineAnime(side, combo_num);

		// The chain sound index is combo_num - 1, capped at the last entry of SE_GAME_BLOCK_RENSA.
		// Combo 1 uses entry 0, and any count past the table's end reuses the last sound.
		combo_num -= 1;
		if(combo_num > GameDefine.SE_GAME_BLOCK_RENSA.Length-1)
		{
			combo_num = GameDefine.SE_GAME_BLOCK_RENSA.Length-1;
		}

		SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE(
			"se_all",
			GameDefine.SE_GAME_BLOCK_RENSA[combo_num],
			false,
			0.4f,
			false
		);
	}


	public void PlayAllVanishEffect(int side, Vector3 disp_postion)
	{
		PuzzleBoard.DebugLog(side, "全消しエフェクト");

		// The all-clear skeleton uses its default skin and plays once with the all-clear jingle.
		this.spine_data[(int)eSpain.AllClear1+side].SetSkin("default");

		this.spine_data[(int)eSpain.AllClear1+side].OneShowtAnimation("allclear");

		SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE(
			"jingle_all", "J_AllClear");
	}



	public void SetAttackNum(int side, int val)
	{
		// Values are capped at 9,999,999, the largest seven-digit number; lower values pass
		// through unchanged.
		if(val > 9999999)
		{
			val = 9999999;
		}

		this._attack_num[side].SetNum(val, null);
	}


	public void SetScore(int side, int val)
	{
		// Same seven-digit cap as SetAttackNum.
		if(val > 9999999)
		{
			val = 9999999;
		}
		this._score_num[side].SetNum(val, null);
	}

	private void SetComboSpineAnime(int side_index, int combo_num)
	{
		// Combos 1 to 8 map to game_1 through game_8, and anything above 8 uses game_8. Counts
		// below 1 leave anime empty, so no animation or voice plays.
		string anime = "";
		switch(combo_num)
		{
		case 1:	anime = "game_1";	break;
		case 2:	anime = "game_2";	break;
		case 3:	anime = "game_3";	break;
		case 4:	anime = "game_4";	break;
		case 5:	anime = "game_5";	break;
		case 6:	anime = "game_6";	break;
		case 7:	anime = "game_7";	break;
		case 8:	anime = "game_8";	break;
		}

		if(combo_num > 8)
		{
			anime = "game_8";
		}

		if(!String.IsNullOrEmpty(anime))
		{
			SetCharaSpineAnime(side_index, anime, null);
			// The voice value is 3 + combo_num, and anything above 11 becomes Rensa_8. Combo 8
			// gives 11 and is kept; combo 9 gives 12 and becomes Rensa_8.
			SoundMgr.eVoice voice_num = (SoundMgr.eVoice)(3 + combo_num);

			if((int)voice_num > 11)
			{
				voice_num = SoundMgr.eVoice.Rensa_8;
			}
			SingletonMonoBehaviour<SoundMgr>.Instance.PlayVoice(
				side_index,
				voice_num,
				StageMgr.GetSelectCharaIndex((StageMgr.Side)(side_index)));
		}
	}

	public void SetWallOpenSpinePlay(bool is_open)
	{
		// Closing plays the wall end animation with a reset queued after it, returns both fever
		// backgrounds to their first frame and hides them, resets the light frame, and hides the
		// dim overlay.
		if(!is_open)
		{
			this.spine_data[(int)eSpain.WallOpen].StdSetAnimation("wall_open_end", false);
			this.spine_data[(int)eSpain.WallOpen].AddResetAnime();
			this.spine_data[(int)eSpain.FeverBgHeader].SetAnimeFirstFrame("fever_bg_header");
			this.spine_data[(int)eSpain.FeverBgHeader].gameObject.SetActive(false);
			this.spine_data[(int)eSpain.FeverBg].SetAnimeFirstFrame("fever_bg");
			this.spine_data[(int)eSpain.FeverBg].gameObject.SetActive(false);
			this.spine_data[(int)eSpain.FeverBgLight].ResetAnime();


			this.oa_black_img.enabled = false;
		}
		else
		{
			this.spine_data[(int)eSpain.WallOpen].gameObject.SetActive(true);
			this.spine_data[(int)eSpain.WallOpen].OneShowtAnimation("wall_open");
			this.spine_data[(int)eSpain.FeverBgHeader].gameObject.SetActive(true);
			this.spine_data[(int)eSpain.FeverBgHeader].OneShowtAnimation("fever_bg_header");
			this.spine_data[(int)eSpain.FeverBg].gameObject.SetActive(true);
			this.spine_data[(int)eSpain.FeverBg].OneShowtAnimation("fever_bg");
			this.spine_data[(int)eSpain.FeverBgLight].gameObject.SetActive(true);
			this.spine_data[(int)eSpain.FeverBgLight].SetFreeze(false);
			this.spine_data[(int)eSpain.FeverBgLight].SetAnimation("fever_lightframe", true);

			// The overlay moves to the last sibling position so it draws above the characters
			// while the wall is open.
			this.oa_black_img.transform.SetAsLastSibling();
			this.oa_black_img.enabled = true;
		}
	}

	public void SetWallCountDisp(int side, int now_num)
	{
		string[,] table = new string[,]
		{
			{"p1_wall_icon_1", "p1_wall_icon_0"},
			{"p2_wall_icon_1", "p2_wall_icon_0"},
		};

		// The second icon shows at a count of 2 or more, and the first at 1 or more. With now_num
		// = 1 only the first icon shows; with 0 both are hidden.
		layout_bg.GetObjectByLabel(table[side ,0]).gameObject.SetActive(1 < now_num);
		layout_bg.GetObjectByLabel(table[side ,1]).gameObject.SetActive(0 < now_num);
	}

	public IEnumerator OpenWallEffect(int open_side)
	{
		// While this flag is set, UpdateExec returns early, so this coroutine calls
		// CenterWall.UpdateSelf itself each frame until IsMoveEnd reports done. The flag clears
		// one frame after the move finishes.
		this.wall_open_effect_play = true;
		this.SetWallOpenSpinePlay(true);

		yield return new WaitForSeconds(0.3f);

		this._center_wall.Move(open_side, 1);
		while(true)
		{
			if(this._center_wall.IsMoveEnd())
			{
				break;
			}
			this._center_wall.UpdateSelf();
			yield return null;
		}

		yield return null;
		this.wall_open_effect_play = false;
	}

	public void SetFeverBg(int side = -1)
	{
		// A negative side is stored and re-centres the overlay. For side 0 or 1, the call does
		// nothing when that side's fever text is already active; otherwise the overlay shifts 960
		// units right for side 0 or left for side 1.
		if(side < 0)
		{
			onece_fever_bg_idx = side;
			this.oa_black_img.rectTransform.anchoredPosition = Vector2.zero;
		}
		else
		{
			if(this.onece_fever_idx == side)
			{
				return;
			}

			float[] x_pos_tbl =
			{
				960,
				-960
			};

			this.oa_black_img.rectTransform.anchoredPosition = new Vector2(x_pos_tbl[side], 0f);
		}
	}

	public void SetFeverEffrect(int side)
	{
		int table_num = (int)eSpain.FeverMoji1 + side;
		// Ignored while the same side's fever is already active. Otherwise it records the side,
		// plays the intro once with its loop queued, unfreezes the skeleton and plays the fever
		// sound.
		if(this.onece_fever_idx == side)
		{
			return;
		}

		this.onece_fever_idx = side;
		this.spine_data[table_num].gameObject.SetActive(true);
		this.spine_data[table_num].StdSetAnimation(string.Format("fever_{0}p", side+1), false);
		this.spine_data[table_num].StdAddAnimation(string.Format("fever_{0}p_loop", side+1), true);
		this.spine_data[table_num].SetFreeze(false);
		SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("se_all", "Ui_Fever");
	}
	public void EndFeverEffrect(int side, bool force=false)
	{
		// Acts only for the side recorded by SetFeverEffrect unless force is set. It clears the
		// record, plays the end animation, and queues a reset.
		if(this.onece_fever_idx == side || force)
		{
			this.onece_fever_idx = -1;
			int table_num = (int)eSpain.FeverMoji1 + side;
			this.spine_data[table_num].SetAnimation(string.Format("fever_{0}p_end", side+1), false);
			this.spine_data[table_num].AddResetAnime();
		}
	}

	//　オープンアタックの演出などを消す
	public void UnshowOpenAttackUI()
	{
		// After the first call the open-attack out animation and fades are not repeated.
		if(!ones_openattack_out)
		{
			return;
		}

		this.spine_data[(int)eSpain.GameBgOpenAttack].OneShowtAnimation("openattack_out");
		this.layout_bg.GetObjectByName("openattack_frame").image.DOFade(0, 0.5f);
		this.layout_bg.GetObjectByName("push").image.DOFade(0, 0.5f);

		ones_openattack_out = false;
	}


	protected void InitVSCountUI(bool is_host, int conv_wins)
	{
		// The first CanPlayCount icons show as lives and the rest as crossed-out. With a count of
		// 2, icons 0 and 1 show lives and icon 2 is crossed out.
		this.life_x_icon_array = new Image[3];
		this.life_icon_array = new Image[3];

		for(int i = 0; i < 3; i++)
		{
			this.life_icon_array[i] = layout_front.GetObjectByLabel(string.Format("life_{0}", i)).image;
			this.life_x_icon_array[i] = layout_front.GetObjectByLabel(string.Format("life_x_{0}", i)).image;
		}
		for(int i = 0; i < this.life_icon_array.Length; i++)
		{
			life_icon_array[i].enabled = (i < SingletonMonoBehaviour<OnlineVSModule>.Instance.CanPlayCount);
			life_x_icon_array[i].enabled = !life_icon_array[i].enabled;
		}

		// The host side sits at (-785, -237) and the other side is mirrored to x = 785. Any wins
		// raise it to y = -162, and the Toko character overrides the height to y = 70.
		Vector2 pos = new Vector2(-785, -237);
		if(!is_host)
		{
			pos.x *= -1f;
		}

		if(conv_wins > 0)
		{
			pos.y = -162f;
		}

		int chara_num = SingletonMonoBehaviour<StageMgr>.Instance.Get1PChara();
		if(!is_host)
		{
			chara_num = SingletonMonoBehaviour<StageMgr>.Instance.Get2PChara();
		}
		if(chara_num == (int)StageMgr.eChara.Toko)
		{
			pos.y = 70f;
		}

		this.layout_front.GetObjectByName("VSLifeGroup").image.rectTransform.anchoredPosition = pos;
	}

	protected void InitVSName()
	{
		// Both labels start hidden and empty. Text scales between 10 and 25 to fit 312x35 and gets
		// an outline in the parsed colour. P1 is left-aligned at x = -784 and P2 right-aligned at
		// x = 784.
		this.vs_name_text_array = new Text[2];
		this.vs_name_text_array[(int)StageMgr.Side.P1]		= this.layout_front.GetObjectByLabel("vs_1p_name").gameObject.GetComponent<Text>();
		this.vs_name_text_array[(int)StageMgr.Side.P2]		= this.layout_front.GetObjectByLabel("vs_2p_name").gameObject.GetComponent<Text>();

		this.vs_name_text_array[(int)StageMgr.Side.P1].enabled = false;
		this.vs_name_text_array[(int)StageMgr.Side.P2].enabled = false;

		for(int i = 0; i < (int)StageMgr.Side.Max; i++)
		{
			this.vs_name_text_array[i].fontSize = 20;
			this.vs_name_text_array[i].resizeTextForBestFit = true;
			this.vs_name_text_array[i].resizeTextMinSize = 10;
			this.vs_name_text_array[i].resizeTextMaxSize = 25;
			this.vs_name_text_array[i].horizontalOverflow = HorizontalWrapMode.Wrap;
			this.vs_name_text_array[i].verticalOverflow = VerticalWrapMode.Truncate;
			this.vs_name_text_array[i].rectTransform.sizeDelta = new Vector2(312f, 35f);
			this.vs_name_text_array[i].text = "";
			this.vs_name_text_array[i].color = Color.white;
			this.vs_name_text_array[i].font = Resources.Load("mplus-2c-bold") as Font;

			Outline outline = vs_name_text_array[i].gameObject.AddComponent<Outline>();
			Color outline_col;
			if(ColorUtility.TryParseHtmlString("#5F6C8A", out outline_col) == true)
			{
				outline.effectColor = outline_col;
			}

			if(i == (int)(StageMgr.Side.P1))
			{
				this.vs_name_text_array[i].alignment = TextAnchor.MiddleLeft;
				this.vs_name_text_array[i].rectTransform.anchoredPosition = new Vector2(-784, -335f);
			}
			else
			{
				this.vs_name_text_array[i].alignment = TextAnchor.MiddleRight;
				this.vs_name_text_array[i].rectTransform.anchoredPosition = new Vector2(784, -335);
			}
		}
	}

	protected void SetVSName(string p1name, string p2name)
	{
		// Writes both names and makes both labels visible; empty names still enable the labels.
		this.vs_name_text_array[(int)StageMgr.Side.P1].text = p1name;
		this.vs_name_text_array[(int)StageMgr.Side.P2].text = p2name;

		this.vs_name_text_array[(int)StageMgr.Side.P1].enabled = true;
		this.vs_name_text_array[(int)StageMgr.Side.P2].enabled = true;
	}

	protected void SetVSnamePos(bool is_host)
	{
		// The host moves P2's label down to y = -444; otherwise P1's label moves. x is kept.
		int host_num = (is_host ? (int)StageMgr.Side.P2 : (int)StageMgr.Side.P1);
		this.vs_name_text_array[host_num].rectTransform.anchoredPosition
		=
			new Vector2(this.vs_name_text_array[host_num].rectTransform.anchoredPosition.x,
						-444);
	}

	protected void SetConvWinNum(int win_num, bool visible, bool p1_pos, bool down_pos_flag=false)
	{
		string key_1 = "ConvWinGroup" + (p1_pos ? "P1" : "P2");
		string key_2 = "conv_win_num_" + (p1_pos ? "p1" : "p2");
		// The group shows only when visible is true and win_num is above 0; the number is updated
		// either way at half scale.
		this.layout_front.GetObjectByName(key_1).gameObject.SetActive(visible && (win_num > 0));
		this.layout_front.GetObjectByLabel(key_2).SetNum(win_num, null);
		this.layout_front.GetObjectByLabel(key_2).image.rectTransform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		this.layout_front.GetObjectByLabel(key_2).image.rectTransform.anchoredPosition = new Vector2(100f, 7f);

		float base_y = -292f;
		if(down_pos_flag)
		{
			base_y = -397f;
		}

		// P1's group sits at x = -870. P2's sits at 760, or 813 when win_num is a single digit.
		// Height is -292, or -397 when down_pos_flag is set.
		Vector2 disp_pos = new Vector2(-870, base_y);
		if(!p1_pos)
		{
			disp_pos = new Vector2(760f, base_y);
			if(win_num < 10)
			{
				disp_pos = new Vector2(813f, base_y);
			}
		}

		int chara_num = SingletonMonoBehaviour<StageMgr>.Instance.Get1PChara();
		if(!p1_pos)
		{
			chara_num = SingletonMonoBehaviour<StageMgr>.Instance.Get2PChara();
		}
		// For the Toko character the height becomes -55, unless down_pos_flag already asked for
		// the lower position.
		if(chara_num == (int)StageMgr.eChara.Toko && down_pos_flag == false)
		{
			disp_pos.y = -55f;
		}
		this.layout_front.GetObjectByName(key_1).image.rectTransform.anchoredPosition = disp_pos;
	}


}
