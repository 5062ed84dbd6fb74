/*
 * Runs both boards of an online match each frame and keeps a shared center-wall state machine in
 * step with the remote side. Each side is driven by the local pad, a CPU or an empty pad, and a
 * wall-open button press moves the state to ReqOpen. The agreed frame and side arrive through
 * SetOpenData, CheckOpenFrame marks that side as due once the given frame count reaches it, and
 * UpdateSelf then opens the wall. Closing goes through CloseWallProc, either from the board's own
 * close check or from SetForceCloseWall. SetVSSendData packs the local board for the remote side,
 * and ApllyVSSendData unpacks received P2PData onto the remote board.
 */
using UnityEngine;
using static OnlineVSModule;

/// <summary>
/// Sides are indexed throughout as 0 for the host's board and 1 for the other board.
/// </summary>
public class OnlinePuzzleBoard : PuzzleBoard
{
    /// <summary> ホストかどうか </summary>
    private bool is_host = false;

    /// <summary> 壁開放の状態 </summary>
    [SerializeField, Custom.Disable]
    public eWallOpen open_wall_state = eWallOpen.None;

    /// <summary> 壁開放予約の終了時の無効値 </summary>
    private const int INVALID_USER_IDX = -1;

    /// <summary> 壁開放予約フレーム </summary>
    [SerializeField, Custom.Disable]
    private ulong _open_frame = 0xffffffff;
    /// <summary> 壁開放予約ユーザー </summary>
    [SerializeField, Custom.Disable]
    private int _open_user_index = INVALID_USER_IDX;
    /// <summary> 壁開放予約を適応するユーザー </summary>
    [SerializeField, Custom.Disable]
    private int apply_opne_user_index = INVALID_USER_IDX;

    /// <summary> オンライン対戦モード </summary>
    protected bool is_online_vs_mode = false;

    /// <summary> プレイヤーの機能モード </summary>
    protected int[] online_player_state = new int[2];

    /// <summary> プレイヤーの機能モード <summary>
    public enum eOVSControllMode
    {
        None = -1,
        User, //人間
        CPU //CPU
    }

    public enum eWallOpen
    { 
        None, //開放してない
        ReqOpen, //開放要求
        AcceptOpen, //開放承認
        OpenWait, //開放承認を受けてすぐの指定フレームまで待機
        OpenReady, //開放もうすぐ開放
        Open, //開放中
        ReqClose, //クローズ要求
        CloseFinish, //クローズ終了
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void InitWork(bool is_host)
    {
        SetHost(is_host);
        
        // Both boards start with egnoer_can_distube_play cleared; ApllyVSSendData later calls
        // SetCanDistube(true) on the remote board when its state is NextEffect or Disturb.
        board_ones[0].egnoer_can_distube_play = false;
        board_ones[1].egnoer_can_distube_play = false;
    }

    private void SetHost(bool b)
	{
        is_host = b;
	}

    /// <summary>
    /// 壁開放ステートゲッター
    /// </summary>
    public eWallOpen GetWallOpenState() { return open_wall_state; }

    /// <summary>
    /// 壁開放ステートセッター
    /// </summary>
    public void SetWallOpenState(eWallOpen next_state) { open_wall_state = next_state; }

    /// <summary>
    /// 壁開放ロック開放
    /// 相手から送られたデータをスルー
    /// </summary>
    public void SetWallOpenLock()
    {
        // Moves straight to AcceptOpen without checking the current state.
        open_wall_state = eWallOpen.AcceptOpen;
    }

    /// <summary>
    /// 開けるタイミングの設定
    /// オンラインの場合はリモートから送られたフレームを設定する
    /// </summary>
    public void SetOpenData(ulong open_frame, int open_user_index)
    {
        // A reservation is taken only when its frame differs from the stored one, so receiving the
        // same reservation again does not reset open_wall_state back to OpenWait.
        if (this._open_frame != open_frame)
        {
            open_wall_state = eWallOpen.OpenWait;
            this._open_frame = open_frame;
            this._open_user_index = open_user_index;

            Apm3Debug.AddLog($"壁の開放を設定 フレーム:{open_frame} ユーザー:{open_user_index}");
        }
    }

    /// <summary>
    /// 開けるフレームになっているか
    /// </summary>
    public void CheckOpenFrame(ulong frame_count)
    {
        // The index is cleared on every call, so it is set only on calls where the reserved frame
        // has been reached. While no reservation is stored, _open_frame holds 0xffffffff and the
        // comparison stays false for any lower frame count. For example, with frame 120 reserved
        // for user 1, frame 119 leaves the index at -1 and frame 120 sets it to 1.
        apply_opne_user_index = OnlinePuzzleBoard.INVALID_USER_IDX;

        if (_open_frame <= frame_count)
        {
            apply_opne_user_index = _open_user_index;
        }
    }

