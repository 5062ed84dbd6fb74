/*
 * Drives a cabinet operator menu with two modes: a row of six items moved through with the lever
 * and buttons, and a detail screen for the chosen item. Init locates the UI by hierarchy path and
 * creates the pad, and must run before UpdateSelf. Each frame UpdateSelf samples the cabinet
 * switches into a PadData and sends input to the menu, or to the chosen item's handler while the
 * detail group is active. Opening an item runs its Init handler, which fills the shared title and
 * instruction texts and may touch SaveDataMgr, the ApmDll bookkeeping and backup data, or request
 * an application quit through Apm3Module.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ゲーム本体（テストモード）制御
/// </summary>
public class Apm3GameTestMode : MonoBehaviour
{
	#region メニュー選択肢宣言
	/// <summary>
	/// The order here is the button index, the detail index and the switch order, and ToString of
	/// each value builds the hierarchy names in Init, so renaming a value means renaming its UI
	/// objects; EXIT must stay last because the menu size is derived from it.
	/// </summary>
	public enum eMenu
	{
		BookKeeping,   // 稼働状況
		GameSetting,   // ゲーム設定
		SoundSetting,  // サウンド設定
		BackupClear,   // バックアップデータ削除
		GotoSubSystem, // サブシステムテストモードへ
		EXIT,          // 終了
	}
	#endregion

	Button[]		button_array;               // ボタン配列
	Image 			cursor_img;                 // カーソル画像
	GameObject[]	menu_detail_array;          // メニュー項目内容
	/// <summary>
	/// Overwritten in Init, so this starting value has no effect once Init has run.
	/// </summary>
	int				select_menu_index = 5;		// メニュー選択番号

	GameObject		_detail_group;				// 詳細画面グループ
	Text			_detail_title_text;			// 詳細画面タイトルテキスト
	Text			_detail_disc_text;			// 詳細画面操作説明テキスト

	PadData			_test_mode_pad;             // テストモード用パッド

	float			wait_timer;					// 詳細入力待ちタイマー

	// 顧客稼働状況表示用テキスト
	Text _bookkeeping_text = null;
	
	// ゲーム設定画面配列
	Apm3GameTestSelectMenuUI[] _game_setting_ui_array = null;
	/// <summary>
	/// Row index in the game setting screen, 0 to 3: speed, attack interval, restore defaults, then
	/// save and return.
	/// </summary>
	int game_difficulty_category = 0;

	// サウンド設定スライダー
	Slider _master_vol_slider = null;
	Text _sound_volume_text = null;

	// バックアップデータ削除 Button
	Button[] clear_backup_btn = new Button[2];
	/// <summary>
	/// 0 selects Yes, 1 selects No, and -1 marks that the clear has already been done.
	/// </summary>
	int clear_select_index = 1;

	// バックアップデータ削除 Image
	Image backup_clear_cursot_img = null;

	//------------------------------------------
	// 初期化
	public void Init()
	{
		// EXIT is the last value, so the count is 5 + 1 = 6.
		int cnt = (int)eMenu.EXIT + 1;
		button_array = new Button[cnt];
		menu_detail_array = new GameObject[cnt];

		for( int i = 0; i < cnt; i++ ) {
			eMenu num = (eMenu)i;
			// For example, BookKeeping looks for "Panel/BtnGroup/BookKeepingButton"; a missing
			// object makes Find return null and the .gameObject access throws.
			button_array[i] = transform.Find("Panel/BtnGroup/" + num.ToString() + "Button").gameObject.GetComponent<Button>();
			menu_detail_array[i] = transform.Find("Panel/DetailGroup/" + num.ToString()).gameObject;
			menu_detail_array[i].SetActive( false );        // 詳細画面は一度非表示にする
		}

		cursor_img = transform.Find("Panel/BtnGroup/CursorImage").gameObject.GetComponent<Image>();
		
		_detail_group = transform.Find("Panel/DetailGroup").gameObject;
		_detail_group.SetActive( false );						// 詳細画面は一度非表示にする
		_detail_title_text = transform.Find("Panel/DetailGroup/DetailTitleText").gameObject.GetComponent<Text>();
		_detail_disc_text = transform.Find("Panel/DetailGroup/ControllDiscText").gameObject.GetComponent<Text>();

		// Combined with the zero step on the next line, this leaves the cursor on EXIT (index 5)
		// and moves the cursor image onto that button.
		select_menu_index = (int)eMenu.EXIT;
		SetMenuCursorIDX( 0 );
		_test_mode_pad = new PadData();
		
	}

	//------------------------------------------
	// 更新
	public void UpdateSelf()
	{
		UpdatePad();
		
		// Whether the detail group is active is the only mode flag; DispSelectMenuDetail switches
		// it on and off.
		if( _detail_group.activeSelf ) {
			// カーソルがすでにメニュー上にある
			MenuDetailUpdate();
		} else {
			UpdateMenu();
		}
	}

	//------------------------------------------
	/// <summary>
	/// テストモードパッドの更新
	/// </summary>
	private void UpdatePad()
	{
		// Runs first in UpdateSelf, so every handler in the same frame reads the switch states
		// sampled here; the analog inputs and unused buttons are fed as zero or false.
		_test_mode_pad.UpdatePad(	0.0f, 0.0f, 0.0f, 0.0f,			// アナログ
									ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Up ),				// 上
									ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Right ),			// 右
									ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Down ),				// 下
									ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Left ),				// 左
									false,															// ダミー 左十字
									false,															// ダミー 右十字
									ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Push01 ),			// ボタン01
									ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Push02 ),			// ボタン02
									false,															// ダミー ボタン03
									false,															// ダミー ボタン04
									ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Test ),				// テストボタン
									ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Service ) );		// サービスボタン
	}
	
	//------------------------------------------
	/// <summary>
	/// 顧客設定メニュー更新処理
	/// </summary>
	private void UpdateMenu()
	{
		// カーソル移動
		if( _test_mode_pad.GetKeyDown( PadData.eBtn.Right ) ||
			_test_mode_pad.GetKeyDown( PadData.eBtn.Minus ) ) {    // サービスボタン入力
			// 右に移動
			SetMenuCursorIDX( +1 );
			// Returning here keeps a move and a confirm from both acting in the same frame.
			return;
		} else if( _test_mode_pad.GetKeyDown( PadData.eBtn.Left ) ) {
			// 左に移動
			SetMenuCursorIDX( -1 );
			return;
		}

		// 決定ボタン
		if( _test_mode_pad.GetKeyDown( PadData.eBtn.Y ) ||      // テストボタン入力
			_test_mode_pad.GetKeyDown( PadData.eBtn.Plus ) ) {  // ボタン１入力
			// Opens the detail of whichever item the cursor is on.
			DispSelectMenuDetail( select_menu_index );
		}
	}

	//------------------------------------------
	// カーソル移動処理
	void SetMenuCursorIDX( int add )
	{
		select_menu_index += add;
		
		// Wraps around: from EXIT (5), +1 gives 6, which becomes 0; from 0, -1 gives -1, which
		// becomes 5 below.
		if( select_menu_index > (int)eMenu.EXIT ) {
			select_menu_index = 0;
		}

		if( select_menu_index < 0 ) {
			select_menu_index = (int)eMenu.EXIT;
		}
		
		// The cursor image and the buttons both sit under Panel/BtnGroup, so copying the anchored
		// position puts the cursor on the button.
		var pos = button_array[select_menu_index].image.rectTransform.anchoredPosition;
		cursor_img.rectTransform.anchoredPosition = pos;
	}
	
	//------------------------------------------
	/// <summary>
	/// 選ばれた項目の初期化処理
	/// </summary>
	private void DispSelectMenuDetail( int menu_index )
	{
		
		// いったん全ての選択項目を非表示する
		for( int i = 0; i < menu_detail_array.Length; i++ ) {
			// With menu_index -1 no entry matches, so every detail page is hidden.
			menu_detail_array[i].SetActive( i == menu_index );
		}
		// Passing -1 hides the whole group, so the next UpdateSelf goes back to UpdateMenu; the
		// handlers use this to return to the menu.
		_detail_group.SetActive( menu_index >= 0 );

		MenuDetailInit();
	}
	//------------------------------------------
	/// <summary>
	/// 選ばれた項目の初期化
	/// </summary>
	private void MenuDetailInit()
	{
		// 詳細初期化後は、少し詳細入力を受け付けないタイミングを作る
		wait_timer = 0.5f;
		
		// メニュー項目ごとの初期化処理
		switch( ( eMenu )select_menu_index ) {
		// Each case runs the Init handler of the item that matches select_menu_index.
		case eMenu.BookKeeping:
			BookKeepingInit();
			break;

		case eMenu.GameSetting:
			GameSettingInit();
			break;

		case eMenu.SoundSetting:
			SoundSettingInit();
			break;

		case eMenu.BackupClear:
			BackupClearInit();
			break;

		case eMenu.GotoSubSystem:
			GotoSubSystemInit();
			break;

		case eMenu.EXIT:
			EXITInit();
			break;
		}
	}
	//------------------------------------------
	/// <summary>
	/// 選択されたメニュー詳細の更新処理
	/// </summary>
	private void MenuDetailUpdate()
	{
		// 共通詳細内容更新処理
		wait_timer -= Time.deltaTime;
		// While the 0.5 second wait set in MenuDetailInit is running, no detail handler sees
		// input; at 60 fps that is about 30 frames.
		if( wait_timer > 0.0f ) {
			// 少し待つ
			return;
		}

		// メニュー項目ごとの
		switch( ( eMenu )select_menu_index ) {
		case eMenu.BookKeeping:
			BookKeepingUpdate();
			break;

		case eMenu.GameSetting:
			GameSettingUpdate();
			break;

		case eMenu.SoundSetting:
			SoundSettingUpdate();
			break;

		case eMenu.BackupClear:
			BackupClearUpdate();
			break;

		case eMenu.GotoSubSystem:
			GotoSubSystemUpdate();
			break;

		case eMenu.EXIT:
			EXITUpdate();
			break;
		}

		// Backup clear and game setting use confirm for their own choices and return by
		// themselves; every other item returns to the menu here on button 1 or the test button,
		// after its own handler has run in the same frame.
		if( select_menu_index != (int)eMenu.BackupClear &&
		    select_menu_index != (int)eMenu.GameSetting ) {
			if( _test_mode_pad.GetKeyDown( PadData.eBtn.Plus ) ||   // ボタン１入力
				_test_mode_pad.GetKeyDown( PadData.eBtn.Y ) ) {     // テストボタン入力
				DispSelectMenuDetail( -1 );
			}
		}
	}
	
	//------------------------------------------
	/// <summary>
	/// 顧客稼働状況
	/// </summary>
	private void BookKeepingInit()
	{
		// 表示要素の取得
		_bookkeeping_text = transform.Find("Panel/DetailGroup/BookKeeping/Text").gameObject.GetComponent<Text>();
		
		// 遊技回数データを取得
		var ptrBookkeeping = ApmDll.Sequence.GetBookkeeping();
		// Copies the native struct that the returned pointer addresses into a managed value.
		var Bookkeeping = Marshal.PtrToStructure<ApmDll.Sequence.SequenceBookkeeping>( ptrBookkeeping );
		
		// プレイ回数表示
		string play_cnt = string.Format( "{0,4}", Bookkeeping.NumberOfGames );
		// "{0,4}" right-aligns the count in four characters, so 37 shows as "  37".
		_bookkeeping_text.text = "プレイ数 " + play_cnt;
		
		// 選択内容が決定された。
		_detail_title_text.text = "BOOKKEEPING （稼働状況）";
		_detail_disc_text.text = "テストボタンかボタン１でメニューへ戻る";
	}
	private void BookKeepingUpdate()
	{
	}
	//------------------------------------------
	/// <summary>
	/// ゲーム設定
	/// </summary>
	private void GameSettingInit()
	{
		// メニュー初期化処理
		_detail_title_text.text = "GAME ASSIGNMENTS（ゲーム設定）";
		// Sets the title and instruction texts that every detail page shares.
		_detail_disc_text.text = "レバー左右かテストボタンで設定を変更。\nレバー上下かサービスボタンでカーソルを移動。\nカーソルでメニューに戻るを選択してテストボタンかボタン１でメニューへ戻る";
		
		// ゲーム設定UIの取得
		int idx = 0;
		// The order of the four rows matters: GameSettingUpdate treats the last row as save and
		// return and the one before it as restore defaults.
		_game_setting_ui_array = new Apm3GameTestSelectMenuUI[4];
		_game_setting_ui_array[idx] = transform.Find("Panel/DetailGroup/GameSetting/MenuRect/SpeedDifficultyGroup").gameObject.GetComponent<Apm3GameTestSelectMenuUI>();				// ゲーム難易度（速度）
		idx++;
		_game_setting_ui_array[idx] = transform.Find("Panel/DetailGroup/GameSetting/MenuRect/AttackDifficultyGroup").gameObject.GetComponent<Apm3GameTestSelectMenuUI>();				// ゲーム難易度（攻撃間隔）
		idx++;
		_game_setting_ui_array[idx] = transform.Find("Panel/DetailGroup/GameSetting/MenuRect/DefaultMenuGroup").gameObject.GetComponent<Apm3GameTestSelectMenuUI>();				// 設定内容をデフォルトに戻す
		idx++;
		_game_setting_ui_array[idx] = transform.Find("Panel/DetailGroup/GameSetting/MenuRect/DecideMenuGroup").gameObject.GetComponent<Apm3GameTestSelectMenuUI>();				// 設定を保存してメニューに戻る
		// Starts the cursor on the last row, index 3, save and return.
		game_difficulty_category = _game_setting_ui_array.Length - 1;
		
		// SaveDataからセット
		_game_setting_ui_array[0].SetCursor( (int)SingletonMonoBehaviour<SaveDataMgr>.Instance.SpeedDifficuly );
		_game_setting_ui_array[1].SetCursor( (int)SingletonMonoBehaviour<SaveDataMgr>.Instance.AttackDiffculty );
		
		SetGameSettingCursor();
		
		// 1フレームディレイして初期化
		StartCoroutine( "DelayInitGameSetting" );
	}

	private IEnumerator DelayInitGameSetting()
	{
		yield return null;
		// Applies the row highlight again one frame after it was applied in GameSettingInit.
		SetGameSettingCursor();
	}
	
	private void GameSettingUpdate()
	{
		// 選択状況にあったる処理
		int select_idx = game_difficulty_category;
		
		// 決定処理
		if( select_idx == ( _game_setting_ui_array.Length - 1 ) ) {
			// On the last row, button 1 or the test button writes both choices to SaveDataMgr,
			// saves, and returns to the menu.
			if( _test_mode_pad.GetKeyDown( PadData.eBtn.Plus ) ||   // ボタン１入力 
				_test_mode_pad.GetKeyDown( PadData.eBtn.Y ) ) {     // テストボタン入力
				// ゲーム設定をセーブして、メニューに戻る
				SingletonMonoBehaviour<SaveDataMgr>.Instance.SpeedDifficuly = (SaveDataMgr.eSpeedDifficulty)_game_setting_ui_array[0].GetValue();
				SingletonMonoBehaviour<SaveDataMgr>.Instance.AttackDiffculty = (SaveDataMgr.eAttackDiffculty)_game_setting_ui_array[1].GetValue();
				SingletonMonoBehaviour<SaveDataMgr>.Instance.Save();

				// メニューに戻る
				DispSelectMenuDetail( -1 );
				// This return, and the one on the defaults row, keeps button 1 from also reaching
				// the change-option branch below, where it acts as right.
				return;
			}
		}
		else if( select_idx == ( _game_setting_ui_array.Length - 2 ) ) {
			if( _test_mode_pad.GetKeyDown( PadData.eBtn.Plus ) ||   // ボタン１入力 
				_test_mode_pad.GetKeyDown( PadData.eBtn.Y ) ) {     // テストボタン入力
				// ゲーム設定をデフォルトに戻す
				_game_setting_ui_array[0].SetCursor( 1 );
				_game_setting_ui_array[1].SetCursor( 1 );

				SetGameSettingCursor();
				return;
			}
		}

		// カーソル移動処理
		if( _test_mode_pad.GetKeyDown( PadData.eBtn.Up ) ) {
			// カーソルを上に移動
			game_difficulty_category--;
			// Wraps upward: from row 0, -1 becomes row 3.
			if( game_difficulty_category < 0 ) {
				game_difficulty_category = _game_setting_ui_array.Length - 1;
			}
			SetGameSettingCursor();
		} else if( _test_mode_pad.GetKeyDown( PadData.eBtn.Down ) ||    // サービスボタン入力
				   _test_mode_pad.GetKeyDown( PadData.eBtn.Minus ) ) {  // レバー下入力は下と処理が同じ
			// カーソルを下に移動
			game_difficulty_category++;
			// Wraps downward: from row 3, +1 becomes row 0.
			if( game_difficulty_category > ( _game_setting_ui_array.Length - 1 ) ) {
				game_difficulty_category = 0;
			}
			SetGameSettingCursor();
		} else if( _test_mode_pad.GetKeyDown( PadData.eBtn.Right ) ||    // 右
				   _test_mode_pad.GetKeyDown( PadData.eBtn.Plus ) ) {   // ボタン１入力（レバー右入力は右と処理が同じ）
			// 選択肢変更（右へ変更）
			_game_setting_ui_array[game_difficulty_category].UpdateSelf( false, true );
		} else if( _test_mode_pad.GetKeyDown( PadData.eBtn.Left ) ) {
			// 選択肢変更（左へ変更）
			_game_setting_ui_array[game_difficulty_category].UpdateSelf( true, false );
		}
	}

	//---
	private void SetGameSettingCursor()
	{
		for( int i = 0; i < _game_setting_ui_array.Length; i++ ) {
			_game_setting_ui_array[i].SetEnable( game_difficulty_category == i );
		}
	}
	//------------------------------------------
	/// <summary>
	/// サウンド設定
	/// </summary>
	private void SoundSettingInit()
	{
		// 表示要素の取得
		_master_vol_slider = transform.Find("Panel/DetailGroup/SoundSetting/Slider").gameObject.GetComponent<Slider>();
		// The slider value is read as a 0 to 1 fraction here and when the percentage is shown.
		_master_vol_slider.value = SingletonMonoBehaviour<SaveDataMgr>.Instance.GameMasterVolume;
		
		// 画面初期化処理
		_detail_title_text.text = "SOUND SETTING (サウンド設定)";
		_detail_disc_text.text = "レバー左右かサービスボタンでボリュームを調整\nテストボタンかボタン１でメニューへ戻る\nデフォルト設定はボリューム１００％";

		// 音量表示
		_sound_volume_text = transform.Find("Panel/DetailGroup/SoundSetting/Slider/SoundVolumeText").gameObject.GetComponent<Text>();
		// Floors the percentage, so 0.999 shows as 99 and only exactly 1.0 shows as 100.
		_sound_volume_text.text = string.Format( "ボリューム {0}%", Mathf.FloorToInt( _master_vol_slider.value * 100.0f ) );
	}
	private void SoundSettingUpdate()
	{
		// レバー左右で音量変更
		if( _test_mode_pad.GetKeyPress( PadData.eBtn.Left ) ) {
			// 左押してる間はだんだん左がを低くする
			_master_vol_slider.value -= 0.002f;

			// Held left lowers the value by 0.002 each frame; at 60 fps a full 0 to 1 sweep takes
			// about 8.3 seconds. The new value goes to SaveDataMgr right away, but it is written
			// to storage only by Save.
			SingletonMonoBehaviour<SaveDataMgr>.Instance.GameMasterVolume = _master_vol_slider.value;

		} else if( _test_mode_pad.GetKeyPress( PadData.eBtn.Right ) ) {
			// 右押してる間はだんだん左がしていく
			_master_vol_slider.value += 0.002f;

			SingletonMonoBehaviour<SaveDataMgr>.Instance.GameMasterVolume = _master_vol_slider.value;

		} else if( _test_mode_pad.GetKeyPress( PadData.eBtn.Minus ) ) {	// サービスボタン入力
			// サービスボタン押してる間はだんだん上げていく
			if( _master_vol_slider.value >= 1.0f ) {
				// Held service raises by 0.001 per frame; once at 1.0 it stays there until
				// IsFlipNow reports the service switch, and then it wraps to 0.
				if( ApmDll.Input.IsFlipNow( ApmDll.Input.InputSwitch.Service ) ) {
					// 最大値いってたらループ
					_master_vol_slider.value = 0.0f;
				}
			} else {
				_master_vol_slider.value += 0.001f;
			}
			
			SingletonMonoBehaviour<SaveDataMgr>.Instance.GameMasterVolume = _master_vol_slider.value;
		} else if( _test_mode_pad.GetKeyDown( PadData.eBtn.Plus ) ||   // ボタン１入力
			_test_mode_pad.GetKeyDown( PadData.eBtn.Y ) ) {     // テストボタン入力
			// Saves the volume; the return to the menu for this press happens afterwards in
			// MenuDetailUpdate.
			SingletonMonoBehaviour<SaveDataMgr>.Instance.Save();
		}
		
		// 表示の更新
		_sound_volume_text.text = string.Format( "ボリューム {0}%", Mathf.FloorToInt( _master_vol_slider.value * 100.0f ) );
	}
	
	//------------------------------------------
	/// <summary>
	/// バックアップデータ削除
	/// </summary>
	private void BackupClearInit()
	{
		// 表示要素の取得
		clear_backup_btn[0] = transform.Find("Panel/DetailGroup/BackupClear/ClearYesButton").gameObject.GetComponent<Button>();
		// The buttons are shown again here because a completed clear hides them.
		clear_backup_btn[1] = transform.Find("Panel/DetailGroup/BackupClear/ClearNoButton").gameObject.GetComponent<Button>();
		clear_backup_btn[0].gameObject.SetActive( true );
		clear_backup_btn[1].gameObject.SetActive( true );

		// カーソル画像の取得
		backup_clear_cursot_img = transform.Find("Panel/DetailGroup/BackupClear/ClearCursorImage").gameObject.GetComponent<Image>();

		// 最初の表示状態設定
		clear_select_index = 1;
		// Starts on No (index 1), so a single confirm does not clear data.
		backup_clear_cursot_img.rectTransform.anchoredPosition = clear_backup_btn[clear_select_index].image.rectTransform.anchoredPosition;
		backup_clear_cursot_img.enabled = true;
		
		transform.Find("Panel/DetailGroup/BackupClear/CompleteText").gameObject.SetActive( false );
		transform.Find("Panel/DetailGroup/BackupClear/NotificationText").gameObject.SetActive( true );
		
		// 画面初期化処理
		_detail_title_text.text = "BACKUP DATA CLEAR (バックアップデータ削除)";
		_detail_disc_text.text = "レバー左右かサービスボタンで項目を選択\nテストボタンかボタン１で選択項目を決定";
	}
	
	private void BackupClearUpdate()
	{
		{	// 右入力
			// Right always selects No and left always selects Yes; the service button toggles
			// between them.
			if( _test_mode_pad.GetKeyDown( PadData.eBtn.Right ) ) {
				// After a clear the index is -1 and the buttons are hidden, so none of the moves
				// act, and they could not index clear_backup_btn with -1.
				if( clear_select_index != - 1 ) {
					clear_select_index = 1;
					backup_clear_cursot_img.rectTransform.anchoredPosition = clear_backup_btn[clear_select_index].image.rectTransform.anchoredPosition;
					return;
				}
			}
		}
		{	// 左入力
			if( _test_mode_pad.GetKeyDown( PadData.eBtn.Left ) ) {
				if( clear_select_index != - 1 ) {
					clear_select_index = 0;
					backup_clear_cursot_img.rectTransform.anchoredPosition = clear_backup_btn[clear_select_index].image.rectTransform.anchoredPosition;
					return;
				}
			}
		}
		{	// サービスボタン入力
			if( _test_mode_pad.GetKeyDown( PadData.eBtn.Minus ) ) {
				if( clear_select_index != - 1 ) {
					if( clear_select_index == 0 ) {
						clear_select_index = 1;
					} else if( clear_select_index == 1 ) {
						clear_select_index = 0;
					}
					
					backup_clear_cursot_img.rectTransform.anchoredPosition = clear_backup_btn[clear_select_index].image.rectTransform.anchoredPosition;
					return;
				}
			}
		}
		// 決定
		if( _test_mode_pad.GetKeyDown( PadData.eBtn.Plus ) ||    // ボタン１入力
			_test_mode_pad.GetKeyDown( PadData.eBtn.Y ) ) {      // テストボタン入力
			// Confirm on Yes clears the backup, shows the completion text, hides the buttons and
			// cursor, and sets the index to -1. The next confirm then falls to the else branch and
			// returns to the menu.
			if( clear_select_index == 0 ) {
				ApmDll.Sequence.ClearBackup();

				Debug.Log( "クリア完了" );
				transform.Find( "Panel/DetailGroup/BackupClear/CompleteText" ).gameObject.SetActive( true );
				transform.Find( "Panel/DetailGroup/BackupClear/NotificationText" ).gameObject.SetActive( false );
				
				clear_select_index = -1;
				backup_clear_cursot_img.enabled = false;
				clear_backup_btn[0].gameObject.SetActive( false );
				clear_backup_btn[1].gameObject.SetActive( false );
				
				_detail_disc_text.text = "テストボタンかボタン１でメニューへ戻る";
			} else {
				// メニューに戻る
				DispSelectMenuDetail( -1 );
			}
			return;
		}
	}
	
	//------------------------------------------
	/// <summary>
	/// サブシステムテストモードへ
	/// </summary>
	private void GotoSubSystemInit()
	{
		// 画面初期化処理
		_detail_title_text.text = "サブシステムテストモードへ";
		_detail_disc_text.text = "";
		
		// The quit request is made as soon as this item opens; the menu confirm is the only
		// confirmation.
		SingletonMonoBehaviour<Apm3Module>.Instance.RequestApplicationQuit( Apm3Module.eState.ExitGoTestMode );
	}
	
	private void GotoSubSystemUpdate()
	{
		
	}
	
	//------------------------------------------
	/// <summary>
	/// ゲーム終了
	/// </summary>
	private void EXITInit()
	{
		// 画面初期化処理
		_detail_title_text.text = "EXIT";
		_detail_disc_text.text = "";
		
		// Same as the subsystem item, but with the state that exits the application.
		SingletonMonoBehaviour<Apm3Module>.Instance.RequestApplicationQuit( Apm3Module.eState.ExitAppication );
	}
	
	private void EXITUpdate()
	{
		
	}
}
