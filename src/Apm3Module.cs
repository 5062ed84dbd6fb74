/*
 * Bridges the game to the cabinet library loaded through DllManager. LoadDll binds each ApmDll
 * module and installs the credit and e-money hooks. InitUI builds the credit text, continue window
 * and save-data components, and FixedUpdate then polls switches, closing time and errors each
 * physics tick before calling ApmDll.Core.Execute. Game code moves _state through
 * SetModuleStateFromScene, the card-reading UI and BeginPlay, ContinuePlay and EndPlay, which
 * charge credits through the Sequence API. User data downloaded through Apm3ABaaSGsModule is kept
 * in abaasgs_user_data and written back by the ranking and end-of-play uploads. Shutdown is staged
 * through the static eixt_proc_flag: a short countdown coroutine comes first, FixedUpdate then
 * calls Application.Quit, and OnApplicationQuit frees the library and kills the process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class Apm3Module : SingletonMonoBehaviour<Apm3Module> {

    /// <summary>
    /// Exit stages advance in declaration order: RequestApplicationQuit sets NetworkClose, the
    /// countdown coroutine sets NeedExit, and FixedUpdate turns that into Exit as it calls
    /// Application.Quit.
    /// </summary>
    enum eExitState
    {
        None,        //何もしていない
        NetworkClose,//ネットワーク関連終了処理
        NeedExit,    //コルーチン終了後はアプリケーション終了する
        Exit,        //プロセスをキルして終了する
    }
    /// <summary>
    /// Static so ExitProcFlag can report a pending exit without an instance; once it leaves None,
    /// FixedUpdate stops all polling and RequestApplicationQuit ignores further requests.
    /// </summary>
    static eExitState eixt_proc_flag = eExitState.None;

    /// ゲームパット設定初期化フラグ
    [SerializeField,Custom.Disable] bool init_gamepad_config = false;
    /// <summary>
    /// Runs at the end of every FixedUpdate and returns at once after the first success, so a
    /// failed SetGamepadConfig is retried on each following tick until the library accepts it.
    /// </summary>
    void InitGamePadConfig()
    {
        if ( init_gamepad_config ){ return; }
        ApmDll.Input.InputGamepadConfig cfg = new ApmDll.Input.InputGamepadConfig();
        cfg.UsingAnalogStick = true;
        cfg.AnalogThreshold = 30;
        cfg.ButtonAssign.X = ApmDll.Input.ButtonAssignPush07;
        cfg.ButtonAssign.Y = ApmDll.Input.ButtonAssignPush03;
        cfg.ButtonAssign.A = ApmDll.Input.ButtonAssignPush01;
        cfg.ButtonAssign.B = ApmDll.Input.ButtonAssignPush02;
        cfg.ButtonAssign.RB = 0;
        cfg.ButtonAssign.RT = 0;
        cfg.ButtonAssign.LB = 0;
        cfg.ButtonAssign.LT = 0;
        if (ApmDll.Input.SetGamepadConfig(cfg))
        {
            init_gamepad_config = true;
        }
        else
        {
            UnityEngine.Debug.Log("ゲームパット設定失敗");
        }
    }
    #region APM3_STATE
    /// <summary>
    /// Read by FixedUpdate to decide which switches and exit checks apply; ExitAppication and
    /// ExitGoTestMode also select how ExitGame closes the library.
    /// </summary>
    public enum eState
    {
        Init,
        Idol,
        Advertise,
        PlayGame,
        Continue,
        ContinueGame,
        GameOver,
        GameTest,
        ExitAppication,
        ExitGoTestMode,
        AimeLoad,
    }
    /// <summary>
    /// Starts as Init and becomes Idol at the end of InitUI; every later change goes through
    /// SetState, which also sets enable_home_exit_flag again.
    /// </summary>
    [SerializeField,Custom.Disable] eState _state = eState.Init;//初期起動時は
    public eState ModuleState { get { return _state; } }//現在のAPM3ステートを返す
    #endregion
    #region パブリック変数
    [SerializeField,Custom.Disable] Apm3UI _apm3UI = null;
    /// <summary>
    /// Seconds accumulated by UpdateAdvertiseSceneTimer; cleared on every scene change and held at
    /// zero while a card is being read.
    /// </summary>
    [SerializeField,Custom.Disable] float _advertise_timer = 0;
    #endregion
    #region プライベート変数
    [SerializeField,Custom.Disable] Apm3Continue _apm3Continue = null;//コンテニュー状態クラスのかたまり
    public Apm3Continue apm3Continue { get { return _apm3Continue; } }//コンテニューモジュールを返す
    /// <summary>
    /// Non-null only while the card-reading UI exists; IsExtendUIEnable and IsRuningAimeLoadUI test
    /// it.
    /// </summary>
    [SerializeField,Custom.Disable] Apm3AimeLoad _aime_ui_obj = null;        //存在があるときはAimeカード読み込みを優先で行う
    /// <summary>
    /// Replaced by an empty AimeResult in SetAimeData(null), so after InitWork it is not null and
    /// GetAimeID can read it directly.
    /// </summary>
    [SerializeField,Custom.Disable] Apm3Const.AimeResult _aime_data = null;  //AIMEのID情報
    /// <summary>
    /// Filled from the download response in UpdateABaaSGsData and read by every upload;
    /// IsValidABaaSGsData treats it as usable only when its user has a non-zero user_id.
    /// </summary>
    [SerializeField,Custom.Disable] ABaaSGs.ResponseUserAll abaasgs_user_data = null;  //ABaaSGの情報
    #endregion
    
    #region DLL関連
    protected DllManager _apm_dll;                                       // !< DLLマネージャー（参照を残しておいてファイル参照しやすくしてます。（中身はSingleton））
    private const bool SEND_PLAY_LOG = true;                             // !< プレイログ作成するフラグ
    /// <summary>
    /// Credits charged in the current play: BeginPlay sets 1 and each successful ContinuePlay adds
    /// one, so a start with two continues logs 3 in the uploaded play log.
    /// </summary>
    private uint use_credit = 0;                                         // !< 使用クレジット数

    /// <summary>
    /// DLLが有効かどうかを返す
    /// </summary>
    /// <returns>DLLがロード済みの時にtrue</returns>
    public bool ApmDllValid()
    {
        // False both before LoadDll and after UnloadDll has cleared the manager.
        return (_apm_dll != null) && _apm_dll.IsValid();
    }
    #endregion
    void Start()
    {
        // Kept across scene loads so the library binding, hooks and module state survive scene
        // changes.
        DontDestroyOnLoad(this);
    }
    /// <summary>
    /// Apm3モジュールのアップデート
    /// </summary>
    void FixedUpdate()
    {
        // Nothing below can call the library until LoadDll has created the manager.
        if (_apm_dll == null)
        {//DLLが見つかっていない
            return;
        }
        // Once an exit has been requested, only the NeedExit hand-off from the countdown coroutine
        // is acted on; all polling and Core.Execute stop.
        if ( eixt_proc_flag != eExitState.None )
        {
            if ( eixt_proc_flag == eExitState.NeedExit ){
                eixt_proc_flag = eExitState.Exit;
                //プロセスが立ったままだったのでアプリケーション終了処理呼び出し
                Application.Quit();
            }
            return;//一旦抜ける。アプリ終了中
        }
        if (ModuleState == eState.ExitAppication || ModuleState == eState.ExitGoTestMode)
        {
            return;//終了処理しか入らないため更新しない
        }
        // Closing-time check, skipped when InitUI found no closing time. Example: closing at 22:00
        // and now 21:45 gives 15 minutes, so the state becomes Alert; at 22:01 the span is
        // negative and it becomes Limit. With more than 30 minutes left the state from InitUI is
        // kept.
        if ( _closing_state != Apm3Const.eClosingState.IGNORE )
        {
            var dt = closing_dtime - DateTime.Now;
            if ( dt.TotalMinutes >= 0 )
            {
                if (dt.TotalMinutes < Apm3Const.CLOSING_TIME_MINUTES )
                {
                    _closing_state = Apm3Const.eClosingState.Alert;
                }
            }
            else if(_closing_state != Apm3Const.eClosingState.Limit)
            {
                _closing_state = Apm3Const.eClosingState.Limit;
            }
        }

        #region 1Fで毎回取得するすべての終了処理はここから
        // Library exit requests and errors end the app; the guard in RequestApplicationQuit makes
        // repeated triggers in the same tick harmless.
        if (IsExitGame())
        {//終了処理を行う
            RequestApplicationQuit(eState.ExitAppication);//アプリケーションにイベント要求
        }
        #endregion
        // The test switch sends the app to test mode unless the module or the current scene is
        // already the game test.
        if (ModuleState != eState.GameTest)
        {
            if (ApmDll.Input.IsOnNow(ApmDll.Input.InputSwitch.Test))
            {
                if (GameMgr.Instance.Scene != GameDefine.eScene.GameTest)
                {
                    RequestApplicationQuit(eState.ExitGoTestMode);//アプリケーションにイベント要求
                }
            }
        }
        // Home exits only from idle or demo states, and only when the title is not fixed by system
        // setting, the scene is not the game test and enable_home_exit_flag is set.
        if (ModuleState == eState.Idol || ModuleState == eState.Advertise)
        {
            if (!fixed_title_mode && GameMgr.Instance.Scene != GameDefine.eScene.GameTest)
            {
                if ( ApmDll.Input.IsOnNow( ApmDll.Input.InputSwitch.Home ) && enable_home_exit_flag )
                {
                    RequestApplicationQuit(eState.ExitAppication);//アプリケーションにイベント要求
                }
            }
        }


        // While in Continue the continue window is updated here; when it reports game over the
        // state moves to GameOver and this block stops running.
        if (_state == eState.Continue)
        {
            _apm3Continue.UpdateSelf();
            if (_apm3Continue.IsGameover)
            {
                SetState(eState.GameOver);
            }
        }
        // Pressing Start in idle or demo restores full volume, undoing any mute applied for demo
        // scenes with advertise sound off.
        if (ModuleState == eState.Idol || ModuleState == eState.Advertise )
        {
            if (IsOnNow(ApmDll.Input.InputSwitch.Start))
            {
                ResetSoundVolume(false);
            }
        }
        // The Apm3AllDotNetUI overlay is updated only once InitUI has created its singleton.
        if (SingletonMonoBehaviour<Apm3AllDotNetUI>.IsValidInstance)
        {
            SingletonMonoBehaviour<Apm3AllDotNetUI>.Instance.FixedUpdateSelf();
        }
        // The library's per-tick processing runs after this tick's switch and exit checks.
        ApmDll.Core.Execute();
        InitGamePadConfig();
    }
    /// <summary>
    /// アプリケーション終了処理
    /// </summary>
    public void OnApplicationQuit()
    {
        // Called by Unity once the quit goes through; ExitGame tells the library how the game
        // ended and frees it, and outside the editor the process is then killed outright.
        ExitGame();
        if (!Application.isEditor)
        {
            var p = Process.GetCurrentProcess();
            p.Kill();
        }
    }
    /// <summary>
    /// アプリケーションの終了処理を行う（通常の終了処理なので呼ばなくてもOK）
    /// </summary>
    public void RequestApplicationQuit( eState exit_mdoe )
    {//アプリケーションからの終了処理呼び出し
        // Only the first request counts; it stores the exit mode in _state, which ExitGame later
        // reads, and starts the countdown that leads FixedUpdate to quit.
        if (eixt_proc_flag != eExitState.None)
        {
            return;//二重呼出はしない
        }
        Apm3Debug.AddLog("アプリ終了処理開始");
        eixt_proc_flag = eExitState.NetworkClose;
        SetState(exit_mdoe);
        StartCoroutine(PreparationExitGame());
    }
    /// <summary>
    /// APM3からの終了要求かどうか
    /// </summary>
    public static bool ExitProcFlag { get { return eixt_proc_flag != eExitState.None; } }

    #region パブリック関数
    /// <summary>
    /// Moves from None to Alert to Limit as FixedUpdate compares the clock with closing_dtime;
    /// IGNORE means no closing time and turns those checks off.
    /// </summary>
    [SerializeField, Custom.Disable] private Apm3Const.eClosingState _closing_state;
    /// <summary>
    /// Absolute closing time computed once in InitUI from the seconds the library reports; it is
    /// not set when the state is IGNORE.
    /// </summary>
    private DateTime closing_dtime;
    /// <summary>
    /// DLLをロードする
    /// </summary>
    [SerializeField, Custom.Disable] bool fixed_title_mode = false;
    public void LoadDll()
    {
        string sdk_path = Apm3Util.GetSDKFolderPath();
        sdk_path = sdk_path.Replace("\\", "/");
        sdk_path = "X:/lib/apm.dll";
        Apm3Debug.AddLog("DLLロード：" + sdk_path);
        // The manager is created before any module binds to it.
        _apm_dll = new DllManager(sdk_path);
        _apm_dll.IsValid();
        // Every module is bound before any hook is installed or setting read, since those calls go
        // through the bound functions.
        ApmDll.Core.InitDllFunc(_apm_dll);//0,基本的なDLL
        ApmDll.Input.InitDllFunc(_apm_dll);//1,入力系
        ApmDll.Credit.InitDllFunc(_apm_dll);//2,クレジット
        ApmDll.Sequence.InitDllFunc(_apm_dll);//3,シーケンス系
        ApmDll.ApmSystemSetting.InitDllFunc(_apm_dll);//4,システム設定
        ApmDll.Error.InitDllFunc(_apm_dll);//5,エラー
        ApmDll.Emoney.InitDllFunc(_apm_dll);//6,電子マネー
        ApmDll.Backup.InitDllFunc(_apm_dll);//7,バックアップ
        ApmDll.Auth.InitDllFunc(_apm_dll);//8,認証
        ApmDll.Aime.InitDllFunc(_apm_dll);//9,AIME
        ApmDll.ApmSystem.InitDllFunc(_apm_dll);//10,システム通知
        
        ApmDll.ApmNetwork.InitDllFunc( _apm_dll );//11,リモートデバイス系
        //↑このDLLを参照するものはすべて初期化済みであること

        credit_hock_cb_list = new List<ApmDll.Credit.HookFunc>();
        // Both callback lists are recreated here, so callbacks added with AddCreditCallback or
        // SetEMoneyCallback before LoadDll are dropped; register them afterwards.
        emoney_hock_cb_list = new List<ApmDll.Emoney.HookFunc>();
        // The delegates are kept in static fields so the objects handed to the library stay
        // referenced while the hooks are set.
        _credit_hookfunc = new ApmDll.Credit.HookFunc(CreditCallBackBase);
        ApmDll.Credit.SetCoinInHook(_credit_hookfunc);
        _emoney_hookfunc = new ApmDll.Emoney.HookFunc(DefaultEMoneyCallBack);
        ApmDll.Emoney.SetSoundHook(_emoney_hookfunc);

        // Defaults to true before reading, so if the setting cannot be read the title stays fixed
        // and the home switch cannot exit from idle.
        fixed_title_mode = true;
        if ( !ApmDll.ApmSystemSetting.GetFixedTitle( ref fixed_title_mode ) )
        {
            Apm3Debug.AddLog("タイトル固定設定読み込みに失敗");
        }
        Apm3Debug.AddLog(string.Format("タイトル固定設定:{0}",fixed_title_mode ) );

        // Likewise defaults to sound on when the setting cannot be read.
        enable_advertise_sound = true;
        if( !ApmDll.ApmSystemSetting.GetAdvertizeSound( ref enable_advertise_sound ) )
        {
            Apm3Debug.AddLog("アドバタイズサウンド設定の読み込みに失敗");
        }
    }
    /// <summary>
    /// APM3で使用するDLLを全部解放する
    /// </summary>
    public void UnloadDll()
    {
        // Releases modules only when a manager exists; the field is cleared either way so
        // ApmDllValid and FixedUpdate see the library as gone.
        if (_apm_dll!=null)
        {
            ApmDll.Credit.DisposeDllFunc();//2
            ApmDll.Core.DisposeDllFunc();//0
            ApmDll.Emoney.DisposeDllFunc();//6
            ApmDll.Error.DisposeDllFunc();//5
            ApmDll.ApmSystemSetting.DisposeDllFunc();//4
            ApmDll.Sequence.DisposeDllFunc();//3
            ApmDll.Backup.DisposeDllFunc();//7
            ApmDll.Auth.DisposeDllFunc();//8
            ApmDll.Aime.DisposeDllFunc();//9

            _apm_dll.Dispose();
        }
        _apm_dll = null;
    }

    /// <summary>
    /// UI系初期化
    /// （読み込み中にUIに設定する項目を初期化）
    /// </summary>
    public void InitUI()
    {
        //閉店時間情報取得
        ApmDll.ApmSystemSetting.ClosingTimes closing_times = new ApmDll.ApmSystemSetting.ClosingTimes();
        ApmDll.ApmSystemSetting.GetClosingTimes(ref closing_times);
        uint limit_left_time = 0;
        _closing_state = Apm3Const.eClosingState.None;
        // The library reports seconds left until closing, with uint.MaxValue meaning none; for
        // example 5400 seconds at 20:30 gives a closing time of 22:00. When the call fails,
        // closing checks are turned off as well.
        if (ApmDll.ApmSystemSetting.GetTimeToClosingTime(ref limit_left_time))
        {
            if (limit_left_time == uint.MaxValue)
            {
                _closing_state = Apm3Const.eClosingState.IGNORE;
                Apm3Debug.AddLog("閉店時間:なし");
            }
            else
            {
                TimeSpan left_time = new TimeSpan(0, 0, (int)limit_left_time);
                closing_dtime = DateTime.Now + left_time;
                Apm3Debug.AddLog("閉店時間:" + closing_dtime.ToShortTimeString());
            }
        }
        else
        {
            _closing_state = Apm3Const.eClosingState.IGNORE;
            Apm3Debug.AddLog("閉店時間:なし");
        }
        //APM3のクレジット画面
        _apm3UI = Apm3UI.Create(transform);
        // Registered in the system display layer so the credit text draws with the other system
        // overlays.
        CanvasMgr.Instance.EntryDispObj(_apm3UI.gameObject, CanvasMgr.eDispSort.System);
        //APM3のコンテニューウィンドウ
        _apm3Continue = gameObject.AddComponent<Apm3Continue>();
        //ALL.NETなど
        {
            // The prefab is instantiated and its singleton initialised straight after, so the
            // Instance access relies on the prefab carrying Apm3AllDotNetUI.
            var apm_dot_net_ui= GameObject.Instantiate(Resources.Load("apm3/AllDotNetUI") as GameObject);
            apm_dot_net_ui.transform.SetParent(CanvasMgr.instance.GetDispCanvas(CanvasMgr.eDispSort.System),false);

            SingletonMonoBehaviour<Apm3AllDotNetUI>.Instance.Init();
            SingletonMonoBehaviour<Apm3AllDotNetUI>.Instance.SetPos(Apm3AllDotNetUI.ePos.RightUp);

            // In the test scene both overlays are built but hidden.
            if (GameMgr.Instance.Scene == GameDefine.eScene.GameTest)
            {
                SingletonMonoBehaviour<Apm3AllDotNetUI>.Instance.gameObject.SetActive(false);
                _apm3UI.gameObject.SetActive(false);
            }
        }
        //ゲーム側セーブデータ
        gameObject.AddComponent<Apm3SaveData>();
        // The save-data component is added to this object just before its singleton is
        // initialised.
        SingletonMonoBehaviour<Apm3SaveData>.Instance.Init();
        //クレジットUI非表示
        SetCreditTextVisible(false,false);
        //モジュール状態を通常モードにする
        SetState(eState.Idol);//起動時

    }


    /// <summary>
    /// ゲーム開始前の初期化
    /// １．メッセージウィンドウ初期化
    /// ２．マウスポインターを非表示にする
    /// ３．AIMEデータを取得する
    /// </summary>
    public void InitWork()
    {
        //メッセージウィンドウ
        var msg= GameObject.Instantiate(Resources.Load("apm3/Apm3MessageWindow") as GameObject);
        // Parented with worldPositionStays false so the window keeps its layout under the system
        // canvas.
        msg.transform.SetParent(CanvasMgr.instance.GetDispCanvas(CanvasMgr.eDispSort.System),false);
        SingletonMonoBehaviour<Apm3MessageWindow>.Instance.Init();
        //AIMEデータ初期化
        Cursor.visible = false;
        // SetAimeData(null) installs an empty AimeResult so GetAimeID and BeginPlay have an object
        // to read.
        SetAimeData(null);
    }
    /// <summary>
    /// サウンドを無効に、または戻す
    /// </summary>
    /// <param name="mute">ミュート状態</param>
    public void ResetSoundVolume(bool mute)
    {
        // Muting leaves system sound effects at 0.9 so credit and system sounds stay audible.
        // Unmuting scales the other channels by VolumeCoefficient, for example 0.5 gives SE 0.45
        // and BGM and voice about 0.417, while system sounds stay at 0.9 unscaled.
        if (mute)
        {
            SingletonMonoBehaviour<SoundMgr>.Instance.SeVolume      = 0.0f;
            SingletonMonoBehaviour<SoundMgr>.Instance.BgmVolume     = 0.0f;
            SingletonMonoBehaviour<SoundMgr>.Instance.VoiceVolume   = 0.0f;
            SingletonMonoBehaviour<SoundMgr>.Instance.SystemSEVolume= 0.9f;
        }
        else
        {
            SingletonMonoBehaviour<SoundMgr>.Instance.SeVolume      = 0.9f * VolumeCoefficient;
            SingletonMonoBehaviour<SoundMgr>.Instance.BgmVolume     = 0.8333333f * VolumeCoefficient;
            SingletonMonoBehaviour<SoundMgr>.Instance.VoiceVolume   = 0.8333333f * VolumeCoefficient;
            SingletonMonoBehaviour<SoundMgr>.Instance.SystemSEVolume = 0.9f;
        }
    }
    /// <summary>
    /// 音量をサウンドマネージャーへ設定
    /// サウンドマネージャの初期化直後に呼び出すこと
    /// </summary>
    public void InitSoundVolume()
    {
        // Must run after SaveDataMgr holds the master volume; starts muted when advertise sound is
        // off because InitUI leaves the module in Idol.
        VolumeCoefficient = SingletonMonoBehaviour<SaveDataMgr>.Instance.GameMasterVolume;
        ResetSoundVolume(enable_advertise_sound == false);
    }

    /// <summary>
    /// Apm3デフォルトのクレジットコールバック
    /// </summary>
    /// <param name="sound">クレジット音の種類</param>
    /// <returns>処理できたらtrue</returns>
    private static bool CreditCallBackBase( ApmDll.Credit.CreditSound sound )
    {
        // Called by the library on coin and credit events. It returns false without running
        // listeners while SoundMgr or its se_all bank is not ready. Listeners run in every state,
        // but sounds only outside the game test: Coin plays apm_credit_2, Credit plays
        // apm_credit_1 unless free play, and either one during Continue restarts the continue
        // timer.
        UnityEngine.Debug.Log("<color=cyan>APM3クレジットコールバック開始</color>:" + sound.ToString());
        if (SingletonMonoBehaviour<SoundMgr>.IsValidInstance == false) { return false; }
        if (SingletonMonoBehaviour<SoundMgr>.Instance.IsloadedBank("se_all") == false) { return false; }
        UnityEngine.Debug.Log("<color=cyan>APM3クレジットコールバック</color>:" + sound.ToString());
        //デフォルトのサウンド関係はここで行う
        //本当はハンドルするべきではないが、もともとの設定関係からここに命名は無し
        //他のハンドルでよほど必要にならないかぎりは実装しないこと
        foreach(var f in CreditCallbackList)
        {
            f.Invoke(sound);
        }
        if(SingletonMonoBehaviour<Apm3Module>.Instance.ModuleState != eState.GameTest)
        {
            //再生モードではクレジット音が鳴る
            if (sound == ApmDll.Credit.CreditSound.Coin)
            {
                SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("se_all", "apm_credit_2", false, 0.0f, true);
            }
            if (sound == ApmDll.Credit.CreditSound.Credit && (ApmDll.Credit.IsFreePlay()==false))
            {
                SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("se_all", "apm_credit_1", false, 0.0f, true);
            }
            //コンテニュー中にコインいれたなら
            if (SingletonMonoBehaviour<Apm3Module>.Instance.ModuleState == eState.Continue)
            {
                if (sound == ApmDll.Credit.CreditSound.Credit || sound == ApmDll.Credit.CreditSound.Coin)
                {
                    SingletonMonoBehaviour<Apm3Module>.Instance._apm3Continue.ResetTime();
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Last e-money sound reported by the library, after the registered listeners have run with it
    /// by reference.
    /// </summary>
    static private ApmDll.Emoney.EmoneySound emoneySound;
    /// <summary>
    /// Apm3デフォルトの電子マネーコールバック
    /// </summary>
    /// <param name="sound">電子マネー音の種類</param>
    private static void DefaultEMoneyCallBack(ref ApmDll.Emoney.EmoneySound sound)
    {
        // Listeners receive the sound by reference in registration order, so a later listener sees
        // changes made by an earlier one, and the final value is what gets stored.
        foreach (var f in emoney_hock_cb_list)
        {
            f.Invoke(ref sound);
        }
        emoneySound = sound;//電子マネーを記録して後でAPI通信に使う
    }
    private static ApmDll.Credit.HookFunc _credit_hookfunc = null;           //クレジットコールバック関数
    private static ApmDll.Emoney.HookFunc _emoney_hookfunc = null;           //電子マネーコールバック関数
    /// <summary>
    /// Run by CreditCallBackBase after its readiness checks; set to null by ExitGame.
    /// </summary>
    private static List<ApmDll.Credit.HookFunc> credit_hock_cb_list = null;  //クレジットコールバック関数
    private static List<ApmDll.Emoney.HookFunc> emoney_hock_cb_list = null;  //電子マネーコールバック関数
    private static List<ApmDll.Credit.HookFunc> CreditCallbackList { get { return credit_hock_cb_list; } }
    /// <summary>
    /// クレジットインのコールバック関数を追加する
    /// </summary>
    /// <param name="callback">追加するコールバック関数（function void Func( ApmDll.Credit.CreditSound sound )）</param>
    public void AddCreditCallback(ApmDll.Credit.HookFunc callback)
    {
        // Creates the list lazily; a delegate added twice runs twice per event.
        if (credit_hock_cb_list == null)
        {
            credit_hock_cb_list = new List<ApmDll.Credit.HookFunc>();
        }
        credit_hock_cb_list.Add(callback);
    }
    /// <summary>
    /// クレジットインに追加したコールバック関数をクリアする
    /// </summary>
    public void ClearCreditCallback()
    {
        // Clears only credit listeners; e-money listeners stay until ExitGame drops the list.
        if (credit_hock_cb_list != null)
        {
            credit_hock_cb_list.Clear();
        }
    }
    /// <summary>
    /// 電子マネーのコールバック関数を追加する
    /// </summary>
    /// <param name="callback">追加するコールバック関数（function void Func( ApmDll.Emoney.EmoneySound sound )）</param>
    public void SetEMoneyCallback(ApmDll.Emoney.HookFunc callback)
    {
        // Appends like AddCreditCallback, so earlier e-money callbacks keep running.
        if (emoney_hock_cb_list == null)
        {
            emoney_hock_cb_list = new List<ApmDll.Emoney.HookFunc>();
        }
        emoney_hock_cb_list.Add(callback);
    }

    /// <summary>
    /// HOMEボタンでのゲームの終了を有効にする
    /// </summary>
    /// <param name="f"></param>
    public void SetEnableHomeExit( bool f )
    {
        enable_home_exit_flag = f;
    }
    [SerializeField,Custom.Disable] bool enable_home_exit_flag = true;      //ホームボタンでの終了を有効にするかどうか
    [SerializeField,Custom.Disable] bool enable_advertise_sound = true;      //デモ画面でサウンドを有効にする
    /// <summary>
    /// Master multiplier applied by ResetSoundVolume; InitSoundVolume loads it from SaveDataMgr.
    /// </summary>
    [SerializeField,Custom.Disable] float volume_coefficient = 1.0f;         //倍率
    /// <summary>
    /// ゲーム全体でのサウンド倍率
    /// </summary>
    public float VolumeCoefficient
    {
        get { return volume_coefficient; }
        set { volume_coefficient = value; }
    }

    public bool EnableAdvertiseSound
    {
        get { return enable_advertise_sound; }
    }
    #endregion プライベート関数

    /// <summary>
    /// ステートを切り替える
    /// </summary>
    void SetState(eState next_state)
    {
        // Every state change also sets enable_home_exit_flag.
        _state = next_state;
        SetEnableHomeExit(true);
    }

    /// <summary>
    /// デモ画面作成タイマー更新
    /// </summary>
    public void UpdateAdvertiseSceneTimer()
    {
        // Called per frame by the game; card reading pins the timer at zero so a demo scene cannot
        // start mid-read.
        if (ModuleState == eState.AimeLoad)
        {//Aimeカード読込中は0のまま
            _advertise_timer = 0.0f;
            return;
        }
        _advertise_timer += Time.deltaTime;
    }
    /// <summary>
    /// True once more than 120 seconds have accumulated, e.g. after about 7200 frames at 60 fps.
    /// </summary>
    public bool IsChangeAdvertiseScene()
    {
        return _advertise_timer > Apm3Const.GO_ADVERTISE_TIME;
    }

    #region ABAASG情報
    /// <summary>
    /// Aimeデータの有効性を返す
    /// </summary>
    /// <returns>有効ならtrue</returns>
    public bool IsValidAimeData()
    {
        // Needs both an object and a true AimeResult.IsValid.
        return (_aime_data!=null) && ( _aime_data.IsValid());
    }
    /// <summary>
    /// AIMEのIDを返す（取得できないと 0xFFFFFFFF
    /// </summary>
    /// <returns>AIMEのID</returns>
    public uint GetAimeID()
    {
        // Reads _aime_data without a null check, so SetAimeData or InitWork must have run first.
        return _aime_data.UserIDNum();    
    }

    /// <summary>
    /// With check_guest true a valid card is also required, so guest data loaded from the server
    /// fails; with false any loaded user with a non-zero user_id passes.
    /// </summary>
    public bool IsValidABaaSGsData(bool check_guest)
    {
        if (check_guest && (IsValidAimeData() == false))
        {//チェックしたいがゲストのため取得失敗
            return false;
        }
        if (abaasgs_user_data != null && abaasgs_user_data.user != null && abaasgs_user_data.user.user_id != 0)
        {//有効
            return true;
        }
        return false;
    }
    /// <summary>
    /// AIMEの名前を返す。無い場合はゲスト。
    /// </summary>
    public string GetUserName()
    {
        // Card holders with a stored name get that name; guests and players without one get the
        // fixed guest name below.
        if (IsValidABaaSGsData(true) && string.IsNullOrEmpty(abaasgs_user_data.user.name) == false)
        {
            return abaasgs_user_data.user.name;
        }
        return "John Doe";//ゲスト名
    }
    #endregion 
    /// <summary>
    /// Each scene change resets the demo timer. Demo scenes apply the advertise-sound setting, the
    /// title leaves volume untouched, the test scene hides the credit text, and every other scene
    /// unmutes and enters PlayGame.
    /// </summary>
    public void SetModuleStateFromScene(GameDefine.eScene next_scene)
    {
        _advertise_timer = 0.0f;
        switch (next_scene)
        {
            case GameDefine.eScene.Howto:
            case GameDefine.eScene.Ranking:
            case GameDefine.eScene.Advertise:
                ResetSoundVolume(enable_advertise_sound == false);
                SetCreditTextMode(Apm3UI.eTitleMode.Advertise);
                SetState(eState.Advertise);
                break;
            case GameDefine.eScene.Logo:
                ResetSoundVolume(enable_advertise_sound == false);
                SetCreditTextMode(Apm3UI.eTitleMode.Advertise);
                SetState(eState.Idol);
                break;
            case GameDefine.eScene.Title:
                SetCreditTextMode(Apm3UI.eTitleMode.Advertise);
                SetState(eState.Idol);
                break;
            case GameDefine.eScene.GameTest://ゲームテスト中
                SetState(eState.GameTest);
                SetCreditTextVisible(false,false);
                break;
            default:
                ResetSoundVolume(false);
                SetCreditTextMode(Apm3UI.eTitleMode.PlayGame);
                SetState(eState.PlayGame);
                break;
        }
    }
    #region ゲームプレイ処理
    /// <summary>
    /// 課金処理付きのゲーム開始。
    /// クレジットの消費処理として取り扱われる。
    /// </summary>
    /// <param name="cost">硬貨</param>
    /// <returns>ゲーム開始できるならtrue</returns>
    private DateTime start_time = DateTime.Now;
    /// <summary>
    /// Charges the start through the Sequence API with the card's ID, or uint.MaxValue without a
    /// card. On success it records the start time and resets use_credit for the play log, and only
    /// a card holder triggers the user-data download.
    /// </summary>
    public bool BeginPlay(uint cost)
    {
        ApmDll.Sequence.SequenceAccountingBegin accounting;//会計用
        accounting = new ApmDll.Sequence.SequenceAccountingBegin();
        //ゲーム側
        accounting.AccountingBeginKindCode = (uint)121;
        accounting.AccountingBeginValid = true;
        bool play_result = false;
        ApmDll.Sequence.SequencePlayErrorId err = ApmDll.Sequence.SequencePlayErrorId.None;
        uint aime_num = uint.MaxValue;

        //ゲームスタート
        aime_num = GetAimeID();
        play_result = ApmDll.Sequence.BeginPlay(accounting, aime_num, ref err, cost);//プレイ終了処理へ

        if (play_result)//プレイ開始できた場合
        {
            start_time = DateTime.Now;
            use_credit = 1;//コインイン枚数リセット
            if (aime_num != uint.MaxValue)
            {//AIMEのIDを持っている
                UnityEngine.Debug.Log("ABAASGS のプレイ開始");
                BeginPlayABassGs(aime_num, true);
            }
        }
        return play_result;
    }
    /// <summary>
    /// ABaaSGSにユーザーデータを問い合わせ、取得したJsonデータから値を初期化する
    /// </summary>
    /// <param name="json">受信したJsonデータ</param>
    private void UpdateABaaSGsData( string json )
    {
        // JsonUtility builds a fresh object from the response and its savedata overwrites the
        // local game save. For a guest with no name, one is made from the location name; when
        // longer than 20 characters it is cut to 20 and then trimmed, so it can end up shorter.
        abaasgs_user_data = JsonUtility.FromJson<ABaaSGs.ResponseUserAll>( json );
        if (abaasgs_user_data != null)
        {
            SaveDataMgr.Instance.OverWriteAPM3Savedata(abaasgs_user_data.user.savedata);
            if (IsValidAimeData() == false)
            {
                if (string.IsNullOrEmpty(abaasgs_user_data.user.name))
                {
                    abaasgs_user_data.user.name = "ゲスト " + ApmDll.Auth.GetLocationName();
                    if (abaasgs_user_data.user.name.Length > 20)
                    {//名前の長さ制限
                        abaasgs_user_data.user.name = abaasgs_user_data.user.name.Substring(0, 20).Trim();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Requests the user's data with no rankings. A failed status, non-zero libStatus or empty body
    /// leaves abaasgs_user_data as it was, and only card holders see an error message.
    /// </summary>
    private void BeginPlayABassGs( uint aime_id, bool start_play )
    {
        ABaaSGs.SendDownloadUserData data = new ABaaSGs.SendDownloadUserData();
        data.user = new ABaaSGs.SendDownloadUserData_User();
        data.user.user_id = aime_id;
        data.user.rankings = null;
        Apm3ABaaSGsModule.Instance.DownloadUserData(data, start_play, (ABaaSGs.ABAASGS_STATUS status,string recvJson) => {
            if ((Apm3ABaaSGsModule.ISApiSuccess(status) == false) || (status.libStatus != 0) || recvJson.Length == 0)
            {
                if (IsValidAimeData())
                {//Aimeデータがあるのに失敗した
                    Apm3MessageWindow.Instance.SetDisp("通信エラーが発生しました。", 0.2f, 10.0f);
                }
                else
                {
                    UnityEngine.Debug.Log("ABaaSGsのスタート失敗");
                }
            }
            else
            {
                UpdateABaaSGsData(recvJson);
            }
        });
    }

    /// <summary>
    /// コンテニュー開始。ゲームコンティニューの扱い。
    /// （以下を扱って課金処理を作ることができる）
    /// ・コンテニュー開始想定回数（三回目以降は新規プレイにすべし）
    /// </summary>
    /// <param name="cost">コンテニュー金額</param>
    /// <returns>コンティニューできたらtrue</returns>
    public bool ContinuePlay(uint cost)
    {
        // Charges a continue with both accounting structures; on success it counts another credit
        // for the play log and returns the module to PlayGame, which ends the Continue updates in
        // FixedUpdate.
        ApmDll.Sequence.SequenceAccountingBegin accounting;//会計用
        accounting = new ApmDll.Sequence.SequenceAccountingBegin();
        ApmDll.Sequence.SequenceAccountingEnd proc_result;//会計用
        proc_result = new ApmDll.Sequence.SequenceAccountingEnd();
        //ゲーム側
        accounting.AccountingBeginValid = true;
        accounting.AccountingBeginKindCode = 121;
        proc_result.AccountingEndValid = true;
        proc_result.AccountingEndKindCode = 121;
        proc_result.AccountingEndItemCount = 1;
        ApmDll.Sequence.SequencePlayErrorId err = ApmDll.Sequence.SequencePlayErrorId.None;

        //コンティニュー開始
        bool play_result = ApmDll.Sequence.ContinuePlay(accounting, proc_result, ref err, cost);
        if (play_result)//プレイ終了処理へ
        {
            ++use_credit;
            SetState(eState.PlayGame);//ゲームへ戻る
        }
        return play_result;
    }

    /// <summary>
    /// 課金処理付きのゲーム終了。
    /// クレジットの消費処理として取り扱われる。
    /// </summary>
    /// <param name="send_data">送信パケット作成フラグ</param>
    /// <returns>終了処理できたらtrue</returns>
    public bool EndPlay(bool send_data = true)
    {
        // When closing succeeds and send_data is true, card and user data are replaced with empty
        // objects, so uploads that use this player's data belong before this call.
        ApmDll.Sequence.SequenceAccountingEnd accounting;//会計用
        accounting = new ApmDll.Sequence.SequenceAccountingEnd();
        //ゲーム側
        accounting.AccountingEndValid = true;
        accounting.AccountingEndKindCode = 121;
        accounting.AccountingEndItemCount = 1;

        ApmDll.Sequence.SequencePlayErrorId err = ApmDll.Sequence.SequencePlayErrorId.None;
        bool play_result = ApmDll.Sequence.EndPlay(accounting, ref err);
        if (play_result)//プレイ終了処理へ
        {
            if (send_data)
            {
                InitAimiAndABaaSGsData();
            }
        }
        return play_result;
    }
    /// <summary>
    /// Total-ranking shortcut that resends the stored battle and win totals with zero consecutive
    /// wins.
    /// </summary>
    public ABaaSGs.ABAASGS_STATUS SendRanking( int score, double milli_second, int max_combo, int use_chara )
    {
        ABaaSGs.ABAASGS_STATUS chk = CheckUserDataUploadMiss();
        if ( chk != null )
        {
            return chk;
        }
        return SendRanking( score, milli_second, max_combo, abaasgs_user_data.user.savedata.total_vs, abaasgs_user_data.user.savedata.total_win, use_chara, 0,RankingModule.eCategory.Total );
    }

    /// <summary>
    /// ABaaSGsのデータアップロードの前処理ミスないか確認
    /// 失敗した場合、エラー情報をつけて返す
    /// </summary>
    /// <returns>問題なければnull</returns>
    private ABaaSGs.ABAASGS_STATUS CheckUserDataUploadMiss()
    {
        // A non-null result is a status already marked complete, so callers can treat the skipped
        // upload like a finished one; null means the upload may proceed. Only card holders are
        // told their data was not saved.
        if (IsValidABaaSGsData(false) == false)
        {
            UnityEngine.Debug.Log("ABaaSGs使わないかデータが不正のためいきなり終了");
            if (IsValidAimeData())
            {
                Apm3MessageWindow.Instance.SetDisp("プレイヤーデータを保存できませんでした。", 0.2f, 5.0f);
            }
            return new  ABaaSGs.ABAASGS_STATUS()
            {
                is_complete = true
            };
        }
        return null;
    }
    /// <summary>
    /// ランキングとプレイログのセットして送信
    /// </summary>
    /// <param name="score">ベスコンのスコア</param>
    /// <param name="milli_second">プレイ秒数送信</param>
    /// <param name="max_combo">複数キル数</param>
    /// <param name="total_vs">闘った回数</param>
    /// <param name="total_win">勝った回数</param>
    /// <param name="use_chara">選んだキャラ</param>
    /// <returns>送信状態</returns>
    public ABaaSGs.ABAASGS_STATUS SendRanking( int score, double milli_second, int max_combo, uint total_vs,uint total_win, int use_chara, uint consecutive_wins, RankingModule.eCategory rcategory)
    {
        // Builds one upload from the stored user and sends it through Apm3ABaaSGsModule, returning
        // the status object that module hands back.
        ABaaSGs.ABAASGS_STATUS chk = CheckUserDataUploadMiss();
        if (chk!=null)
        {
            return chk;
        }

        ABaaSGs.SendUploadUserData d = new ABaaSGs.SendUploadUserData();
        d.user.user_id = abaasgs_user_data.user.user_id;
        d.user.name = abaasgs_user_data.user.name;
        d.user.savedata = abaasgs_user_data.user.savedata;

        // For Total, savedata is replaced only when score beats the stored high score; otherwise
        // the stored savedata, with its stored totals, is sent as it is. For Score, it is always
        // replaced with the given values.
        switch (rcategory)
        {
            case RankingModule.eCategory.Total://トータルランキング
                if (abaasgs_user_data.user.savedata.high_score < score)
                {//自己ベストより上 and 闘った回数と勝った回数は必ず更新
                    d.user.savedata= new ABaaSGs.SendUploadUserData_SaveData() {
                        high_score = score,
                        paly_time = milli_second,
                        use_chara = use_chara,
                        max_combo = max_combo,
                        total_vs = total_vs,
                        total_win = total_win
                    };
                }
                break;
            case RankingModule.eCategory.Score://スコア川柳
                d.user.savedata = new ABaaSGs.SendUploadUserData_SaveData() {
                    high_score = score,
                    paly_time = milli_second,
                    use_chara = use_chara,
                    max_combo = max_combo,
                    total_vs = total_vs,
                    total_win = total_win
                };
                break;
        }

        // One play-log entry covers the time from the last successful BeginPlay to now and the
        // credits counted in use_credit.
        d.user.playlogs = new ABaaSGs.SendUploadUserData_User_PlayLog[1];
        //use_charaとは別の使用キャラクター番号
        int use_player_chara = StageMgr.GetSelectCharaIndex(StageMgr.Side.P1);
        // In the two online scenes the character comes from the online match instead of the P1
        // selection.
        if (GameMgr.Instance.Scene == GameDefine.eScene.OnlineMatchingTokoton
            || GameMgr.Instance.Scene == GameDefine.eScene.OnlinePuzzleVS)
        {
            use_player_chara = SingletonMonoBehaviour<StageMgr>.Instance.OnlineVSUseChara;
        }
        var op = new ABaaSGs.SendUploadUserData_User_PlayLog_OptionData( use_player_chara );
        d.user.playlogs[0] = new ABaaSGs.SendUploadUserData_User_PlayLog(start_time, DateTime.Now,use_credit, JsonUtility.ToJson(op));

        d.rankings = null;

        // Rankings are sent only for card holders; guests upload save data and the play log only.
        if (IsValidAimeData())
        {
            ABaaSGs.SendUploadUserData_Ranking rankings = new ABaaSGs.SendUploadUserData_Ranking();
            rankings.ranking_id = (int)rcategory;
            switch ( rcategory )
            {
                // For Total, sub_score and the optional text come from RankingData with score,
                // time and combo; for Score, the consecutive win count fills both score fields.
                case RankingModule.eCategory.Total://トータルランキング
                    rankings.score = (uint)score;
                    rankings.sub_score = RankingData.CalcRankScore(score, milli_second, max_combo, 0);
                    rankings.optional_data = "" + RankingData.CalcDetailScore(score, milli_second, max_combo,0);
                    break;
                case RankingModule.eCategory.Score://スコア川柳
                    rankings.score = consecutive_wins;
                    rankings.sub_score = consecutive_wins;
                    rankings.optional_data = "" + RankingData.CalcDetailScore((int)consecutive_wins, 0, use_chara, 0);
                    break;
            }
            // filter1 is the character passed in and filter2 the location ID from the library.
            rankings.filter1 = use_chara;
            rankings.filter2 = (int)ApmDll.Auth.GetLocationId();
            rankings.filter3 = 0;
            d.rankings = new ABaaSGs.SendUploadUserData_Ranking[1] { rankings };
        }

        return Apm3ABaaSGsModule.Instance.UploadUserData(d, true, (ABaaSGs.ABAASGS_STATUS status,string recvJson) => {
            // Failure is judged by status, libStatus or an empty body; card holders then see the
            // save-error message.
            if ((Apm3ABaaSGsModule.ISApiSuccess(status) == false) || (status.libStatus != 0) || recvJson.Length == 0)
            {
                if (IsValidAimeData())
                {//Aimeデータがあるのに失敗した
                    Apm3MessageWindow.Instance.SetDisp("プレイヤーデータを保存できませんでした。", 0.2f, 5.0f);
                }
            }
            else
            {
                var response= JsonUtility.FromJson<ABaaSGs.ResponseUserAll>(recvJson);
            }
        });
    }
    /// <summary>
    /// ABaaSGs側のゲーム終了処理（プレイデータだけ入る）
    /// </summary>
    /// <returns>送信状態</returns>
    public ABaaSGs.ABAASGS_STATUS ABaaSGsEndPlay()
    {//ゲーム終了
        // Uploads the stored savedata as it is with one play-log entry and no rankings, using the
        // P1 character selection.
        ABaaSGs.ABAASGS_STATUS chk = CheckUserDataUploadMiss();
        if (chk != null)
        {
            return chk;
        }
        ABaaSGs.SendUploadUserData i = new ABaaSGs.SendUploadUserData();
        i.user.user_id = abaasgs_user_data.user.user_id;
        i.user.name = abaasgs_user_data.user.name;
        i.user.savedata = abaasgs_user_data.user.savedata;
        i.rankings = null;

        i.user.playlogs = new ABaaSGs.SendUploadUserData_User_PlayLog[1];
        var op = new ABaaSGs.SendUploadUserData_User_PlayLog_OptionData( StageMgr.GetSelectCharaIndex(StageMgr.Side.P1) );
        i.user.playlogs[0] = new ABaaSGs.SendUploadUserData_User_PlayLog(start_time, DateTime.Now,use_credit,JsonUtility.ToJson(op));

        return Apm3ABaaSGsModule.Instance.UploadUserData(i, true, (ABaaSGs.ABAASGS_STATUS status,string recvJson) => {
            if ((Apm3ABaaSGsModule.ISApiSuccess(status) == false) || (status.libStatus != 0) || recvJson.Length == 0)
            {
                if (IsValidAimeData())
                {//Aimeデータがあるのに失敗した
                    Apm3MessageWindow.Instance.SetDisp("プレイヤーデータを保存できませんでした。", 0.2f, 5.0f);
                }
            }
            else
            {
                var response = JsonUtility.FromJson<ABaaSGs.ResponseUserAll>(recvJson);
            }
        });
    }
    /// <summary>
    /// プレイ継続中データをとばしておく。
    /// </summary>
    public void KeepPlayABaaSgs()
    {
        // Sent only when a user with a non-zero ID is loaded, card or guest; the reply is not
        // read.
        if (IsValidABaaSGsData(false))
        {//AIMEかABaaSGsのID持っていたら
            ABaaSGs.SendKeepPlayAll keep_play = new ABaaSGs.SendKeepPlayAll();
            keep_play.user = new ABaaSGs.SendKeepPlayAll_User();
            keep_play.user.user_id = abaasgs_user_data.user.user_id;
            Apm3ABaaSGsModule.Instance.KeepPlay(JsonUtility.ToJson(keep_play), (ABaaSGs.ABAASGS_STATUS status,string result_json) => {
                //ここに結果の入った何かが帰ってはくる。（まあ使ったところで
            });
        }
    }

	#endregion

	#region デバイスの状態確認
    /// <summary>
    /// アプリケーションを終了するかどうか
    /// </summary>
	public bool IsExitGame()
    {
        // The game test never exits here. The library's exit request is honoured only in idle or
        // demo states, so a play in progress keeps running, while a library error ends the app in
        // any other state.
        if (ModuleState == eState.GameTest)
        {//テスト中は無視
            return false;
        }
        if (ModuleState == eState.Idol || ModuleState == eState.Advertise)
        {
            if (ApmDll.Core.IsExitNeeded())
            {
                return true;
            }
        }
        if (ApmDll.Error.IsOccurred())
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// ゲーム終了時処理
    /// コルーチンからコールされないことを前提
    /// </summary>
    void ExitGame()
    {
        // Only the two exit states tell the library how the game ended, true for test mode; the
        // coin hook is removed before the listener lists are dropped and the library freed.
        Apm3Debug.AddLog("APM3のプレイ終了処理:" + _state.ToString());
        switch (_state)
        {
            case eState.ExitGoTestMode:
                ApmDll.Core.ExitGame( true );//テストモード終了
                break;
            case eState.ExitAppication:
                ApmDll.Core.ExitGame( false );//アプリケーション終了
                break;
        }
        ApmDll.Credit.ResetCoinInHook();
        credit_hock_cb_list = null;
        emoney_hock_cb_list = null;
        UnloadDll();
    }
    /// <summary>
    /// ゲーム終了準備処理
    /// </summary>
    IEnumerator PreparationExitGame()
    {
        // Waits about one second of frame time before setting NeedExit. wait_time_disp starts at
        // 99 so the first frame always logs, e.g. 1.0 minus 0.016 gives 0.984, logged as 0;
        // FixedUpdate picks up the flag afterwards.
        Apm3Debug.AddLog("APM3のプレイ終了準備処理:" + _state.ToString());
        float wait_time = 1.0f;
        int wait_time_disp = 99;
        while (true)
        {
            wait_time -= Time.deltaTime;
            if (wait_time < 0.0f )
            {
                break;
            }
            if (wait_time_disp != (int)wait_time)
            {
                wait_time_disp = (int)wait_time;
                Apm3Debug.AddLog(string.Format("アプリ終了まであと...{0}秒", wait_time_disp));
            }
            yield return null;
        }
        eixt_proc_flag = eExitState.NeedExit;
    }
    #endregion デバイスの状態確認

    #region クレジットテキスト表示関係

    /// <summary>
    /// These credit text methods do nothing until InitUI has created _apm3UI.
    /// </summary>
    public void SetCreditTextObjectVisible(bool v)
    {
        if (_apm3UI != null)
        {
            _apm3UI.gameObject.SetActive(v);
        }
    }
    public void SetCreditTextPos(Vector2 pos)
    {
        if (_apm3UI != null)
        {
            _apm3UI.SetMainTextPos(pos);
        }
    }
    public void SetCreditTextVisible(bool v, bool last_value = false)
    {
        if (_apm3UI != null)
        {
            _apm3UI.SetMainTextVisible(v, last_value);
        }
    }
    public void SetCreditTextMode( Apm3UI.eTitleMode mode )
    {
        if (_apm3UI != null)
        {
            _apm3UI.TextMode = mode;
        }
    }
    #endregion

    #region サービススイッチ関係
    public bool IsServiseDown()
    {
        if (ApmDll.Input.IsOnNow(ApmDll.Input.InputSwitch.Service))
        {
            return true;
        }
        return false;
    }
    #endregion

    #region コンテニューウィンドウ
    /// <summary>
    /// The state is set before Init so FixedUpdate starts updating the continue window;
    /// _apm3Continue exists only after InitUI.
    /// </summary>
    public void SetContinueMode()
    {
        SetState(eState.Continue);
        _apm3Continue.Init();
    }
    #endregion

    #region Aimeカードの読込

    /// <summary>
    /// デバイスのAimeカード読込UI表示フラグを返す
    /// </summary>
    /// <returns>表示中ならtrue</returns>
    public bool IsExtendUIEnable()
    {
        // True from CreateAimeLoadUI until ExitAimeLoad destroys the UI.
        if (_aime_ui_obj != null)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Aimeカード読み込みUIを作成し、親ノードを指定してアクティブにする
    /// </summary>
    public void CreateAimeLoadUI(bool card_check_mode, Transform parent )
    {
        // Does nothing while the e-money main window is open. Otherwise it loads the ten digit
        // sprites con_num_0 to con_num_9 for the UI, enters AimeLoad, which freezes the demo
        // timer, and hides the credit text.
        if (ApmDll.Emoney.IsOpenMainWindow())
        {//電子マネーがServiceメニューに入っていたら
            return ;
        }
        var num = new Sprite[10];
        for(int i = 0; i < 10; ++i)
        {
            num[i] = SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite(string.Format("con_num_{0}", i));
        }
        var obj= GameObject.Instantiate(Resources.Load("apm3/AimeLoadUI") as GameObject);
        obj.transform.SetParent(parent, false);
        _aime_ui_obj = obj.GetComponent<Apm3AimeLoad>();
        _aime_ui_obj.Init(card_check_mode,num);
        SetState(eState.AimeLoad);
        SetCreditTextVisible(false, true);
    }

    /// <summary>
    /// Aimeカード読み込みウィンドウをキャンセル
    /// </summary>
    public void ExitAimeLoad()
    {
        // Returns to Idol even when no UI existed.
        if (_aime_ui_obj != null)
        {
            GameObject.Destroy(_aime_ui_obj.gameObject);
        }
        _aime_ui_obj = null;
        SetState(eState.Idol);
    }
    
    /// <summary>
    /// Aimeカード読み込み中かどうか。
    /// ウィンドウがキャンセル、読み込み終了したら内部でKillする
    /// </summary>
    /// <returns>読み込みUIがあればtrue</returns>
    public bool IsRuningAimeLoadUI(System.Action<bool> end_callback=null)
    {
        // Poll once per frame. On the frame the UI reports IsOutOfLoad it is destroyed, the
        // callback gets whether a valid card was read, and true is still returned; later calls
        // return false.
        if (_aime_ui_obj != null)
        {
            if (_aime_ui_obj.IsOutOfLoad)
            {//終わったので消します。
                ExitAimeLoad();
                if(end_callback!=null){ end_callback(IsValidAimeData()); }
            }
            return true;
        }
        return false;
    }

    #endregion

    #region ユーザーデータ
    /// <summary>
    /// AIMEとABaaSGsのゲスト以外ユーザーを削除する
    /// </summary>
    public void InitAimiAndABaaSGsData()
    {
        // Card data becomes an empty AimeResult and user data a new ResponseUserAll.
        SetAimeData(null);
        abaasgs_user_data = new ABaaSGs.ResponseUserAll();
    }
    /// <summary>
    /// AIMEのデータを上書きする
    /// </summary>
    public void SetAimeData(Apm3Const.AimeResult src_data)
    {
        // Null becomes an empty AimeResult so _aime_data is not null afterwards; other values are
        // stored by reference.
        if ( src_data == null )
        {
            _aime_data = new Apm3Const.AimeResult();
            return;
        }
        _aime_data = src_data;//上書き
    }
    #endregion

    #region ランキング送信


    /// <summary>
    /// 静かになるゲーム川柳用
    /// </summary>
    /// <param name="win_num">連勝数</param>
    /// <param name="chara_idx">使用キャラ</param>
    /// <returns>送信状態</returns>
    public ABaaSGs.ABAASGS_STATUS SendRankingConsecutiveWin( uint win_num, int chara_idx)
    {
        // Score-category upload: the stored savedata values are passed back with the win count, so
        // the savedata sent carries the stored values with this character.
        ABaaSGs.ABAASGS_STATUS chk = CheckUserDataUploadMiss();
        if (chk!=null)
        {
            return chk;
        }
        return SendRanking( abaasgs_user_data.user.savedata.high_score,
            abaasgs_user_data.user.savedata.paly_time,
            abaasgs_user_data.user.savedata.max_combo,
            abaasgs_user_data.user.savedata.total_vs,
            abaasgs_user_data.user.savedata.total_win,
            chara_idx, win_num,
            RankingModule.eCategory.Score);
        
    }
    #endregion ランキング送信
    /// <summary>
    /// Sends the GetKychipID value, or the card ID as decimal text when a valid card is present,
    /// e.g. 12345 becomes "12345". On libStatus 0 the converted ID is stored in _aime_data, and
    /// complete_act runs on success and failure alike.
    /// </summary>
    public void ConvertAimeID( System.Action<ABaaSGs.ABAASGS_STATUS,string> complete_act )
    {
        ABaaSGs.SendConvertIDAll encode = new ABaaSGs.SendConvertIDAll();
        //Kychip入れておく、Aimeデータ取れたら入れ直す
        encode.code = ApmDll.ApmSystem.GetKychipID();
        if (IsValidAimeData())
        {//AIMEID置き換える
            encode.code = ""+GetAimeID();
        }

        Apm3ABaaSGsModule.Instance.ConvertId(encode, (ABaaSGs.ABAASGS_STATUS status,string json) => {
            if (status.libStatus == 0)
            {
                ABaaSGs.ResponceConvertIDAll id = JsonUtility.FromJson<ABaaSGs.ResponceConvertIDAll>(json);
                _aime_data.SetConvertAimeID(id.user_id);
            }
            if (complete_act != null) { complete_act(status, json); }
        });
    }
    #region クレジット関係処理
    public bool IsFreePlay()
    {
        return ApmDll.Credit.IsFreePlay();
    }
    /// <summary>
    /// クレジット枚数を返す
    /// </summary>
    /// <returns>クレジット枚数</returns>
    public uint GetCredit()
    {
        return ApmDll.Credit.GetCredit();
    }
    /// <summary>
    /// ゲームプレイ中に支払い処理を行うかどうかの関数
    /// フリーブレイなら支払いすること自体なし
    /// </summary>
    /// <param name="count">支払うクレジット数</param>
    /// <returns>支払えたらtrue</returns>
    public bool PayGameCost(ulong count)
    {
        // Free play returns true without asking the library to charge.
        if (IsFreePlay())
        {
            return true;
        }
        return ApmDll.Credit.PayGameCost(count);
    }
    /// <summary>
    /// Asks the library directly; unlike PayGameCost it has no free-play shortcut.
    /// </summary>
    public bool IsGameCostEnough(uint need_credit)
    {
        return ApmDll.Credit.IsGameCostEnough(need_credit);
    }
    #endregion

    #region 入力処理関連
    public bool IsOnNow(ApmDll.Input.InputSwitch sw)
    {
        return ApmDll.Input.IsOnNow(sw);
    }
    #endregion

    /// <summary>
    /// APM3の締め時間をチェック
    /// </summary>
    public Apm3Const.eClosingState GetClosingState()
    {
        return _closing_state;
    }
    
    /// <summary>
    /// APM3側からの締め時刻を取り出す
    /// </summary>
    /// <returns>締め時刻までの残り時間</returns>
    public System.TimeSpan GetClosingTimeSpan()
    {
        // Negative after closing time; in the IGNORE state closing_dtime was never set.
        return (closing_dtime - DateTime.Now);
    }

    /// <summary>
    /// 闘った回数に絡めるプレイ回数系
    /// NORMAL/vsCPU/VS2Pに逃げないなら加算。
    /// </summary>
    /// <param name="add">加算する回数</param>
    public uint SetABaaSGsSaveDataTotalBattleNum(uint add)
    {
        // Adds only when a card and user data are both valid and returns the new total; otherwise
        // returns 0 with no change. The count is unsigned, so it wraps past uint.MaxValue.
        if (IsValidABaaSGsData(true))
        {//IDあれば
            abaasgs_user_data.user.savedata.total_vs += add;
            return abaasgs_user_data.user.savedata.total_vs;
        }
        return 0;
    }
    /// <summary>
    /// 勝った回数を加算する
    /// </summary>
    public uint SetABaaSGsSaveDataTotalWinNum(uint add)
    {
        // Same rules as the battle count, applied to wins.
        if (IsValidABaaSGsData(true))
        {//IDあれば
            abaasgs_user_data.user.savedata.total_win += add;
            return abaasgs_user_data.user.savedata.total_win;
        }
        return 0;
    }
}