    /// <summary>
    /// 強制閉め
    /// 通信が悪いとき通信ログの流れと実際のフレームがずれるので勝手に締めてしまう
    /// </summary>
	public bool SetForceCloseWall()
	{
        Apm3Debug.AddLog("壁の締め忘れ対応");
        // _open_user_index is passed before CloseWallProc clears it; this method returns false in
        // every case.
        CloseWallProc(_open_user_index, true);
		return false;
	}

    /// <summary>
    /// 処理中か
    /// </summary>
    public bool IsEnableBoard(bool is_host)
    {   
        // The host reads slot 0 and the other side reads slot 1; the fever handling in UpdateSelf
        // rewrites these flags every frame.
        return enable_update_boardone[is_host ? 0 : 1];
    }

	public void SetOnlineVSSetting(int left_user, int right_user)
	{
        // UpdateSelf compares these values with eOVSControllMode; any value other than User or CPU
        // gets an empty PadData.
        is_online_vs_mode = true;
        online_player_state[0] = left_user;
        online_player_state[1] = right_user;
	}

    /// <summary>
    /// 更新
    /// </summary>
    /// <param name="is_update"></param>
    /// <returns></returns>
    public override Board.State UpdateSelf(bool is_update)
    {
        // Holds each board's result for this frame; the fever handling below compares these
        // results with Board.State.None.
        Board.State[] board_state = new Board.State[2];

        // 盤面更新
        {
            int need_count = this.board_ones.Length;
            for (int i = 0; i < need_count; i++)
            {
                bool is_player_cpu = false;
                int cpu_move_val = -1;

                PadData pad = null;

                if (online_player_state[i] == (int)eOVSControllMode.User)
                {
                    // A User side always reads the Player1 pad, whatever its index.
                    pad = SingletonMonoBehaviour<PadMgr>.Instance.GetPad(PadMgr.ePlayerConst.Player1);
                }
                else if (online_player_state[i] == (int)eOVSControllMode.CPU)
                {
                    is_player_cpu = true; //CPU

                    // The CPU is updated first and its pad is read afterwards; cpu_move_val is
                    // passed on to board_ones[i].UpdateSelf.
                    cpu_move_val = this._puzzleCpu[i].UpdateSelf(this.board_ones[i], false);
                    this.SetAllCellStateListRef(this._all_cell_state_list);

                    pad = this._puzzleCpu[i].GetPad();
                }
                else
                {
                    pad = new PadData();
                }

                //壁開放チェック
                //ボード更新前に入力があったらその時点で開放にする
                if (TorretroPad.IsOpenAttackBtn(pad) && open_wall_num[i] > 0 && board_ones[i].EnableOpenWall && open_wall_state == eWallOpen.None)
                {
                    // The request is raised only while no wall action is in progress, the side has
                    // openings left and its board allows opening. The press is checked before the
                    // board update.
                    open_wall_state = eWallOpen.ReqOpen;
                    Apm3Debug.AddLog($"自分が壁の開放を要求");
                }

                // Runs only for the side that CheckOpenFrame marked, and keeps waiting while the
                // center wall cannot move toward that side.
                if (apply_opne_user_index == i && _centerWall.CanMove(i, 1))
                {
                    open_wall_state = eWallOpen.Open;
                    // Resetting the frame and the marked index keeps the same reservation from
                    // opening the wall again on a later frame.
                    _open_frame = 0xffffffff;
                    apply_opne_user_index = INVALID_USER_IDX;

                    Apm3Debug.AddLog($"開放完了");

                    //ボードを開くときに壁開放の入力無効にする
                    open_wall_num[i]--;
                    ScenePuzzle.Instance.SetWallCountDisp(i, open_wall_num[i]);

                    SoundMgr.Instance.PlayVoice(i, SoundMgr.eVoice.WallOpen, StageMgr.GetSelectCharaIndex((StageMgr.Side)i));
                    // After the effect starts the method returns at once, which skips the
                    // remaining boards, the fever handling, the game-over check, UpdateObjArray
                    // and the frame_count increment for this frame.
                    StartCoroutine(ScenePuzzle.Instance.OpenWallEffect(i));

                    //壁が開いたページに更新自体を終わらせる
                    return Board.State.None;
                }

                //壁更新
                _centerWall.UpdateSelf();
                // enable_all_space is true only while CenterWall reports Open, and it switches the
                // fever handling below on.
                this.enable_all_space = (_centerWall.NowState == CenterWall.State.Open);

                Board.State state = Board.State.None;
                // enable_update_boardone[i] was set by the previous frame's fever handling, so a
                // side that was frozen stays frozen for this update.
                state = board_ones[i].UpdateSelf(pad, enable_update_boardone[i], is_player_cpu, cpu_move_val);
                board_state[i] = state;
            
                //壁を締める
                //壁が開いていて規定回数消している
                if (this.board_ones[i].IsWallCloseOnlineVS() && 
                    this._open_user_index == i &&
                    this.open_wall_state == OnlinePuzzleBoard.eWallOpen.Open)
                {
                    // Closes only when the board reports its close condition, this side is the one
                    // that opened the wall, and the state is still Open.
                    CloseWallProc(i);
                }
            }
        }

        //ファイアーモード時　※限りなく遅くなるバグを防止
        if (enable_all_space)
        {
            //演出中のストップバグを修正
            if (stop_side != -1)
            {
                // A frozen side stays frozen until the side running its effect returns None; then
                // both sides resume.
                if (board_state[stop_side] == Board.State.None)
                {
                    //出現に件数が必要なキャラを引くと夜のページの演出が消えなかった
                    //以下関数の根本を対処
                    ScenePuzzle.Instance.EndFeverEffrect(stop_side);

                    stop_side = -1;
                    enable_update_boardone[0] = true;
                    enable_update_boardone[1] = true;

                    // stop_side was reset to -1 just above, so this call passes -1.
                    ScenePuzzle.Instance.SetFeverBg(stop_side);
                }
            }
            //通常
            else
            {
                // When both boards are busy, the side named by CenterWall.OpenSide keeps running
                // and the other waits; if OpenSide is neither 0 nor 1, stop_side stays -1. For
                // example, board 0 at None and board 1 busy gives stop_side 1, with only board 1
                // enabled.
                if (board_state[0] != Board.State.None && board_state[1] != Board.State.None) //両方演出中
                {
                    if (_centerWall.OpenSide == 0)
                    {
                        stop_side = 0;
                        enable_update_boardone[0] = true;
                        enable_update_boardone[1] = false;
                    }
                    else if (_centerWall.OpenSide == 1)
                    {
                        stop_side = 1;
                        enable_update_boardone[0] = false;
                        enable_update_boardone[1] = true;
                    }
                }
                else if (board_state[0] != Board.State.None && board_state[1] == Board.State.None)
                {
                    stop_side = 0;
                    enable_update_boardone[0] = true;
                    enable_update_boardone[1] = false;
                }
                else if (board_state[0] == Board.State.None && board_state[1] != Board.State.None)
                {
                    stop_side = 1;
                    enable_update_boardone[0] = false;
                    enable_update_boardone[1] = true;
                }

                //演出を行った側のみ背景を変える
                if (stop_side != -1)
                {
                    ScenePuzzle.Instance.SetFeverBg(stop_side);
                }
            }
        }
        else
        {
            // Outside fever, both boards always update.
            enable_update_boardone[0] = true;
            enable_update_boardone[1] = true;
        }

        //接続しているボードが試合終了しているか
        int lost_player_num = -1;
        // Only the locally controlled board is checked: the host watches board 0 and returns
        // GameOver1P, and the other side watches board 1 and returns GameOver2P.
        if (is_host)
        {
            if (board_ones[0].IsGameOver())
            {
                lost_player_num = 0;
            }
        }
        else
        {
            if (board_ones[1].IsGameOver())
            {
                lost_player_num = 1;
            }
        }

        if(lost_player_num != -1)
		{
            return (lost_player_num == 0) ? Board.State.GameOver1P : Board.State.GameOver2P;
        }
        else
        {
            //アニメーション配列更新
            UpdateObjArray();

            // frame_count advances only on frames that end without a game over and without opening
            // the wall.
            frame_count++;
        }

        return Board.State.None;
    }

