/*
 * Lets the player play a solo puzzle while waiting for an online opponent, then exchanges
 * character, seed, name, win streak and colour flags and starts the versus scene. InitLastProc
 * builds the outgoing packet and the matching UI. Each UpdateExec first runs UpdateMatching, which
 * pumps the connection module, restarts matchmaking when it exits and runs a host-sends-first
 * handshake with frame-counted timeouts. While bit_flag is nonzero the solo game is frozen;
 * otherwise the solo puzzle, the countdown and the hold-Start exit gauge run. A solo loss only
 * resets the board, and the session ends when the countdown runs out or the player confirms exit,
 * after which Apm3EndProc either submits a ranking or reloads this scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using static GameDefine;

public class SceneOnlineMatchingTokoton : SceneTokotonPuzzle
{
    // 双方データ共有時の処理やりとり
    [SerializeField, Custom.Disable] OnlineVSModule.P2PData my_data = new OnlineVSModule.P2PData();
    OnlineVSModule.P2PData recv_data = null;


    /// <summary>
    /// Zero while idle, BIT_FLAG_CONNECT (8) once a peer connects, then bit_flag_mysend |
    /// bit_flag_recv_data (3) once both packets are exchanged; any nonzero value makes UpdateExec
    /// stop before the solo game.
    /// </summary>
    [SerializeField, Custom.Disable] int bit_flag = 0;
    const int bit_flag_mysend = 1 << 0;
    const int bit_flag_recv_data = 1 << 1;
    const int bit_flag_sync_wait = 3;
    const int BIT_FLAG_CONNECT = 1 << 3;

    /// <summary>
    /// Set when matchmaking is being wound down, either by the countdown falling below 11 or by the
    /// exit menu; UpdateMatching then does nothing.
    /// </summary>
    [SerializeField, Custom.Disable] bool exit_mathcing = false;
    /// <summary>
    /// Counts host reply timeouts; it is reset to 0 only when a connection drops after bit_flag
    /// became nonzero.
    /// </summary>
    int retry_count = 0;     // 接続をやり直した回数
    const int SEND_RETRY_COUNT_MAX = 5;     // 最大リトライ数
    /// <summary>
    /// Counted in UpdateMatching calls that pass the fade and mode checks, so the limits below are
    /// frames, not seconds.
    /// </summary>
    int retry_timer = 0;     // データ送信からの時間
    const int SEND_RETRY_TIMER_MAX = 100;   // 一定フレーム経っても相手が来ないならはじく
    const int RECV_RETRY_TIMER_MAX = 1000;   // 一定フレーム経っても相手が来ないならはじく

    public enum eNeedState
    {
        None,
        Confirm,        // 対戦相手に自分の情報が送れた
        ChangeScene,    // 双方データ共有済みで対戦シーンへ移行
    }

    // マッチングストップモーション
    Image _matching_exit_base;                                 // マッチング終了ゲージのベースイメージ。
    Image _matching_exit_gauge;                                 // マッチング終了ゲージイメージ。
    /// <summary>
    /// Seconds Start has been held without release; divided by 12 to fill the exit gauge.
    /// </summary>
    [SerializeField, Custom.Disable] float matching_exit_holde_time;
    [SerializeField, Custom.Disable] eMatchingExitState mexit_state = eMatchingExitState.None;
    /// <summary>
    /// The exit gauge appears only once MattchingRemainTime falls below this many seconds.
    /// </summary>
    [SerializeField, Custom.Disable] private float _matching_exit_enable_time = 600;
    enum eMatchingExitState
    {
        None,
        ExitWait,
        Exit,
    }

    // マッチング通信開始時のメッセージがまだ処理されてないかどうかをチェック
    bool _matching_mes_flag = false;

    // ピース落下はノーマルモード扱い
    protected override StageMgr.ePlayMode DropPiceMode
    {
        // The solo game during matching drops pieces as in Normal mode; OnlineVersus is set only
        // just before the versus scene loads.
        get
        {
            return StageMgr.ePlayMode.Normal;
        }
    }

    /// <summary>
    /// マッチング通信に必要なスタート時データ初期化
    /// </summary>
    private void InitMatchingData()
    {
        // あらためて、じぶんキャラで接続モジュールを初期化
        SingletonMonoBehaviour<OnlineVSModule>.Create("OnlineVSModule", GameMgr.Instance.transform);
        // InitLastProc calls this before InitVSCountUI and SetConvWinNum, which read
        // ConsecutiveWin from the module created here.
        SingletonMonoBehaviour<OnlineVSModule>.Instance.Init();

        // あらためて、じぶんキャラの通信データを作る
        my_data.select_chara = (byte)SingletonMonoBehaviour<StageMgr>.Instance.OnlineVSUseChara;  // 自分選んでるキャラでOK
        my_data.data_kind = 1;              // キャラセレとしての送信
        my_data.need_state = (byte)eNeedState.None;       // 全体状況 未決定
        my_data.SetPlayerName(SingletonMonoBehaviour<Apm3Module>.Instance.GetUserName(),ApmDll.Auth.GetLocationName());
        my_data.SetConsecutiveWin(SingletonMonoBehaviour<OnlineVSModule>.Instance.ConsecutiveWin);
        my_data.SetCottonArrivalColorFlag(SingletonMonoBehaviour<StageMgr>.Instance.GetCottonColorArrivalData(2));
        my_data.random_seed = (System.UInt32)UnixTime.Now(); // 使用するランダムシード、こっちから指定して相手と共有する

        Apm3Debug.AddLog(string.Format("自分のキャラ:{0} ランダムシード:{1} データサイズ:{2}", my_data.select_chara, my_data.random_seed, OnlineVSModule.SendDataSize));
        Apm3Debug.AddLog("名前:" + my_data.GetPlayerName());
        SetVSName(my_data.GetPlayerName(), "");

        // マッチング前にモチベ保存
        SingletonMonoBehaviour<Apm3Module>.Instance.KeepPlayABaaSgs();
    }

    /// <summary>
    /// マッチング時の通信処理。まだ対戦を始められるか調べる。
    /// </summary>
    private void UpdateMatching()
    {
        // フェード処理の終了待ち
        if (!GameMgr.Instance.IsAllFadeFinish())
        {
            return;
        }

        // Main状態のみ処理を進める
        if (GameMgr.Instance.Mode != GameMgr.eMode.Main)
        {
            return;
        }

        if (exit_mathcing == true)
        {
            return;
        }
        // やる必要あるかブッ通信チェック
        if (SingletonMonoBehaviour<OnlineVSModule>.Instance.IsValid() == true)
        {
            // 通信タスクだけ動かす
            SingletonMonoBehaviour<OnlineVSModule>.Instance.UpdateSelf();
            // When the module has finished a session, matchmaking is requested again and bit_flag
            // is cleared, so the player keeps waiting for a new opponent.
            if (SingletonMonoBehaviour<OnlineVSModule>.Instance.IsEixt() == true)
            {
                SingletonMonoBehaviour<OnlineVSModule>.Instance.RequestMatching();
                bit_flag = 0;

                return;
            }

            // 接続できるか中の表示
            if (_matching_mes_flag == false)
            {
                if (SingletonMonoBehaviour<OnlineVSModule>.Instance.IsMatching())
                {
                    SingletonMonoBehaviour<Apm3MessageWindow>.Instance.SetDisp("相手と接続中です。", 0.2f, 600);
                    _matching_mes_flag = true;
                    exit_confirm_menu.SetActive(false);
                }
            }
            else
            {
                // The failure message shows only after the connecting message was shown, and
                // clearing the flag lets a later attempt show it again.
                if ((SingletonMonoBehaviour<OnlineVSModule>.Instance.IsMatching()==false))
                {
                    // 接続失敗を表示
                    SingletonMonoBehaviour<Apm3MessageWindow>.Instance.SetDisp("相手との接続に失敗しました。", 0.2f, 3);
                    _matching_mes_flag = false;
                    exit_confirm_menu.SetActive(false);
                }
            }

            // 接続プロセス
            if (SingletonMonoBehaviour<OnlineVSModule>.Instance.IsP2PConnect() == true)
            {
                // The menu is hidden, and the nonzero bit_flag set next stops the solo game and
                // the exit gauge until the link resolves.
                exit_confirm_menu.SetActive(false);
                if (bit_flag == 0)
                {
                    bit_flag = BIT_FLAG_CONNECT;
                }
                if (SingletonMonoBehaviour<OnlineVSModule>.Instance.IsHost() == true)
                {
                    // ホストは先にデータを送る
                    if (my_data.need_state == (byte)eNeedState.None)
                    {
                        // データをセットして送信予約
                        SingletonMonoBehaviour<OnlineVSModule>.Instance.SetSendData(my_data);

                        // 送信処理走った
                        my_data.need_state = (byte)eNeedState.Confirm;
                        // The timeout count starts from the send.
                        retry_timer = 0;
                    }
                    else if (my_data.need_state == (byte)eNeedState.Confirm)
                    {
                        // 受信データが来たら始める
                        OnlineVSModule.P2PData recv_d = SingletonMonoBehaviour<OnlineVSModule>.Instance.RecvData(0);
                        if (recv_d != null)
                        {
                            // Packets of another kind are logged and ignored, and they do not stop
                            // the timeout below.
                            if (recv_d.data_kind != 1)
                            {
                                Apm3Debug.AddLog(string.Format("ほすとへ謎データが送られてきた:{0}", recv_d.data_kind));
                            }
                            else
                            {
                                recv_data = recv_d;
                                Apm3Debug.AddLog(string.Format("相手のキャラ:{0}", recv_data.select_chara));
                                bit_flag = bit_flag_mysend | bit_flag_recv_data;
                                my_data.need_state = (byte)eNeedState.ChangeScene;
                                // Returning here leaves the scene change to the next frame, when
                                // need_state is ChangeScene and only the bit_flag check below
                                // runs.
                                return;
                            }
                        }

                        // ココにタイムアウトの検出を挟む
                        retry_timer++;
                        if (retry_timer > SEND_RETRY_TIMER_MAX)
                        {
                            // データ送ってからしばらくしても相手が反応しない、接続してるけど同じホストがいた？
                            // 一定回数繰り返したら諦めて最初からやる
                            my_data.need_state = (byte)eNeedState.None;
                            retry_timer = 0;
                            retry_count++;
                            if (retry_count > SEND_RETRY_COUNT_MAX)
                            {
                                Apm3Debug.AddLog("ホストはクライアントが反応しないのでマッチング待機へ");
                                SingletonMonoBehaviour<OnlineVSModule>.Instance.NeedEndConnect();
                            }
                        }
                    }
                }
                else
                {
                    // クライアントは受信した上で自分のデータを送る
                    if (my_data.need_state == (byte)eNeedState.None)
                    {
                        OnlineVSModule.P2PData recv_d = SingletonMonoBehaviour<OnlineVSModule>.Instance.RecvData(0);
                        if (recv_d != null)
                        {
                            recv_data = recv_d;
                            Apm3Debug.AddLog(string.Format("相手のキャラ:{0} ランダムシード:{1}", recv_data.select_chara, recv_data.random_seed));

                            // 接続状況把握できたので自分のキャラセレデータを送る
                            SingletonMonoBehaviour<OnlineVSModule>.Instance.SetSendData(my_data);
                            my_data.need_state = (byte)eNeedState.Confirm;
                            bit_flag = bit_flag_mysend | bit_flag_recv_data;
                        }
                        else
                        {
                            // ココにタイムアウトの検出を挟む
                            retry_timer++;
                            // The client never resends; after more than 1000 frames without any
                            // packet it ends the connection and the module returns to waiting.
                            if (retry_timer > RECV_RETRY_TIMER_MAX)
                            {
                                // データ送ってからしばらくしても相手が反応しない、接続してるけど同じホストがいた？
                                // 一定回数繰り返したら諦めて最初からやる
                                Apm3Debug.AddLog("クライアントはホストがデータ送って来ないのでマッチング待機へ");
                                SingletonMonoBehaviour<OnlineVSModule>.Instance.NeedEndConnect();
                            }
                        }
                    }
                }

                // 対戦シーンへ移行
                if (bit_flag == (bit_flag_mysend | bit_flag_recv_data))
                {
                    if (SingletonMonoBehaviour<OnlineVSModule>.Instance.IsHost() == true)
                    {
                        Apm3Debug.AddLog(string.Format("私がホスト P1:{0} P2:{1}", my_data.select_chara, recv_data.select_chara));
                        SingletonMonoBehaviour<StageMgr>.Instance.SetSelectData(StageMgr.Side.P1, my_data.select_chara);
                        SingletonMonoBehaviour<StageMgr>.Instance.SetSelectData(StageMgr.Side.P2, recv_data.select_chara);
                        SingletonMonoBehaviour<StageMgr>.Instance.SetMTSeed(my_data.random_seed, recv_data.random_seed);
                        SingletonMonoBehaviour<OnlineVSModule>.Instance.SetUserName(StageMgr.Side.P1, my_data.GetPlayerName(),SingletonMonoBehaviour<OnlineVSModule>.Instance.ConsecutiveWin);
                        SingletonMonoBehaviour<OnlineVSModule>.Instance.SetUserName(StageMgr.Side.P2, recv_data.GetPlayerName(),recv_data.GEtConsecutiveWin());
                    }
                    else
                    {
                        Apm3Debug.AddLog(string.Format("相手ががホスト P1:{0} P2:{1}", my_data.select_chara, recv_data.select_chara));
                        SingletonMonoBehaviour<StageMgr>.Instance.SetSelectData(StageMgr.Side.P1, recv_data.select_chara);
                        SingletonMonoBehaviour<StageMgr>.Instance.SetSelectData(StageMgr.Side.P2, my_data.select_chara);
                        SingletonMonoBehaviour<StageMgr>.Instance.SetMTSeed(recv_data.random_seed, my_data.random_seed);
                        SingletonMonoBehaviour<OnlineVSModule>.Instance.SetUserName(StageMgr.Side.P1, recv_data.GetPlayerName(), recv_data.GEtConsecutiveWin());
                        SingletonMonoBehaviour<OnlineVSModule>.Instance.SetUserName(StageMgr.Side.P2, my_data.GetPlayerName(),SingletonMonoBehaviour<OnlineVSModule>.Instance.ConsecutiveWin);
                    }
                    // Set before the scene change so the versus scene starts with it.
                    SingletonMonoBehaviour<OnlineVSModule>.Instance.SetSyncDiffFrame(2);

                    SetCottonSelectData(SingletonMonoBehaviour<OnlineVSModule>.Instance.IsHost());

                    string[] n = SingletonMonoBehaviour<OnlineVSModule>.Instance.GetUserName();
                    Apm3Debug.AddLog("プレイヤー名 P1:" + n[0] + " P2:" + n[1]);
                    // OnlineVSモードにしてから対戦シーンへ
                    SingletonMonoBehaviour<StageMgr>.Instance.SetPlayMode(StageMgr.ePlayMode.OnlineVersus);
                    GameMgr.Instance.ChangeScene(GameDefine.eScene.OnlinePuzzleVS);

                    // 接続メッセージを消す
                    SingletonMonoBehaviour<Apm3MessageWindow>.Instance.SetUnDisp();
                }
            }
            else
            {
                // A drop is reported only if a peer had connected; clearing bit_flag resumes the
                // solo game, and clearing retry_count gives the next peer fresh retries.
                if (bit_flag != 0)
                {
                    // 接続失敗を表示
                    SingletonMonoBehaviour<Apm3MessageWindow>.Instance.SetDisp("相手との接続に失敗しました。", 0.2f, 3);
                    Apm3Debug.AddLog("誰かとマッチングしたけど切れました");
                    bit_flag = 0;
                    retry_count = 0;
                }
            }
        }
    }

    /// <summary>
    /// StageMgrにキャラセレで選ばれたコットンのデータを保存
    /// </summary>
    /// <param name="is_host"></param>
    private void SetCottonSelectData(bool is_host)
    {
        // Uses the same host-is-P1 rule as the side assignment, and needs recv_data to be filled
        // first.
        if (is_host)
        {
            SingletonMonoBehaviour<StageMgr>.Instance.SetCottonArrivalColorFlag(StageMgr.Side.P1, my_data.GetCottonArrivalColorFlag());
            SingletonMonoBehaviour<StageMgr>.Instance.SetCottonArrivalColorFlag(StageMgr.Side.P2, recv_data.GetCottonArrivalColorFlag());
        }
        else
        {
            SingletonMonoBehaviour<StageMgr>.Instance.SetCottonArrivalColorFlag(StageMgr.Side.P1, recv_data.GetCottonArrivalColorFlag());
            SingletonMonoBehaviour<StageMgr>.Instance.SetCottonArrivalColorFlag(StageMgr.Side.P2, my_data.GetCottonArrivalColorFlag());
        }
    }

    /// <summary>
    /// Exit confirmation menu; while it is active PuzzleUpdate is skipped and the pad drives the
    /// yes/no choice.
    /// </summary>
    private GameObject exit_confirm_menu;

    // アイメニュー選択ボタン
    private MenuButton[] aime_menu_btns = new MenuButton[2];

    // 接続をキャンセルするかどうかの確認UI
    protected void InitAimeMenuBtn()
    {
        exit_confirm_menu = layout_front.GetObjectByName("OnlineVSExitMenuGroup").gameObject;

        // メニューボタン関連
        string[] group_path_name = new string[2]{
            "MatchingExitYesGroup",
            "MatchingExitNoGroup",
        };
        string[] text_name = new string[2]{
            "MatchingExitYesText",
            "MatchingExitNoText",
        };
        aime_menu_btns = new MenuButton[group_path_name.Length];
        for (int i = 0; i < group_path_name.Length; i++)
        {
            MenuButton mb = layout_front.GetObjectByName(group_path_name[i]).gameObject.AddComponent<MenuButton>();
            mb.InitForChiledByTextMode("btn_1", "btn_2", "btn_2_light", text_name[i]);
            mb.SetState(MenuButton.eState.UnSelect);
            aime_menu_btns[i] = mb;
            aime_menu_btns[i].AddCGroup();
        }

        // テキストフォント
        Text tx_exit_confirm = layout_front.GetObjectByLabel("matching_exit_confirm_text").gameObject.GetComponent<Text>();
        // If the label has no Text component, the font and outline are skipped.
        if (tx_exit_confirm != null)
        {
            tx_exit_confirm.font = Resources.Load("mplus-2c-bold") as Font;
            var ol2 = tx_exit_confirm.gameObject.AddComponent<Outline>();
            ol2.effectColor = new Color(1, 0.701885f, 0.3160377f, 1);
        }

        // A 2500 by 2500 tinted panel; SetAsFirstSibling places it before the menu's other
        // children, so Unity UI draws it behind the buttons.
        GameObject black_bg = new GameObject("black_bg");
        black_bg.transform.SetParent(exit_confirm_menu.transform, false);
        black_bg.transform.SetAsFirstSibling();
        Image bl = black_bg.AddComponent<Image>();
        bl.rectTransform.sizeDelta = new Vector2(2500, 2500);
        bl.color = new Color(0.3529412f, 0.2980392f, 0.254902f, 0.6f);
    }

    /// <summary>
    /// PuzzleManager初期化終わり
    /// </summary>
    protected override void InitLastProc()
    {
        // Base setup must finish before this scene swaps layout sprites and adds its own UI.
        base.InitLastProc();

        // Must run before InitVSCountUI and SetConvWinNum, which read ConsecutiveWin from the
        // module this creates.
        InitMatchingData();

        // ライフはプレイヤー個人ごと
        layout_front.GetObjectByName("VSLifeGroup").gameObject.SetActive(true);
        InitVSCountUI(true, SingletonMonoBehaviour<OnlineVSModule>.Instance.ConsecutiveWin);
        // Draws the starting remaining time before the first frame; it also subtracts that frame's
        // deltaTime.
        UpdatePlaytime();
        InitMatchingExitImg();

        layout_bg.GetObjectByName("game_time_frame").image.sprite = SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite("game_matching_frame");
        layout_front.GetObjectByName("game_1p").image.sprite = SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite("game_you_1");
        layout_front.GetObjectByName("game_1p").image.SetNativeSize();

        // Sets exit_confirm_menu, which UpdateExec reads every frame.
        InitAimeMenuBtn();

        SetConvWinNum(SingletonMonoBehaviour<OnlineVSModule>.Instance.ConsecutiveWin,true,true);

        // マッチングメッセージを消しておく
        SingletonMonoBehaviour<Apm3MessageWindow>.Instance.SetUnDisp();

    }

    public override void UpdateExec()
    {
        // After the player confirms exit, only the module is pumped until it reports exit; the
        // session then ends as a 1P game over.
        if(mexit_state==eMatchingExitState.ExitWait)
        {
            SingletonMonoBehaviour<OnlineVSModule>.Instance.UpdateSelf();

            if (SingletonMonoBehaviour<OnlineVSModule>.Instance.IsEixt() == true)
            {
                mexit_state = eMatchingExitState.Exit;
                game_step = ScenePuzzle.eStep.GameOver;
                StartCoroutine(ontokotongameover(Board.State.GameOver1P));
            }

            return;
        }

        // やる必要あるかブッ通信チェック
        UpdateMatching();

        // Any nonzero bit_flag freezes the solo game, the exit gauge and the countdown until the
        // versus scene loads or the link drops.
        if (bit_flag != 0)
        {
            return;
        }

        UpdateMathingExitHoled();
        // After a solo loss, play pauses for the 0.5 seconds set in OnGameoverProc.
        if (reset_wait_time > 0)
        {
            reset_wait_time -= Time.deltaTime;
            return;
        }
        // The puzzle pauses while the exit menu is open, but the countdown below still runs.
        if (exit_confirm_menu.activeSelf == false)
        {
            PuzzleUpdate();
        }


        // ゲーム中っぽい処理
        if (game_step == ScenePuzzle.eStep.Play)
        {
            UpdatePlaytime();

            // Below 11 seconds remaining, matchmaking is ended once; the solo game goes on until
            // the countdown reaches 0.
            if (SingletonMonoBehaviour<OnlineVSModule>.Instance.MattchingRemainTime < 11)
            {
                if (exit_mathcing == false)
                {
                    // マッチング終了させる
                    Apm3Debug.AddLog("マッチング終了処理開始");
                    SingletonMonoBehaviour<OnlineVSModule>.Instance.NeedEndConnect();
                    exit_mathcing = true;
                }
            }
        }
        // スコア更新はする。
        UpdateScore();
    }

    /// <summary>
    /// Seconds left in the pause after a solo loss; UpdateExec counts it down by deltaTime.
    /// </summary>
    float reset_wait_time = 0;
    /// <summary>
    /// Keeps a solo loss from ending the session. The board is reset to a single side, its game
    /// over is cancelled, and the step stays at Play. A 0.5 second pause then runs before play
    /// resumes.
    /// </summary>
    protected override void OnGameoverProc(Board.State lose_case)
    {
        // 練習モードっぽいボード一つしか使わない動き仕込む
        _pboard.InitSideOnry(0);
        _pboard.GetBoardOne(0).CancelGameOver();

        reset_wait_time = 0.5f;
        game_step = ScenePuzzle.eStep.Play;
        SoundMgr.Instance.PlayVoice(0, SoundMgr.eVoice.Distube_2, StageMgr.GetSelectCharaIndex(StageMgr.Side.P1));

    }
    /// <summary>
    /// ゲームオーバーになって継続しないとなった時の処理様々。
    /// </summary>
    protected override IEnumerator Apm3EndProc()
    {
        exit_confirm_menu.SetActive(false);
        // Waits one frame after hiding the menu before running the end effects.
        yield return null;
        bool alive = false;

        // 「相手と接続中です」だしたかも
        SingletonMonoBehaviour<Apm3MessageWindow>.Instance.SetUnDisp();

        // 切断終了でかいけいだす
        if (mexit_state == eMatchingExitState.None)
        {
            yield return Apm3ContinueEffect();
            alive = apm3_continue_play;
        }
        else
        {
            alive = true;
        }

        spine_data[21].gameObject.SetActive(false);
        _continue_num.gameObject.SetActive(false);

        if (alive == true)
        {
            // The ranking request starts before the game-over effect and is awaited after it, so
            // the two overlap before the exit to the title.
            var abaas_status = SingletonMonoBehaviour<Apm3Module>.Instance.SendRankingConsecutiveWin((uint)SingletonMonoBehaviour<OnlineVSModule>.Instance.MaxConsecutiveWin, SingletonMonoBehaviour<StageMgr>.Instance.OnlineVSUseChara);
            yield return Apm3GameoverEffect();

            yield return Apm3ABaaSGsModule.WaitComplete(abaas_status);
            ExitProc(PauseAndResultUI.eEndResult.Title);
        }
        else
        {
            yield return Apm3ContinueDecideEffect();

            // Otherwise the module's continue state is reset, P1 is set back to the online
            // character and this scene reloads for a new matching session.
            SingletonMonoBehaviour<OnlineVSModule>.Instance.InitContinue();
            SingletonMonoBehaviour<StageMgr>.Instance.SetSelectData(StageMgr.Side.P1, SingletonMonoBehaviour<StageMgr>.Instance.OnlineVSUseChara);
            GameMgr.Instance.ChangeScene(GameDefine.eScene.OnlineMatchingTokoton);
        }
        yield return null;
    }

    // 残り時間（表示用）更新する処理

    void UpdatePlaytime()
    {
        // The countdown lives on the module, not the scene, and drops by each frame's deltaTime in
        // seconds.
        SingletonMonoBehaviour<OnlineVSModule>.Instance.MattchingRemainTime -= Time.deltaTime;
        if (SingletonMonoBehaviour<OnlineVSModule>.Instance.MattchingRemainTime < 0)
        {
            // Setting GameOver stops UpdateExec from calling this again, so the game-over
            // coroutine starts once.
            game_step = ScenePuzzle.eStep.GameOver;
            StartCoroutine(ontokotongameover(Board.State.GameOver1P));
            return;
        }

        // 表示用残り時間
        System.TimeSpan ts = System.TimeSpan.FromSeconds(SingletonMonoBehaviour<OnlineVSModule>.Instance.MattchingRemainTime);
        // GetDispTime splits the time into three numbers, drawn with three, two and two digits.
        int[] disp_time = RankingData.GetDispTime(ts);

        time_img[1].SetNum(disp_time[0], string.Format("{0:000}", disp_time[0]));
        time_img[2].SetNum(disp_time[1], string.Format("{0:00}", disp_time[1]));
        time_img[3].SetNum(disp_time[2], string.Format("{0:00}", disp_time[2]));

        // total_play_ms receives the remaining time, not the elapsed time.
        total_play_ms = ts.TotalMilliseconds;
    }

    // 残り時間表示の上にかぶせるマッチング終了ゲージを初期化。
    void InitMatchingExitImg()
    {
        // 最初はマッチング終了ゲージを隠しておく
        layout_front.GetObjectByName("OnlineVSCommonGroup").gameObject.SetActive(false);

        // HOLDALLボタン位置を使いまわす
        layout_front.GetObjectByName("OnlineVSCommonGroup").image.rectTransform.anchoredPosition = new Vector2(633, -450);

        _matching_exit_base = layout_front.GetObjectByLabel("matching_exit_base").image;
        _matching_exit_gauge = layout_front.GetObjectByLabel("matching_exit_gauge").image;

        // Both images are enlarged by 1 percent.
        Vector3 scale = new Vector3(1.01f, 1.01f, 1.01f);
        _matching_exit_base.rectTransform.localScale = scale;
        _matching_exit_gauge.rectTransform.localScale = scale;

        // 初期カラー設定。
        _matching_exit_base.color = new Color(1, 1, 1, 0.5f);

        // ゲージイメージのパラメーター指定。
        _matching_exit_gauge.type = Image.Type.Filled;
        _matching_exit_gauge.fillMethod = Image.FillMethod.Horizontal;
        _matching_exit_gauge.fillAmount = 0.0f;
        // The gauge fills left to right from empty as Start is held.
        _matching_exit_gauge.fillOrigin = 0;
    }
    /// <summary>
    /// With init, both buttons are cleared and the choice set to -1. Otherwise left picks 0 (yes)
    /// and right picks 1 (no), left wins if both are pressed, and the move sound plays only when
    /// the choice changes.
    /// </summary>
    void SelectUseAimeCard(bool left, bool right, bool init = false)
    {
        if (init)
        {
            aime_menu_btns[0].SetState(MenuButton.eState.UnSelect);
            aime_menu_btns[1].SetState(MenuButton.eState.UnSelect);
            _exit_confirm_select = -1;
            return;
        }
        if ((left == false) && (right == false))
        {
            return;
        }

        int to = left == true ? 0 : 1;
        aime_menu_btns[0].SetState(to == 0 ? MenuButton.eState.OnSelect : MenuButton.eState.UnSelect);
        aime_menu_btns[1].SetState(to == 1 ? MenuButton.eState.OnSelect : MenuButton.eState.UnSelect);
        if (_exit_confirm_select != to)
        {
            SoundMgr.Instance.PlaySE("se_all", "Ui_Move");
        }
        _exit_confirm_select = to;
    }

    /// <summary>
    /// -1 means no choice; the decide button is ignored until left or right has been pressed.
    /// </summary>
    private int _exit_confirm_select = -1;

    void UpdateMathingExitHoled()
    {
        if (game_step == ScenePuzzle.eStep.GameOver)
        {
            return;
        }

        // While the menu is open it takes all input and the gauge is not updated.
        if (exit_confirm_menu.activeSelf == true)
        {
            PadData pad_d = PadMgr.Instance.GetPad(0);
            SelectUseAimeCard(pad_d.GetKeyDown(PadData.eBtn.ALeft), pad_d.GetKeyDown(PadData.eBtn.ARight));
            if ((TorretroPad.IsDecideBtn(pad_d) == true) && (_exit_confirm_select != -1))
            {
                if (_exit_confirm_select == 0)
                {
                    // サーバーも見に行って待機状態を解く
                    SoundMgr.Instance.PlaySE("se_all", "Ui_Ok");
                    // If the module has already exited, choosing yes only closes the menu.
                    if (SingletonMonoBehaviour<OnlineVSModule>.Instance.IsEixt() == false)
                    {
                        SingletonMonoBehaviour<OnlineVSModule>.Instance.NeedEndConnect();
                        // ExitWait hands control to the top of UpdateExec, which waits for the
                        // module to exit before ending the session.
                        mexit_state = eMatchingExitState.ExitWait;
                        exit_mathcing = true;

                        // まだ終了待機状態
                        SingletonMonoBehaviour<Apm3MessageWindow>.Instance.SetDisp("マッチングを終了中です。", 0.2f, 600);

                    }
                }
                else
                {
                    SoundMgr.Instance.PlaySE("se_all", "Ui_Cancel");
                }

                //ウィンドウを消す
                exit_confirm_menu.SetActive(false);
            }
            return;
        }
        if (SingletonMonoBehaviour<OnlineVSModule>.Instance.MattchingRemainTime < _matching_exit_enable_time)
        {
            if (layout_front.GetObjectByName("OnlineVSCommonGroup").gameObject.activeSelf != true)
            {
                layout_front.GetObjectByName("OnlineVSCommonGroup").gameObject.SetActive(true);
            }
            // マッチング時間が規定値以下かつStartボタンをホールドしている場合
            if (ApmDll.Input.IsOn(ApmDll.Input.InputSwitch.Start))
            {
                matching_exit_holde_time += Time.deltaTime;
            }
            else
            {
                matching_exit_holde_time = 0;
            }

            // While a match is being negotiated the hold is discarded, so exit cannot be requested
            // mid-negotiation.
            if (SingletonMonoBehaviour<OnlineVSModule>.Instance.IsMatching())
            {
                _matching_exit_gauge.fillAmount = 0;
                matching_exit_holde_time = 0;

                // マッチングできた→ウィンドウ消す
                exit_confirm_menu.SetActive(false);
            }
            // 値を調整し表示を操作。
            var fAmount = matching_exit_holde_time / 12.0f;

            _matching_exit_gauge.fillAmount = fAmount;
            _matching_exit_base.fillAmount = 1 - fAmount;

            // holdが12秒を超えたら確認ウィンドウを開く
            if (fAmount > 1)
            {
                SelectUseAimeCard(false, false, true);
                exit_confirm_menu.SetActive(true);
            }
        }
    }
}
