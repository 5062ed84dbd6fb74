/*
 * Runs one online versus match on top of the shared puzzle scene, swapping in an online board,
 * agreeing a start time with the peer and then advancing the local frame only when the peer's
 * packets are in step. Init and InitLastProc set the side and the handshake state, and each
 * UpdateExec walks connect_state from handshake through StartWait to GamePlay. In GamePlay,
 * received packets are buffered in recev_data_list and picked by FindFrameData, and a byte code in
 * each packet drives a two-sided wall open and close exchange. OnGameoverProc tells the peer about
 * a local loss, and OnGameoverOVS shows the result, updates win and lose counts, then goes to
 * continue or back to matching.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Diagnostics;
using UnityEngine.UI;

/// <summary>
/// オンライン対戦シーンの処理.
/// </summary>
public class SceneOnlinePuzzleVS : ScenePuzzle
{
    /// <summary>ホストか.</summary>
    [SerializeField, Custom.Disable]
    private bool is_host;
    private OnlinePuzzleBoard _online_pboard;
    /// <summary>
    /// Counts consecutive frames in which play could not advance; reset to zero on every advanced
    /// frame.
    /// </summary>
    private int packet_loss_frame_counter;
    /// <summary>
    /// After this many stalled frames the last packet is sent again.
    /// </summary>
    private const int PACKT_LOSS_COUNT_FRAME_MAX = 10;
    [SerializeField, Custom.Disable]
    private eConnectState connect_state;
    /// <summary>
    /// Wall-clock moment both sides begin play; chosen by the client and learned by the host from
    /// the client's time_count.
    /// </summary>
    private DateTime start_time;
    [SerializeField, Custom.Disable]
    private int wait_bit_flag;
    [SerializeField, Custom.Disable]
    private bool other_end_game_flag;
    [SerializeField, Custom.Disable]
    private int online_side_index;
    /// <summary>
    /// Number of times the host has gone back to resend its first packet.
    /// </summary>
    [SerializeField, Custom.Disable]
    private int retry_count;
    private const int SEND_RETRY_COUNT_MAX = 5;
    /// <summary>
    /// Frame counter shared by the host's wait for a reply and the client's wait for the first
    /// packet.
    /// </summary>
    [SerializeField, Custom.Disable]
    private int retry_timer;
    /// <summary>
    /// 101 frames without a reply make the host resend; after 5 resends (6 sends in all) it ends
    /// the connection.
    /// </summary>
    private const int SEND_RETRY_TIMER_MAX = 100;
    /// <summary>
    /// The client waits this many frames for its first packet before ending the connection.
    /// </summary>
    private const int CLIENT_RECV_FIRST_DATA_MAX_FRAME = 3000;
    [SerializeField, Custom.Disable]
    private OnlineVSModule.P2PData my_data = new OnlineVSModule.P2PData();
    [SerializeField, Custom.Disable]
    private OnlineVSModule.P2PData recv_data = new OnlineVSModule.P2PData();
    [SerializeField, Custom.Disable]
    private List<OnlineVSModule.P2PData> recev_data_list = new List<OnlineVSModule.P2PData>();
    [SerializeField, Custom.Disable]
    private List<OnlineVSModule.P2PData> my_send_data_list = new List<OnlineVSModule.P2PData>();
    [SerializeField, Custom.Disable]
    private ulong save_pakeloss_send_my_frame;
    [SerializeField, Custom.Disable]
    private int pakeloss_send_count;
    private const int PAKELOSS_SEND_COUNT_MAX = 60;
    /// <summary>
    /// Gauge position before StartLifeGaugeEffect moves it; VSLoseEffect moves the gauge back here.
    /// </summary>
    private Vector3 life_gauge_first_pos;

    /// <summary>接続状態.</summary>
    public enum eConnectState : int
    {
        None = 0,
        HostFirst = 1,
        ClientFirst = 2,
        HostFirstWait = 3,
        StartWait = 4,
        GamePlay = 5,
        DebugEnd = 6,
    }

    /// <summary>
    /// 初期化.
    /// </summary>
    public override void Init()
    {
        // Creates and initialises the shared module only when no instance exists yet, so a module
        // kept from an earlier scene is reused.
        if (OnlineVSModule.Instance == null)
        {
            OnlineVSModule.Create("OnlineVSModule", GameMgr.Instance.transform);
            OnlineVSModule.Instance.Init();
        }
        StageMgr.Instance.SetAdvertiseStage();

        base.Init();
        // Drops packets buffered from any earlier match before the handshake starts.
        recev_data_list.Clear();
        Apm3MessageWindow.Instance.SetDisp("相手と接続中です。", 0.2f, 6000);
    }

    /// <summary>継承先の最終初期処理.</summary>
    protected override void InitLastProc()
    {
        Debug.Log("パズル・ボード入れ替え");
        // Replaces the plain board with the online one before InitGame runs, so the game setup and
        // every later _pboard call use the online board.
        DestroyImmediate(gameObject.GetComponent<PuzzleBoard>());
        _online_pboard = gameObject.AddComponent<OnlinePuzzleBoard>();
        _pboard = _online_pboard;
        other_end_game_flag = false;

        // Fresh packets each match, so no wall state or frame number from a previous game is sent.
        my_data = new OnlineVSModule.P2PData();
        recv_data = new OnlineVSModule.P2PData();
        my_data.frame_count = 0;
        my_data.data_kind = 2;     // ゲームデータ
        is_host = false;
        // Defaults to the client side; the module's IsHost check below switches to host values.
        online_side_index = 1;
        connect_state = eConnectState.ClientFirst;
        // ホストになるかを設定
        if (OnlineVSModule.Instance.IsHost())
        {
            connect_state = eConnectState.HostFirst;
            is_host = true;
            online_side_index = 0;
        }

        // CPUカップは未使用
        puzzle_cup_array[0].gameObject.SetActive(false);
        puzzle_cup_array[1].gameObject.SetActive(false);
        // The host passes (0, -1) and the client (-1, 0) to the online board setting.
        int left_user = 0;
        int right_user = -1;
        if(!is_host) {
            left_user = -1;
            right_user = 0;
        }
        _online_pboard.SetOnlineVSSetting(left_user, right_user);

        StageMgr.Instance.SetPlayMode(StageMgr.ePlayMode.Versus);
        _cpu_onnx_data_obj = null;
        InitGame();
        _online_pboard.InitWork(is_host);

        LoadSpine(layout_bg.GetObjectByLabel("spine_node_back").transform);

        layout_front.GetObjectByName("game_1p").image.sprite
            = SpriteBankMgr.Instance.GetSprite("game_you_1");
        layout_front.GetObjectByName("game_1p").image.SetNativeSize();
        layout_front.GetObjectByName("game_2p").image.sprite
            = SpriteBankMgr.Instance.GetSprite("game_you_2");
        layout_front.GetObjectByName("game_2p").image.SetNativeSize();
        layout_front.GetObjectByName("game_cpu").gameObject.SetActive(false);
        layout_front.GetObjectByName("game_1p").gameObject.SetActive(is_host);
        layout_front.GetObjectByName("game_2p").gameObject.SetActive(!is_host);

        // 連勝数の表示
        int[] win_num = OnlineVSModule.Instance.GetConcutiveWins();
        // The same two win counts are shown on both peers; only the last flag differs, true for
        // index 0 on the client and for index 1 on the host.
        if (is_host)
        {
            SetConvWinNum(win_num[0], true, true, false);
            SetConvWinNum(win_num[1], true, false, true);
        }
        else
        {
            SetConvWinNum(win_num[0], true, true, true);
            SetConvWinNum(win_num[1], true, false, false);
        }

        // 名前はユーザ名
        layout_front.GetObjectByName("VSLifeGroup").gameObject.SetActive(true);
        this.InitVSCountUI(is_host, OnlineVSModule.Instance.ConsecutiveWin);
        var l_names = OnlineVSModule.Instance.GetUserName();
        SetVSName(l_names[0],l_names[1]);
        SetVSnamePos(is_host);
    }

    /// <summary>
    /// Waits one second, records the gauge's start position, then moves it to (68, -821) and scales
    /// it to 0.3 over 0.5 seconds.
    /// </summary>
    private IEnumerator StartLifeGaugeEffect()
    {
        yield return new WaitForSeconds(1.0f);
        life_gauge_first_pos = layout_front.GetObjectByName("VSLifeGroup")
            .image.rectTransform.localPosition;
        Vector3 end_pos = new Vector3(68.0f, -821.0f, 0.0f);
        // Mirrors the target for the client: x becomes 1920 - 68 = 1852.
        if(!is_host)
        {
            end_pos.x = 1920.0f - end_pos.x;
        }
        // Raises the target to y = -760 when there is a current win streak.
        if(OnlineVSModule.Instance.ConsecutiveWin > 0)
        {
            end_pos.y = -760.0f;
        }
        Vector3 scale = new Vector3(0.3f, 0.3f, 0.3f);
        var sequence = DOTween.Sequence();
        sequence.Append(
            layout_front.GetObjectByName("VSLifeGroup")
            .image
            .rectTransform
            .DOLocalMove(end_pos,0.5f)
        );
        sequence.Join(
            layout_front.GetObjectByName("VSLifeGroup")
            .image
            .rectTransform
            .DOScale(scale, 0.5f)
        );
        sequence.Play();
        yield break;
    }


    /// <summary>
    /// 実行処理.
    /// 継承元クラスの関数をオーバーライド.
    /// </summary>
    public override void UpdateExec()
    {
        // Does nothing until the main mode is active and all fades have ended, so no packets are
        // read or sent during transitions.
        if (GameMgr.Instance.Mode != GameMgr.eMode.Main || !GameMgr.Instance.IsAllFadeFinish())
        {
            return;
        }
        OnlineVSModule.Instance.UpdateSelf();
        
        // Cleared every frame; only a step below that allows the frame to advance sets it, and
        // base.UpdateExec reads it.
        FRAME_PALAY_FLAG = false;
        // When the link is down and no result was exchanged, the frame ends here; once the module
        // reports exit, the game ends with the case that OnGameoverOVS treats as a local win
        // (host: GameOver2P gives lose_num 0, equal to side 0).
        if (!OnlineVSModule.Instance.IsP2PConnect() || !OnlineVSModule.Instance.IsValid())
        {
            // other_end_game_flagは相手から負けを受け取ったか、自分から勝ちを送信したあとにtrueになります
            if (!other_end_game_flag)
            {
                if (OnlineVSModule.Instance.IsEixt() && game_step != eStep.GameOver)
                {
                    Apm3Debug.AddLog("接続が切れました");
                    Apm3MessageWindow.Instance.SetDisp("通信エラーが発生しました。",0.2f,5);
                    game_step = eStep.GameOver;
                    if (is_host)
                    {
                        OnGameoverProc(Board.State.GameOver2P);
                    }
                    else
                    {
                        OnGameoverProc(Board.State.GameOver1P);
                    }
                }
                return;
            }
        }

        // 接続開始時間に差が開いているかも
        switch (connect_state)
        {
            // Host sends its current time once the game reaches StartPlay, then waits for the
            // client's reply.
            case eConnectState.HostFirst:
                if(game_step == eStep.StartPlay)
                {
                    Apm3Debug.AddLog("ホストがフラグ送信");
                    my_data.time_count = UnixTime.Now();
                    _online_pboard.SetVSSendData(is_host,ref my_data);
                    OnlineVSModule.Instance.SetSendData(my_data);
                    connect_state = eConnectState.HostFirstWait;
                }
                break;

            // Client reads one packet per frame; only kind 2 counts as the host's first packet,
            // and a second one only overwrites recv_data.
            case eConnectState.ClientFirst:
                OnlineVSModule.P2PData wk_c_recv
                    = OnlineVSModule.Instance.RecvData(0);
                if (wk_c_recv != null)
                {
                    if(wk_c_recv.data_kind != 2)
                    {
                        Apm3Debug.AddLog("ちがうデータ種別がきた："+ wk_c_recv.data_kind);
                    }
                    else
                    {
                        if ((wait_bit_flag & 0x1) != 0) Apm3Debug.AddLog("スタート待機状態で２回データが来ています");
                        recv_data = wk_c_recv;
                        wait_bit_flag |= 0x1;
                    }
                }
                else
                {
                    // The timeout only runs while the first packet is still missing; at 3001
                    // frames the connection is ended.
                    if ((wait_bit_flag & 0x1) == 0)
                    {
                        retry_timer++;
                        if (retry_timer > CLIENT_RECV_FIRST_DATA_MAX_FRAME)
                        {
                            OnlineVSModule.Instance.NeedEndConnect();
                            Apm3Debug.AddLog("クライアントから開始時間が来ないため接続終わり");
                        }
                    }
                }
                if(game_step == eStep.StartPlay)
                {
                    wait_bit_flag |= 0x2;
                }

                // Start is set three seconds ahead so the packet can reach the host before the
                // moment passes; the host takes this same time as its start.
                if (wait_bit_flag == 3)
                {
                    //  ３秒待ち
                    start_time = DateTime.Now + new TimeSpan(0, 0, 3);
                    Apm3Debug.AddLog("クライアントがフラグ受信して時間送信:" + start_time.ToString("hhmmss"));
                    my_data.time_count = UnixTime.FromDateTime(start_time);
                    _online_pboard.SetVSSendData(is_host,ref my_data);
                    OnlineVSModule.Instance.SetSendData(my_data);
                    connect_state = eConnectState.StartWait;
                }
                break;

            // Any frame without a kind-2 reply counts towards the resend timer, including frames
            // that brought some other kind.
            case eConnectState.HostFirstWait:
                OnlineVSModule.P2PData wk_h_recv
                    = OnlineVSModule.Instance.RecvData(0);
                if (wk_h_recv != null && wk_h_recv.data_kind == 2)
                {
                    // クライアントから時間受信きたよ
                    recv_data = wk_h_recv;
                    start_time = UnixTime.FromUnixTime(wk_h_recv.time_count);
                    Apm3Debug.AddLog("ホストが時間受信:" + start_time.ToString("hhmmss"));
                    connect_state = eConnectState.StartWait;
                }
                else
                {
                    retry_timer++;
                    if(retry_timer > SEND_RETRY_TIMER_MAX)
                    {
                        retry_timer=0;
                        retry_count++;
                        if(retry_count > SEND_RETRY_COUNT_MAX)
                        {
                            OnlineVSModule.Instance.NeedEndConnect();
                            Apm3Debug.AddLog("クライアントから開始時間が来ないため接続終わり");
                        }
                        else
                        {
                            // Going back to HostFirst resends on the next frame if the game is
                            // still at StartPlay.
                            connect_state = eConnectState.HostFirst;
                            Apm3Debug.AddLog(string.Format("ホストのデータ再送:{0}",retry_count));
                        }
                    }
                }
                break;

            // Both sides poll their own clock until start_time has passed, then start play on the
            // same frame.
            case eConnectState.StartWait:
                if ((start_time - DateTime.Now).TotalMilliseconds < 0)
                {
                    // Stops drops on the opponent's board (index 1 for the host, 0 for the
                    // client); a kind-4 packet turns it back on.
                    _pboard.GetBoardOne(is_host ? 1 : 0).SetDropGroupMoveEnable(false);
                    Apm3Debug.AddLog("プレイ開始:" + DateTime.Now.ToString("hhmmss"));
                    FRAME_PALAY_FLAG = true;
                    connect_state = eConnectState.GamePlay;
                    // Applies the peer's handshake packet, then restarts the local frame at 0 as
                    // kind 3 so both counters begin together.
                    _online_pboard.ApllyVSSendData(is_host,recv_data);
                    my_data.frame_count = 0;
                    my_data.data_kind = 3;
                    _online_pboard.SetVSSendData(is_host,ref my_data);
                    // 開始タイミング会わすため同期フレームをあらかじめ送信しておく
                    OnlineVSModule.Instance.SetSendData(my_data);
                    Apm3MessageWindow.Instance.SetUnDisp();
                    StartCoroutine(StartLifeGaugeEffect());
                }
                break;

            case eConnectState.GamePlay:
                // Builds a short frame-difference text from the chosen packet; frame_diff under 2
                // prints the number, otherwise "--".
                string ds = "";
                // 通常はここから
                var wk_recv
                    = OnlineVSModule.Instance.RecvData(0);
                if (wk_recv != null)
                {
                    bool add_list = true;
                    // Packets of any kind other than 3 are never buffered, and a packet whose
                    // frame_count is already in the list is dropped.
                    if(wk_recv.data_kind != 3) {
                        Apm3Debug.AddLog("データ種別:" + wk_recv.data_kind);
                        add_list = false;
                    }
                    for (int ind = 0; ind < recev_data_list.Count; ind++)
                    {
                        if (recev_data_list[ind].frame_count == wk_recv.frame_count)
                        {
                            add_list = false;
                            break;
                        }
                    }
                    if (add_list)
                    {
                        recev_data_list.Add(wk_recv);
                    }
                    // Kind 4 is the peer's loss notice from its OnGameoverProc; the nearest
                    // buffered frame is applied once so the opponent board shows its last state.
                    if (wk_recv.data_kind == 4)
                    {
                        _pboard.GetBoardOne(is_host ? 1 : 0).SetDropGroupMoveEnable(true);
                        other_end_game_flag = true;
                        recv_data = FindFrameData();
                        _online_pboard.ApllyVSSendData(is_host, recv_data);
                    }
                }

                // After the match is decided, frames advance freely without waiting for sync.
                if (other_end_game_flag)
                {
                    FRAME_PALAY_FLAG = true;
                }
                else
                {
                    recv_data = FindFrameData();
                    if (recv_data != null)
                    {
                        ds += ($"RF:{recv_data.frame_count} ");
                        int frame_diff = Mathf.Abs((int)my_data.frame_count - (int)recv_data.frame_count);
                        if (frame_diff < 2)
                            ds += ($"{frame_diff}");
                        else
                            ds += "--";
                    }
                    else
                        ds += ($"RF:null");

                    // The frame advances only when the module reports the chosen packet in sync
                    // with my_data; otherwise FRAME_PALAY_FLAG stays false and the stall counter
                    // below runs.
                    if (OnlineVSModule.Instance.IsSync(my_data, recv_data))
                    {
                        FRAME_PALAY_FLAG = true;
                        // Acts on the peer's wall code, which is the byte sent in its
                        // open_wall_state.
                        switch (recv_data.open_wall_state)
                        {
                            case 0x01:
                                // When both sides sent a request on the same frame, only the
                                // client locks, so the host's request goes on.
                                if(my_data.open_wall_state == 0x01)
                                {
                                    if(!is_host)
                                    {
                                        _online_pboard.SetWallOpenLock();
                                    }
                                }
                                else
                                {
                                    _online_pboard.SetWallOpenLock();
                                }
                                Apm3Debug.AddLog("相手が壁の開放を要求");

                                break;
                            case 0x02:
                                Apm3Debug.AddLog("相手が壁の開放を承認");
                                break;
                            // Peer has fixed the open frame: if this side is also at 0x03 the wall
                            // gets ready and moves to 0x04; if this side approved (0x02), it
                            // copies the peer's open frame and user so both open together.
                            case 0x03:
                                {
                                    switch(my_data.open_wall_state)
                                    {
                                        case 0x03:
                                            _online_pboard.SetWallOpenState(OnlinePuzzleBoard.eWallOpen.OpenReady);
                                            my_data.open_wall_state = 0x04;
                                            my_data.open_frame_count = 0;
                                            // 開くとき早くになるので、少し遅延させる
                                            if (OnlineVSModule.Instance.GetLatency() < 26)
                                            {
                                                OnlineVSModule.Instance.SetSyncDiffFrame(1);
                                            }
                                            break;
                                        case 0x02:
                                            my_data.open_user_index = recv_data.open_user_index;
                                            my_data.open_frame_count = recv_data.open_frame_count;
                                            _online_pboard.SetOpenData(recv_data.open_frame_count, recv_data.open_user_index);
                                            break;
                                        case 0x04:
                                        case 0x05:
                                            break;
                                        default:
                                            Apm3Debug.AddLog(string.Format("不明なステート:{0}", my_data.open_wall_state));
                                            break;
                                    }
                                }
                                break;

                            // Closing finishes only when both sides sent 0x06; otherwise this side
                            // keeps waiting until it reaches 0x06 too.
                            case 0x06:
                                if (my_data.open_wall_state == 0x06 )
                                {
                                    _online_pboard.SetWallOpenState(OnlinePuzzleBoard.eWallOpen.CloseFinish);
                                    my_data.open_wall_state = 0x07;
                                }
                                else
                                {
                                    Debug.Log("自分が閉めるの待ち");
                                }
                                break;

                            // Peer reached 0x07: the wall exchange is over and both the board
                            // state and the sent code return to 0.
                            case 0x07:
                                _online_pboard.SetWallOpenState(OnlinePuzzleBoard.eWallOpen.None);
                                my_data.open_wall_state = 0x00;
                                // 普段通りに戻す
                                OnlineVSModule.Instance.SetSyncDiffFrame(2);
                                break;
                        }
                        // 取ったデータを使う判定
                        _online_pboard.ApllyVSSendData(is_host, recv_data);
                    }
                }
                break;
        }

        // CheckOpenFrame is given the frame count before base.UpdateExec and the increment below.
        if(FRAME_PALAY_FLAG == true)
        {
            _online_pboard.CheckOpenFrame(my_data.frame_count);
            _online_pboard.GetBoardOne(online_side_index).SetCanDistube(true);
        }

        // フレームをすすめる判定は親玉のほうにある
        base.UpdateExec();

        // おじゃまボム特例まわし
        if (FRAME_PALAY_FLAG &&
            _online_pboard.GetWallOpenState() == OnlinePuzzleBoard.eWallOpen.Open &&
            recv_data.open_wall_state == 0x06 &&
            my_data.frame_count > recv_data.open_frame_count &&
            !_online_pboard.IsEnableBoard(is_host)) {
            _online_pboard.SetForceCloseWall();
        }

        // The peer's loss notice ends the game with the case that OnGameoverOVS treats as a local
        // win.
        if (game_step == eStep.Play && other_end_game_flag)
        {
            game_step = eStep.GameOver;
            OnGameoverProc(is_host ?
                 Board.State.GameOver2P : Board.State.GameOver1P);
        }

        if (game_step == eStep.Play && !other_end_game_flag)
        {
            // 相手の板落下完了したなら次やってOK
            if (FRAME_PALAY_FLAG)
            {
                var nn_wall_state = _online_pboard.GetWallOpenState();
                // Refreshes the outgoing packet from the board before the wall code is overwritten
                // below.
                _online_pboard.SetVSSendData(is_host,ref my_data);

                // When the local board asks to open and the peer has approved, this side picks the
                // open frame: with my frame 120 and the peer's 118, max is 120 and the wall opens
                // at 125, five frames ahead so the peer receives it in time.
                if ( nn_wall_state == OnlinePuzzleBoard.eWallOpen.ReqOpen
                    && recv_data.open_wall_state == 0x02)
                {
                    ulong wk_max = (ulong)Mathf.Max(my_data.frame_count, recv_data.frame_count);
                    my_data.open_frame_count = wk_max + 5;
                    my_data.open_user_index = is_host ? (byte)0 : (byte)1;
                    _online_pboard.SetOpenData(my_data.open_frame_count, my_data.open_user_index);
                    my_data.open_wall_state = 0x03;
                }
                else
                {
                    // In every other case the board's enum value is sent as the wall code.
                    my_data.open_wall_state = (byte)nn_wall_state;
                    // Records the frame where the close request began, once; FRAME_PALAY_FLAG code
                    // then compares the peer's open_frame_count with its own frame.
                    if (nn_wall_state == OnlinePuzzleBoard.eWallOpen.ReqClose
                         && my_data.open_frame_count == 0)
                    {
                        my_data.open_frame_count = my_data.frame_count;
                    }
                }

                // やっと自分のフレーム値を加算する
                my_data.frame_count++;
                // Sends the state of this side's own board (0 for the host, 1 for the client).
                my_data.board_state = (int)_pboard.GetBoardOne(is_host ? 0 : 1).CycleState;
                OnlineVSModule.Instance.SetSendData(my_data);
                packet_loss_frame_counter = 0;
            }
            else
            {
                // While stalled, the unchanged packet is sent every 10 frames in case it was lost;
                // around 62 resends for the same frame (about 620 frames) end the connection.
                packet_loss_frame_counter++;
                if (packet_loss_frame_counter >= PACKT_LOSS_COUNT_FRAME_MAX)
                {
                    packet_loss_frame_counter = 0;
                    OnlineVSModule.Instance.SetSendData(my_data);
                    if (save_pakeloss_send_my_frame == my_data.frame_count)
                    {
                        pakeloss_send_count++;
                        if (pakeloss_send_count > PAKELOSS_SEND_COUNT_MAX)
                        {
                            // 接続が切れた
                            OnlineVSModule.Instance.NeedEndConnect();
                        }
                    }
                    else
                    {
                        save_pakeloss_send_my_frame = my_data.frame_count;
                        pakeloss_send_count = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 相手と同期がとれている or 近いフレームのデータを探す
    /// </summary>
    /// <returns></returns>
    private OnlineVSModule.P2PData FindFrameData()
    {
        // Sorts by frame_count, so the oldest buffered frame is at index 0.
        recev_data_list.Sort((a, b) => (int)(a.frame_count - b.frame_count));
        var work_list = new List<OnlineVSModule.P2PData>();
        int son_index = -1;
        for (int ind = 0; ind < recev_data_list.Count; ind++)
        {
            // Collects every buffered packet the module reports in sync, remembering where the
            // first one sits.
            if (OnlineVSModule.Instance.IsSync(my_data, recev_data_list[ind]))
            {
                if (son_index == -1)
                {
                    son_index = ind;
                }
                work_list.Add(recev_data_list[ind]);
            }
        }

        if (work_list.Count > 0)
        {
            if (son_index != -1)
            {
                // Calls shift once for each entry before the first synced packet; these are frames
                // older than any usable one.
                for (int ind = 0; ind < son_index; ind++)
                {
                    recev_data_list.shift();
                }
            }
            work_list.Sort((a, b) => (int)(a.frame_count - b.frame_count));
            // Returns the first synced packet at or after the local frame: with local frame 50 and
            // synced 50 and 51, it returns 50.
            for (int ind = 0; ind < work_list.Count; ind++)
            {
                var wk_data = work_list[ind];
                if (wk_data.frame_count == my_data.frame_count)
                {
                    return work_list[ind];
                }
                else if (wk_data.frame_count > my_data.frame_count)
                {
                    return work_list[ind];
                }
            }

            // If all synced packets are older, it takes the one exactly one frame behind: with
            // local frame 50 and synced 48 and 49, it returns 49.
            for (int ind = 0; ind < work_list.Count; ind++)
            {
                if (Mathf.Abs((int)work_list[ind].frame_count - (int)my_data.frame_count) == 1)
                {
                    return work_list[ind];
                }
            }
        }

        // With no synced match it returns the oldest buffered packet, which may be out of sync, so
        // callers check IsSync again; null only when the list is empty.
        if (recev_data_list.Count > 0)
        {
            return recev_data_list[0];
        }
        return null;
    }

    /// <summary>
    /// Sends a kind-4 loss packet only when the loss is this side's own (GameOver1P for the host,
    /// GameOver2P for the client), and sets other_end_game_flag so the later disconnect is not
    /// reported as an error.
    /// </summary>
    protected override void OnGameoverProc(Board.State lose_case)
    {
        if (is_host && lose_case == Board.State.GameOver1P)
        {
            Apm3Debug.AddLog("私がまけました");
            my_data.data_kind = 4;
            other_end_game_flag = true;
            OnlineVSModule.Instance.SetSendData(my_data);
        }
        else if(
            !is_host && lose_case == Board.State.GameOver2P)
        {
            Apm3Debug.AddLog("私がまけました");
            my_data.data_kind = 4;
            other_end_game_flag = true;
            OnlineVSModule.Instance.SetSendData(my_data);
        }

        StartCoroutine(OnGameoverOVS(lose_case));
    }

    /// <summary>
    /// Shows the result, updates the module's win and lose record, and when play is over chooses
    /// between the continue flow and a new match.
    /// </summary>
    private IEnumerator OnGameoverOVS(Board.State lose_case)
    {
        SoundMgr.Instance.StopBGM(1.0f);
        bool my_lose = false;
        // 負けた or 勝ったのスプライトを勝ち負けで出す
        // p1 p2逆なのはWIN/LOSE判定の表記ミス）
        int lose_num = 0;
        int win_num = 1;
        // With GameOver1P, lose_num is 1 and win_num 0; otherwise lose_num 0 and win_num 1, and
        // this pair also picks the win or lose jingle below.
        if (lose_case == Board.State.GameOver1P)
        {
            lose_num = 1;
            win_num = 0;
        }
        SetGameOver(lose_num, win_num);
        if (lose_case == Board.State.GameOverDraw)
        {
            spine_data[5].rectTransform.anchoredPosition = new Vector2Int(0, 0);
            SoundMgr.Instance.PlaySE("jingle_all", "J_Draw");
            // A draw is handled as a loss for this side in the module's record and the lose
            // effect.
            my_lose = true;
        }
        else
        {
            // For the host (side 0), GameOver2P gives lose_num 0 and so plays the win jingle; the
            // same case on the client plays the lose jingle.
            if (online_side_index == lose_num)
            {
                // 勝ちタイムSE
                SoundMgr.Instance.PlaySE("jingle_all", "J_Win");
            }
            else
            {
                // 負けタイムSE
                SoundMgr.Instance.PlaySE("jingle_all", "J_Lose");
                my_lose = true;
            }
            ShowConfetto(lose_case == Board.State.GameOver1P ? 1 : 0);
            if (lose_case == Board.State.GameOver1P)// p1
            {    //上はp2表示
                spine_data[3].rectTransform.anchoredPosition = new Vector2Int(480, 0);
                spine_data[4].rectTransform.anchoredPosition = new Vector2Int(-480, 0);
                layout_front.GetObjectByLabel("lose_p1").image.enabled = true;
                SoundMgr.Instance.PlayVoice(
                    1, SoundMgr.eVoice.Win,
                    StageMgr.GetSelectCharaIndex(StageMgr.Side.P2));
                SoundMgr.Instance.PlayVoice(
                    0, SoundMgr.eVoice.Lose,
                    StageMgr.GetSelectCharaIndex(StageMgr.Side.P1), 200);
            }
            else
            {
                spine_data[3].rectTransform.anchoredPosition = new Vector2Int(-480, 0);
                spine_data[4].rectTransform.anchoredPosition = new Vector2Int(480, 0);
                layout_front.GetObjectByLabel("lose_p2").image.enabled = true;
                SoundMgr.Instance.PlayVoice(
                    0, SoundMgr.eVoice.Win,
                    StageMgr.GetSelectCharaIndex(StageMgr.Side.P1));
                SoundMgr.Instance.PlayVoice(
                    1, SoundMgr.eVoice.Lose,
                    StageMgr.GetSelectCharaIndex(StageMgr.Side.P2), 200);
            }
        }
        // Half a second after the jingle, the win and lose spines are shown for a decided game, or
        // the draw spine alone.
        yield return new WaitForSeconds(0.5f);
        spine_data[3].gameObject.SetActive(lose_case != Board.State.GameOverDraw);
        spine_data[4].gameObject.SetActive(lose_case != Board.State.GameOverDraw);
        spine_data[5].gameObject.SetActive(lose_case == Board.State.GameOverDraw);
        // p1を上に表示しているので勝ち負けispインデックスが逆となってしまう
        spine_data[3].OneShowtAnimation("result_win");
        spine_data[4].OneShowtAnimation("result_lose");
        spine_data[5].OneShowtAnimation("result_draw");

        // 切断カウントを忘れないようにしなければならない
        OnlineVSModule.Instance.NeedEndConnect();
        if (!my_lose)
        {
            // After a win, the module's SetWin result decides whether the lose path below still
            // runs.
            my_lose = OnlineVSModule.Instance.SetWin();
        }
        if (my_lose)
        {
            OnlineVSModule.Instance.SetLose();
            yield return VSLoseEffect();
        }
        yield return new WaitForSeconds(3);
        // Waits for the module to report exit before the next scene, so the old connection is
        // closed before matching starts again.
        while(!OnlineVSModule.Instance.IsEixt()){
            yield return null;
        }
        // With no battle left to play the continue flow runs; otherwise the same character goes
        // straight back to matching.
        if (!OnlineVSModule.Instance.IsCanPlayBattle()) {
            yield return Apm3VSGamoverAndContinueFlow();
        } else {
            StageMgr.Instance.SetSelectData(StageMgr.Side.P1, StageMgr.Instance.OnlineVSUseChara);
            GameMgr.Instance.ChangeScene(GameDefine.eScene.OnlineMatchingTokoton, GameMgr.eFade.ImageFade);
        }
    }

    /// <summary>VSゲームオーバーとコンティニューの流れ.</summary>
    protected IEnumerator Apm3VSGamoverAndContinueFlow()
    {
        yield return Apm3ContinueEffect();
        // The flag set by the continue effect picks the branch: true sends the best win streak to
        // the ranking and exits to the title after the send completes; false restarts matching.
        bool continue_result = apm3_continue_play;
        spine_data[21].gameObject.SetActive(false);
        _continue_num.gameObject.SetActive(false);
        if (continue_result)
        {
            // 連勝数ランキングを送信して終了
            ABaaSGs.ABAASGS_STATUS status = Apm3Module.Instance.SendRankingConsecutiveWin(
                (uint)OnlineVSModule.Instance.MaxConsecutiveWin,
                StageMgr.Instance.OnlineVSUseChara);
            yield return Apm3GameoverEffect();
            yield return Apm3ABaaSGsModule.WaitComplete(status);
            ExitProc(PauseAndResultUI.eEndResult.Title);
        }
        else
        {
            yield return Apm3ContinueDecideEffect(online_side_index);
            // Resets the module's continue state before returning to matching with the same
            // character.
            OnlineVSModule.Instance.InitContinue();
            StageMgr.Instance.SetSelectData(StageMgr.Side.P1, StageMgr.Instance.OnlineVSUseChara);
            GameMgr.Instance.ChangeScene(GameDefine.eScene.OnlineMatchingTokoton, GameMgr.eFade.ImageFade);
        }
        yield return null;
    }

    /// <summary>VS敗北表示.</summary>
    private IEnumerator VSLoseEffect()
    {
        // Hides this side's win streak display, since a loss ends the streak.
        string name = "ConvWinGroup" + (is_host ? "P1" : "P2");
        layout_front.GetObjectByName(name).gameObject.SetActive(false);

        // CanPlayCount is used as the index of the life icon to fade, so it must be a valid index
        // of both icon arrays.
        var idx = OnlineVSModule.Instance.CanPlayCount;
        var img =  life_icon_array[idx];
        var imgx = life_x_icon_array[idx];
        var sequence = DOTween.Sequence();
        // Moves the gauge back to the position saved by StartLifeGaugeEffect and restores full
        // scale in 0.2 seconds, waits 0.2 seconds, then fades and shrinks the icon over 0.5
        // seconds.
        sequence.Append(
            layout_front.GetObjectByName("VSLifeGroup")
                .image
                .rectTransform
                .DOLocalMove(life_gauge_first_pos, 0.2f)
        );
        sequence.Join(
            layout_front.GetObjectByName("VSLifeGroup")
            .image.rectTransform
            .DOScale(1.0f, 0.2f)
        );
        sequence.AppendInterval(0.2f);

        sequence.Append(
            img.DOFade(0.0f, 0.5f)
        );
        sequence.Join(
            img.transform.DOScale(0.2f, 0.5f)
        );
        sequence.Play();
        // The cross icon appears after 0.6 seconds, while the 0.9-second sequence is still fading
        // the icon.
        yield return new WaitForSeconds(0.6f);
        imgx.enabled = true;
    }
}