    /// <summary>
	/// 壁閉じる
    /// </summary>
    /// <param name="close_wall_index"></param>
    private void CloseWallProc(int close_wall_index, bool force = false)
    {
        // Moves the wall back one step on the given side and clears stop_side and the fever
        // visuals, then recomputes enable_all_space from the wall's new state.
        Apm3Debug.AddLog($"壁を締めた:{close_wall_index}/{_open_user_index}");
        _open_user_index = INVALID_USER_IDX;
        open_wall_state = eWallOpen.ReqClose;
        _centerWall.Move(close_wall_index, -1);
        stop_side = -1;
        ScenePuzzle.Instance.EndFeverEffrect(close_wall_index);
        ScenePuzzle.Instance.SetFeverBg(-1);

        this.enable_all_space = (_centerWall.NowState == CenterWall.State.Open);
        // The open-attack UI is hidden only once neither side has openings left.
        if(open_wall_num[0] == 0 && open_wall_num[1] == 0)
		{
            ScenePuzzle.Instance.UnshowOpenAttackUI();
        }
    }

    //オンライン用リモートにデータを送信する処理群
    #region SendProcess (リモートにオブジェクト配置リストを送信する)
    private byte[] GetVSSendData(int side)
    {
        _ = AllCellStateList;

        // The array holds one byte per cell of the whole cell list, and every entry starts at 64.
        // Only the cells that AllCellStateAction visits for the given side are overwritten with
        // their encoded color and state.
        byte[] vs_board_send_data = new byte[_all_cell_state_list.Length];
        for (int i = 0; i < vs_board_send_data.Length; i++)
        {
            vs_board_send_data[i] = 64;
        }

        AllCellStateAction(side, false, (CellStateData bco, int cell_index) =>
        {
            //ボードからCellの状態

            vs_board_send_data[cell_index] = CellStateData.GetVSSendDataValue(bco.block_color, bco.block_state);
        });
        return vs_board_send_data;
    }

    public void ApllyVSSendData(P2PData src_data)
    {
        // A null packet is ignored.
        if (src_data == null)
        {
            return;
        }

        var data = src_data.cell_state_color;
        // Data is applied only when the received array matches the local cell count; otherwise
        // nothing changes and both lengths are logged.
        if (_all_cell_state_list.Length == src_data.cell_state_color.Length)
        {
            for (int i = 0; i < _all_cell_state_list.Length; i++)
            {
                _all_cell_state_list[i].ApplyVSSendData(data[i]);
            }

            // Once the states are written, AllCellObjAction and RefreshHitCol are both called with
            // 2, and each cell object is refreshed from its new state.
            AllCellObjAction(Board.AllArea, (BoardCellObj bco, int cell_index) => 
            {
                CellStateData cell_data = GetCellState(cell_index);
                GetCellObj(cell_index).SetDropObjStatePia(cell_data);
            });

            RefreshHitCol(Board.AllArea);
        }
        else
        {
            Apm3Debug.AddLog($"受信したデータの長さが違う:{_all_cell_obj_list.Length}/{src_data.cell_state_color.Length}");
        }
    }

    public void SetVSSendData(bool ishost, ref P2PData dest_data)
    {
        // The local board is chosen by role, board 0 for the host and board 1 otherwise. side
        // carries the same index into GetVSSendData and GetDropTurnNum.
        BoardOne host_boardone = board_ones[0];

        int side = 0;
        if (!ishost)
        {
            host_boardone = board_ones[1];
            side = 1;
        }

        dest_data.cell_state_color = GetVSSendData(side);

        // The drop turn count is cast to ushort, so values above 65535 wrap.
        dest_data.drop_turn_num = (ushort)DropPieceMgr.Instance.GetDropTurnNum(side);

        host_boardone._dropGroup.SetVSSendData(ref dest_data);
        host_boardone._nextDropGroup.SetVSSendDataGroupColor(ref dest_data.next_drop_pice);
    }
    #endregion

    //リモートから送られたデータを適応する処理群
    #region ApplyProcess (送られてくるころのデータ＋αを使って操作を更新する)

    /// <summary>
    /// 受け取ったデータから実行
    /// </summary>
    public void ApllyVSSendData(bool ishost, P2PData src_data)
    {
        var boardOneState = (BoardOne.CState)src_data.board_state;
        // The remote board is the opposite of SetVSSendData's choice: board 1 for the host and
        // board 0 for the other side.
        BoardOne remote_boardone = board_ones[1];
        if (!ishost)
        {
            remote_boardone = board_ones[0];
        }

        // Only a packet in the Drop state carries the full cell contents and the falling group's
        // position and colors.
        if (boardOneState == BoardOne.CState.Drop)
        {
            ApllyVSSendData(src_data);

            remote_boardone._dropGroup.ApplyVSSendData(src_data);
            remote_boardone._dropGroup.ApplyVSSendDataGroupColor(src_data.drop_pice, false);
        }

        //今消して落とす処理に入ったばかりだったら物を更新する
        if (boardOneState >= BoardOne.CState.Break)
        {
            // This check depends on the declared order of BoardOne.CState: Break and every
            // later value refresh both the current and next group colors.
            remote_boardone._dropGroup.ApplyVSSendDataGroupColor(src_data.drop_pice, false);
            remote_boardone._nextDropGroup.ApplyVSSendDataGroupColor(src_data.next_drop_pice, true);
        }

        if (boardOneState == BoardOne.CState.NextEffect || boardOneState == BoardOne.CState.Disturb)
        {
            // NextEffect and Disturb turn back on the remote board's flag that InitWork cleared.
            remote_boardone.SetCanDistube(true);
        }
    }
    #endregion
}
