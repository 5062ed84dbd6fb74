/*
 * Runs one player's side of the match as a state machine that moves one step per UpdateSelf call.
 * A turn goes from Drop through break, fall and erase passes, then to wall close, an optional
 * release of attack blocks, the next-piece animation, and back to Drop. Board data and effects
 * live in the owning PuzzleBoard, and each step calls it with side_index. Wait states poll
 * owner.IsAnimeFinish or the next-drop coroutine before moving on. Combo, chain and score grow
 * during break and erase steps and reset when the turn reaches Next. Attack counts build up in
 * AddDistube, are committed by SetDisturb and are released by ApplyDistub.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Custom;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

[System.Serializable]
public class BoardOne
{

    //表示用のConbo数、実際は１から始まる
    [SerializeField]  [Disable] [Tooltip("こんぼ数：初期値は１")]
    private int combo_num = 1;  // 初期値は1


    /// <summary>
    /// The PuzzleBoard that holds the cell data and plays the effects; almost every step delegates
    /// to it and passes side_index so it acts on this side.
    /// </summary>
    public PuzzleBoard  owner;

    /// <summary>
    /// The piece under player control; both it and the preview below are created in InitDropGroup
    /// and refilled by NextDropAnime each turn.
    /// </summary>
    public DropGroup _dropGroup; // ドロップ

    public DropGroup _nextDropGroup; // nextドロップ
    
    
    /// <summary>
    /// When true, the board only computes: Drop places the piece through TestPutDropGroup and
    /// animation waits finish at once. Display, sound, voice, fever effects and attack requests are
    /// skipped.
    /// </summary>
    [SerializeField]  [Disable] public bool  is_dummy_mode = false;
    /// <summary>
    /// Must be 0 or 1 when InitDropGroup runs, because it indexes a two-entry preview position
    /// table there; it is also passed to every owner call.
    /// </summary>
    [SerializeField]  [Disable] private int side_index = 0;
    
    //現在のボード状態
    [SerializeField]  [Disable] private Board.State  board_state = Board.State.None;
    /// <summary>
    /// Holds the value UpdateSelf last computed: None while the piece is still falling, DeployEnd
    /// otherwise. UpdateSelf itself returns GetControllState instead.
    /// </summary>
    public Board.State BoardState { get{return board_state;} }

    
    //ゲーム状態
    public enum CState
    {
        None = 0,           // なし
        Drop,               // ドロップ
        Disturb,            // おじゃま
        DisturbEffect,      // おじゃま
        DisturbWait,        // おじゃまウェイト
        Break,              // ブロック壊れる
        BreakWait,          // ブロック壊れるのをウェイト
        Fall,               // おちる
        FallWait,
        BreakSecond,        // ブロック壊れる
        BreakWaitSecond,    // ブロック壊れるのをウェイト
		Erase,              // 消える
        EraseWait,          // 消えるのを待つ
        FallSecond,              // おちる
        FallWaitSecond,
        /// <summary>
        /// The member order matters: IsWallCloseOnlineVS treats every value from WallClose onward
        /// as closed.
        /// </summary>
        WallClose,          // 壁を閉じる
        NextEffect,         // 次のドロップエフェクト
        NextEffectWait,     // 次のドロップエフェクトウェイト
        Next,               // 次のドロップ
        GameOver,           // ゲームオーバー
    };

    
    [SerializeField]  [Disable]
    private CState cycle_state;
    /// <summary>
    /// The public setter lets outside code move the cycle; UpdateSelf handles whatever state it
    /// finds on its next call.
    /// </summary>
    public CState CycleState { get{return cycle_state;} set{cycle_state = value;} }  


    /// <summary>
    /// Decides whether an Erase step that removes nothing ends the turn. While false, it forces one
    /// more fall, break and erase pass and then sets itself true, so each turn checks the board at
    /// least twice.
    /// </summary>
    [SerializeField]  [Disable]  [Tooltip("ステートループ１周目フラグ（必ず２週するため）")]
    private bool one_cycle_flg = false;

    
    /// <summary>
    /// Set by SetDisturb when a committed attack is pending. NextEffect then routes through
    /// ApplyDistub instead of the game-over check, and ApplyDistub clears the flag.
    /// </summary>
    [SerializeField]  [Disable]  [Tooltip("おじゃまが次降るフラグ")]
    private bool disturb_flg = false;

    
    /// <summary>
    /// Committed attack blocks waiting to fall: grows by turn_distub_sum in SetDisturb and is
    /// zeroed in ApplyDistub.
    /// </summary>
    [SerializeField]  [Disable]  [Tooltip("次降るお邪魔の総数")]
    private int fall_distube_sum = 0;

    
    /// <summary>
    /// Running count of blocks fed to AddDistube this turn, used as the input to CalcDistubNum;
    /// zeroed in SetDisturb.
    /// </summary>
    [SerializeField]  [Disable]  [Tooltip("今回消された総数")]
    private int distube_base_sum = 0;


    /// <summary>
    /// Attack total computed so far this turn; AddDistube replaces it and SetDisturb moves it into
    /// fall_distube_sum.
    /// </summary>
    [SerializeField]  [Disable] [Tooltip("今回降ってくる総数")]
    private int turn_distub_sum = 0;
    
    /// <summary>
    /// Drop columns for the next attack. SetDistubPosList fills it once, and it is cleared after
    /// ApplyDistub passes it on; null means not chosen yet.
    /// </summary>
    private List<int> first_distube_pos_index_list; // おじゃまが降ってくる場所

    /// <summary>
    /// A separate list with the same values, created and cleared together with the one above.
    /// </summary>
    [NonSerialized] public List<int> first_distube_pos_index_list_copy; // おじゃまが降ってくる場所(冗長化用に作成しておく)

    
    [SerializeField]  [Disable]  [Tooltip("今回消えるブロックの一番上の段")]
    private int   erase_block_upper_index = 0;

    public int EraseBlockUpperIndex { get{return erase_block_upper_index;} set{erase_block_upper_index = value;} }
    
    
    /// <summary>
    /// Counts Drop updates in which the piece touches something; at 20 the piece is fixed. It is
    /// reset in Init and, outside dummy mode, before each new piece in NextEffect.
    /// </summary>
    [SerializeField]  [Disable]  [Tooltip("滑りタイマー")]
    private int   deproy_suberi_timer = 0;

    /// <summary>
    /// Non-null while NextDropAnime runs. The coroutine nulls it as its last step, and
    /// NextEffectWait waits for that.
    /// </summary>
    private Coroutine next_calloutine = null;


    // コンビネーションの速さに応じた攻撃で使用

    [SerializeField]  [Disable] [Tooltip("最大コンボ数")]
    private int max_combo_num = 0;
    /// <summary>
    /// Best combo of the match, updated when a turn reaches Next.
    /// </summary>
    public int SAVE_MAX_COMBO {  get { return max_combo_num;  }}  
    /// <summary>
    /// combo_num counts from 1, so subtracting 1 gives the combo count of the current turn.
    /// </summary>
    public int MAX_COMBO {  get { return combo_num - 1;  }}  


    [SerializeField]  [Disable]  [Tooltip("連鎖数：初期値は0")]
    private int rensa_num = 0;
    
    // スコア/
    [SerializeField]  [Disable] private int score_num = 0;
    public int SCORE {  get{return score_num;}  }  


    // スコアの計算用表示
    [SerializeField]  [Disable] private int turn_score_num = 0;

    //消したブロックの総数
    [SerializeField]  [Disable] private int total_eat_num = 0;
    public int TOTAL_EAT_NUM {  get{return total_eat_num;}  }  

    /// <summary>
    /// False after InitReplay and true once a turn first reaches Next; exposed as EnableOpenWall.
    /// </summary>
    [SerializeField]  [Disable] private bool first_effect_end  = false;  // セリフ開始後に表示するため

    // おじゃまエリア判定後の壁を開くためのフラグ
    public bool EnableOpenWall => first_effect_end;

    /// <summary>
    /// Gate for releasing attack blocks. It is set from outside through SetCanDistube and cleared
    /// by each Disturb step.
    /// </summary>
    [SerializeField]  [Disable] private bool can_distube_play  = false;// おじゃまを降らすフラグ


    /// <summary>
    /// Piece contents passed to owner.TestPutDropGroup when a dummy board drops.
    /// </summary>
    [SerializeField]  [Disable]
    public int[] dummy_drop_group_mlparam = new int[4];//ドロップの中身：0：使用しない。それ以外で各データ

    //Eggnerリザルトで湧かなようにするフラグ
    public bool egnoer_can_distube_play = true;

    /// <summary>
    /// Both values are passed unchanged to DropPieceMgr.SetDropGroup whenever a piece is refilled.
    /// </summary>
    public int enable_color_flag = 3;
    public int enable_block_flag = 2;

    public void Init(PuzzleBoard owner, int idx)
    {
        // side_index is read by InitDropGroup for the preview position, so Init must run before
        // it.
        side_index   = idx;
        this.owner = owner;
        combo_num = 1;
        max_combo_num = 0;
        total_eat_num = 0;
        deproy_suberi_timer = 0;
    }

    /// <summary>
    /// Resets only the combo and eaten counts; max combo, score and the slide timer keep their
    /// values.
    /// </summary>
    public void InitCpuUsePram()
    {
        combo_num = 1;
        total_eat_num = 0;
    }


    
    //リプレイ用初期化
    public void InitReplay()
    {
        first_effect_end  = false;  // セリフ開始後に表示するため
        // Starting at Erase with one_cycle_flg true makes the first update resolve whatever is
        // already on the board. If nothing erases, it goes straight to wall close and the next
        // piece.
        cycle_state = CState.Erase;
        one_cycle_flg = true;
        // Needs _dropGroup to exist, so InitDropGroup calls this only after creating it.
        _dropGroup.SetVisible(false);
        score_num = 0;
        turn_score_num = 0;
        InitDisturbColmunList();
    }
        
    // ボードに使用するドロップオブジェクト群を作成
    public void InitDropGroup(int pos, PuzzleBoard owner, GameObject prefab, Transform parent, Transform next_parent)
    {
        // The prefab is instantiated twice: the copy under parent becomes the controlled piece and
        // the copy under next_parent becomes the preview.
        var obj = GameObject.Instantiate(prefab);
        obj.transform.SetParent(parent , false);
        obj.transform.localScale = Vector3.one;
        this._dropGroup = obj.GetComponent<DropGroup>();
        this._dropGroup.Init(2, 0, owner, side_index);
        this._dropGroup.ResetPos();

        // Preview position per side: side_index 0 takes the first entry and 1 the second.
        var pos_list = new Vector3[] {
                new Vector3(-11f, -28f, 0),
                new Vector3( 15f, -28f, 0),
        };

        var next_obj = GameObject.Instantiate(prefab);
        next_obj.transform.SetParent(next_parent , false);
        next_obj.transform.localScale = Vector3.one;
        (next_obj.transform as RectTransform).anchoredPosition = pos_list[side_index];
        
        // Only the controlled piece gets Init and ResetPos here; the preview is used as
        // instantiated.
        this._nextDropGroup = next_obj.GetComponent<DropGroup>();
        
        // Called last because it hides _dropGroup, which must already be assigned.
        InitReplay();
    }

    public void DestroySelf()
    {
        // Each field is nulled after its object is destroyed, so a second call does nothing.
        if (this._dropGroup != null && this._dropGroup.gameObject != null)
        {
            GameObject.Destroy(this._dropGroup.gameObject);
            this._dropGroup = null;
        }
        if (this._nextDropGroup != null && this._nextDropGroup.gameObject != null)
        {
            GameObject.Destroy(this._nextDropGroup.gameObject);
            this._nextDropGroup = null;
        }
    }
    // 更新
    public Board.State UpdateSelf(PadData pad, bool enable_update_flag, bool is_cpu, int dummy_deproy_leftup_index = 0, int dummy_rot_val = 0)
    {
        // While updates are disabled nothing changes and None is reported, whereas
        // GetControllState would report DeployEnd outside Drop.
        if (!enable_update_flag)
        {
            PuzzleBoard.DebugLog(side_index, "ストップ中:" + side_index);
            return Board.State.None;
        }
        
        // それぞれのボードの状態
        Board.State new_board_state = Board.State.DeployEnd;

        //お邪魔処理
        if (cycle_state == CState.DisturbEffect)
        {
            // DisturbEffect lasts a single update and then hands over to the Disturb check.
            cycle_state = CState.Disturb;
        }
        else if(cycle_state == CState.Disturb)
        {
            // ステートが変わる前にフラグを調べておとす
            if (can_distube_play || egnoer_can_distube_play)
            {
                // バルーンを壁の外側に発生させる
                cycle_state = CState.DisturbWait;
                UpdateDisp();
                ExecAnime(CState.DisturbWait);
            }
            // The gate is cleared whether or not it was used. If neither flag allowed the release,
            // the state stays Disturb and is checked again on the next update.
            SetCanDistube(false);
        }
        else if(cycle_state == CState.DisturbWait)
        {
            if(IsAnimeFinish())
            {
                UpdateDisp();
                // ApplyDistub already cleared disturb_flg, so NextEffect now takes the game-over
                // branch.
                cycle_state = CState.NextEffect;
            }
        }
        
        // ドロップ中
        else if (cycle_state == CState.Drop)
        {
            if(!is_dummy_mode)
            {
                // Moves the piece with this update's pad input before contact is checked.
                _dropGroup.FixedUpdateSelf(pad);
                
                // こっちは本物
                Board.State hit_state = Board.State.None;
                if (_dropGroup.IsEnableDeproyCheck)
                {
                    // 配置チェック
                    var hit_data = owner.CheckDropEnd(side_index, _dropGroup);
                    // A hit index of -1 means no contact. Otherwise the piece snaps to the contact
                    // position and the slide counter grows. The counter is not reset when contact
                    // stops, so the 20 updates need not be consecutive.
                    if(hit_data.hit_cell_index != -1)
                    {
                        // 自分の位置を合わせる
                        owner.RefreshDropGroupPos(_dropGroup, hit_data);
                        //滑りがある
                        deproy_suberi_timer++;
                        if(deproy_suberi_timer >= Board.DEPROY_SUBERI_MAX)
                        {
                            //一定時間滑ったらもう配置
                            hit_state = Board.State.DeployEnd;
                        }
                    }
                }
                    
                // Fixing the piece: controls are turned off, the cells are written through
                // CheckCellInPiont, and the piece object is hidden because the board cells now
                // show it.
                if (hit_state == Board.State.DeployEnd)
                {
                    // ドロップの操作不能にする
                    _dropGroup.SetEnableControll(false);
                    // 着地チェック
                    owner.CheckCellInPiont(side_index,_dropGroup,is_dummy_mode);
                    //自分のは消しておく
                    _dropGroup.SetVisible(false);

                    UpdateDisp();

                    // CPU操作処理変更に伴う変更
                    cycle_state = CState.Break;
                }
                else
                {
                    // Only while the piece is still falling is None stored in board_state.
                    new_board_state = Board.State.None;
                }
            }
            else
            {
                //ダミーボードをドロップさせるのは内部計算のみで
                //画面処理は無し
                owner.TestPutDropGroup(side_index,dummy_deproy_leftup_index,dummy_rot_val,dummy_drop_group_mlparam);
                
                // CPU操作処理変更に伴う変更
                cycle_state = CState.Break;
            }
        }
		else if(cycle_state == CState.Break)
        {
            //ブロック壊れる
            cycle_state = CState.BreakWait;
            
            // ここでブロックに関する更新を行う
            owner.OnCheckBreak(side_index , BoardCellObj.FallType.None);
            
            // ExecAnime also adds combo and score when this break step removed anything.
            ExecAnime(CState.BreakWait);
        }
		else if(cycle_state == CState.BreakWait)
        {
            //ブロック壊れるウェイト
            if(IsAnimeFinish())
            {
                cycle_state = CState.Fall;
            }
        }
		else if(cycle_state == CState.Fall)
        {
            //おちる
            cycle_state = CState.FallWait;

      // First-pass falls use FallType.First, while the later pass in FallSecond uses Second, so
      // the owner can tell the two apart.
      owner.OnFallCheck(side_index,BoardCellObj.FallType.First);
            
            UpdateDisp();
            ExecAnime(CState.FallWait);
        }
		else if(cycle_state == CState.FallWait)
        {
            //おちるウェイト
            if(IsAnimeFinish())
            {
                // Falling can bring blocks into new positions, so a second break check follows
                // before erasing.
                cycle_state = CState.BreakSecond;
            }
        }
     	else if(cycle_state == CState.BreakSecond)
        {
            //ブロック壊れる
            cycle_state = CState.BreakWaitSecond;
            owner.OnCheckBreak(side_index,BoardCellObj.FallType.First);
            UpdateDisp();
            ExecAnime(CState.BreakWaitSecond);
        }
		else if(cycle_state == CState.BreakWaitSecond)
        {
            //ブロック壊れるウェイト
            if(IsAnimeFinish())
            {
                cycle_state = CState.Erase;
            }
        }
		else if(cycle_state == CState.Erase)
        {
            // vanish is the number of cells the owner reports erasing in this check.
            int vanish = owner.OnEraseCheck(side_index);
            // 落ちてきたものが消えなかった場合
            // 揃っていたところを更新して、壁を降ろす処理へ
            if(vanish == 0 && one_cycle_flg == true)
            {
                // Nothing was erased on a repeat pass, so the turn ends here. Hit columns are
                // refreshed, the attack request is sent, and the flag is reset so the next turn
                // again needs two passes.
                one_cycle_flg = false;

                // 今消えるところをない事にして画面処理
                RefreshHitCol();
                // 二周目をやる
                CycleRefresh();
                //消さない時は壁を閉じる処理
                cycle_state = CState.WallClose;

                //配置し終わったので、配置し終わった時の処理
                RequestDistub();
            }
            else
            {
                //消したブロック
                total_eat_num += vanish;
                // The running total is capped at 9999999.
                if (total_eat_num > 9999999)
                {
                    total_eat_num = 9999999;
                }

                //アニメへ
                cycle_state = CState.EraseWait;
                // Setting the flag means the next empty Erase ends the turn; after one more fall
                // and break pass the cycle comes back to Erase.
                one_cycle_flg = true;
                UpdateDisp();
                ExecAnime(CState.EraseWait);
                
                // The else branch is also taken with vanish 0 on a first pass, so scoring and the
                // counters are guarded here.
                if(vanish > 0)
                {
                    //スコアを加算しておく
                    turn_score_num += AddScore(vanish, false);
                    
                    //オールクリアの判定                  
                    if (owner.IsAllClearArea(side_index))
                    {
                        PuzzleBoard.DebugLog(side_index, "オールクリアボーナス");
                        // On an all-clear the turn's score so far is added again. For example, a
                        // turn at 300 gains another 300.
                        DbgAddScore(turn_score_num);
                    }
                    // Both counters step up once per erasing pass. combo_num also steps in
                    // ExecAnime after breaks, but rensa_num only steps here.
                    combo_num++;
                    rensa_num++;
                    
                    if(!is_dummy_mode)
                    {
                        //フィーバー演出
                        owner.CallFeverEffect(side_index);
                    }
                }
            }
        }
		else if(cycle_state == CState.EraseWait)
        {
            //消えるウェイト
            if(IsAnimeFinish())
            {
                cycle_state = CState.FallSecond;
            }

        }
		else if(cycle_state == CState.FallSecond)
        {
            //おちる
            cycle_state = CState.FallWaitSecond;
            owner.OnFallCheck(side_index,BoardCellObj.FallType.Second);
            UpdateDisp();
            ExecAnime(CState.FallWaitSecond);
        }
		else if(cycle_state == CState.FallWaitSecond)
        {
            //おちるウェイト
            if(IsAnimeFinish())
            {
                // After the second-pass falls, the break check runs again and the state loops back
                // through BreakWaitSecond to Erase. This repeats until an Erase finds nothing on a
                // repeat pass.
                cycle_state = CState.BreakWaitSecond;
                owner.OnCheckBreak(side_index, BoardCellObj.FallType.Second);
                UpdateDisp();
                ExecAnime(CState.BreakWaitSecond);
                CycleRefresh();
            }
        }
        else if(cycle_state == CState.WallClose)
        {
            // WallClose is held for exactly one update, during which IsWallClose returns true.
            cycle_state = CState.NextEffect;
            
        }
        else if(cycle_state == CState.NextEffect)
        {
            // With an attack pending, the state stays here until a release flag allows it. The
            // game-over check is reached only once no attack is pending.
            if (disturb_flg)
            {
                //おじゃまならステートを加える処理
                if(can_distube_play || egnoer_can_distube_play)
                {
                    cycle_state = CState.DisturbEffect;
                    ApplyDistub();
                }
            }
            else
            {
                //ゲームオーバー判定
                CheckGameOverSetNextState();
                
                // GameOver stops the cycle; no branch leaves that state, and only CancelGameOver
                // changes it.
                if (cycle_state == CState.GameOver)
                {
                    return Board.State.None;
                }

                cycle_state = CState.NextEffectWait;
                
                if(!is_dummy_mode)
                {
                    // 待機アニメ再生
                    ScenePuzzle.Instance.SetCharaSpineWaitAnime(side_index, GetWaitAnimeName());
                    
                    //次のDropパーツを降らせるエフェクト
                    deproy_suberi_timer = 0;
                    // The coroutine runs on the owner MonoBehaviour. In dummy mode none is
                    // started, and NextEffectWait passes as soon as next_calloutine is null.
                    next_calloutine = owner.StartCoroutine(NextDropAnime());

                }
            }
        }
        else if(cycle_state == CState.NextEffectWait)
        {
            if(next_calloutine == null)
            {
                cycle_state = CState.Next;
            }
            
        }
        else if(cycle_state == CState.Next)
        {
            //次へ

            // ゲームの結果用情報処理
            {
                // combo_num - 1 is the turn's combo count; the best value is kept before the reset
                // below.
                if (max_combo_num < combo_num - 1)
                {
                    max_combo_num =  combo_num - 1;
                }
                
                first_effect_end  = true;
                combo_num = 1;
                rensa_num = 0;
                
                turn_score_num = 0;
            }
            
            cycle_state = CState.Drop;
        }
        board_state = new_board_state;
        //外部から制御できる状態
        return GetControllState();
    }

    /// <summary>
    /// Outside code may act on the board only while a piece is being dropped: Drop reports None and
    /// every other state reports DeployEnd.
    /// </summary>
    public Board.State GetControllState()
    {
        switch (cycle_state)
        {
            case CState.Drop:                   //ドロップ
                return Board.State.None;
        }
        return Board.State.DeployEnd;
    }



    public bool IsWallClose()
    {
        return cycle_state == BoardOne.CState.WallClose;    
    }
     
    // オンライン対戦用
    public bool IsWallCloseOnlineVS()
    {
        // Relies on the CState order: WallClose, NextEffect, NextEffectWait, Next and GameOver all
        // count as closed.
        return (int)cycle_state >= (int)CState.WallClose;
    }
    
    //次のドロップを降らす演出
    IEnumerator NextDropAnime()
    {
        //まずは落下座標をリセット
        _dropGroup.ResetPos();
        
        //ドロップpieceにパラメータを適用
        SingletonMonoBehaviour<DropPieceMgr>.Instance.SetDropGroup(side_index, _dropGroup, _nextDropGroup, enable_color_flag, enable_block_flag);
        
        //派手なアニメは無し
        _dropGroup.SetNextAnimeSprite();

        // The piece stays hidden while the preview shrinks to half size over 0.2 s. The preview
        // then snaps to 0.92 scale and is refilled with no further preview.
        _dropGroup.SetVisible(false);

        _nextDropGroup.transform.DOScale(Board.NEXT_DROP_SCALE, Board.NEXT_DROP_SCALE_TIME);
        yield return new WaitForSeconds(Board.NEXT_DROP_SCALE_TIME);
        _nextDropGroup.transform.localScale = new Vector3(Board.NEXT_DROP_SCALE_1_START, Board.NEXT_DROP_SCALE_1_START, 1);
        
        //ドロップpieceにパラメータを適用
        SingletonMonoBehaviour<DropPieceMgr>.Instance.SetDropGroup(side_index, _nextDropGroup, null, enable_color_flag, enable_block_flag);
        _dropGroup.SetVisible(true);

        // A one-frame wait comes before the grow and fade tweens start.
        yield return null;
        
        _nextDropGroup.transform.DOScale(1f, Board.NEXT_DROP_SCALE_1_TIME);
        // The loops expect at least four entries in drop_obj_list. Each image is shown only if it
        // has a sprite, then fades out while growing to 1.5 times its size over 0.3 s.
        for (int i = 0; i < 4; ++i)
        {
            _dropGroup.drop_obj_list[i].AnimeImage.enabled = _dropGroup.drop_obj_list[i].AnimeImage.sprite != null;
            _dropGroup.drop_obj_list[i].AnimeImage.DOFade(0, Board.NEXT_DROP_WHITE_FADE_OUT_TIME);
            _dropGroup.drop_obj_list[i].AnimeImage.transform.DOScale(Board.NEXT_DROP_WHITE_SCALE_END, Board.NEXT_DROP_WHITE_FADE_OUT_TIME);
        }

        PlaySE("Ui_Block_Set");

        yield return new WaitForSeconds(0.3f);
        
        // Sprites are cleared after the fade so the next piece starts with hidden images.
        for (int i = 0; i < 4; ++i)
        {
            _dropGroup.drop_obj_list[i].AnimeImage.sprite = null;
            _dropGroup.drop_obj_list[i].AnimeImage.enabled = false;
        }
        // Tells NextEffectWait the animation is over, so it must stay the last step.
        next_calloutine = null;
    }

    /// <summary>
    /// Starts the owner's effect for the given state; the count the owner returns drives combo and
    /// score only for the two break-wait states.
    /// </summary>
    public void ExecAnime(CState exec_state)
    {
        // エフェクトをだす
        int vanish = owner.ExecAnime(side_index, is_dummy_mode, exec_state, combo_num);
        //WaitBreak/の時だけコンビネーション数を加算する
        //最後にドロップした落下時のエフェクトはBreakWaitにセットしないように修正
        if (exec_state == CState.BreakWait || exec_state == CState.BreakWaitSecond)
		{
            // A break adds a flat AddScore(1) with no bonus, worth 10 times the current combo_num.
            // For example, it adds 30 at combo_num 3, before the combo grows.
            if (vanish > 0)
            {
			
                //スコアを加算しておく
                turn_score_num += AddScore(1, true);

                combo_num++;

                if(!is_dummy_mode)
                {
                    //フィーバー演出
                    owner.CallFeverEffect(side_index);
                }
            }
        }
    }

    public bool IsAnimeFinish()
    {
        //ダミーモードなら強制的に終了
        if(is_dummy_mode)
            return true;
        
        return owner.IsAnimeFinish(side_index, is_dummy_mode);
    }

    public void RefreshHitCol()
    {
        owner.RefreshHitCol(side_index);
    }
    

    public void CycleRefresh()
    {
		owner.CycleRefresh(side_index);
	}

    public void UpdateDisp()
    {
        // Dummy boards never push cell state to the display objects.
        if(is_dummy_mode == true)
            return;

        owner.ApplyAllCellStateForCellObj(side_index);
    }

    public void InitDisturbColmunList()
    {
        first_distube_pos_index_list = null;
        first_distube_pos_index_list_copy = null;
    }

    public void SetDistubPosList(SortedDictionary<int, int> low_idx_dic)
    {
        // Only the first call after InitDisturbColmunList stores anything. The values are taken in
        // ascending key order and then reversed; for example, {1:4, 3:7, 6:2} gives [2, 7, 4].
        if (first_distube_pos_index_list == null)
        {
            //リバースのに使う奴は配列で作成するか
            var arr = low_idx_dic.Values.ToArray().Reverse().ToArray();
            
            first_distube_pos_index_list = new List<int>(arr);
            
            //冗長化用に作っておく
            first_distube_pos_index_list_copy = new List<int>(arr);
        }
    }

    // おじゃま通知
    private void RequestDistub()
    {
        // Dummy boards send no attack request. combo_num - 1 is passed on as the turn's combo
        // count.
        if(is_dummy_mode == true)
            return;
        
        //場所を探しておく
        owner.RequestDistube(side_index, 0, combo_num - 1);
    }

    // おじゃま通知
    public void SetDisturb(int cat_vanish_num, int last_combo_num)
    {
        // Dummy boards keep no attack state. The attack UI is updated first, and only a positive
        // turn total commits blocks and sets disturb_flg.
        if(is_dummy_mode == true)
            return ;

        //ワイワイパネルに知らせる
        owner.UpdateAttackUI(side_index, cat_vanish_num, last_combo_num);
        
        //分配ルールで今回降ってくる数を加算しておく
        if (turn_distub_sum > 0)
        {
            fall_distube_sum += turn_distub_sum;
            disturb_flg = true;
        }

        //０にして次の計算に備える
        distube_base_sum = 0;
        // Both turn counters restart so that the next series of AddDistube calls builds from zero.
        turn_distub_sum = 0;
    }

    
    //おじゃまをほんとに降らすできる状態にする
    private void ApplyDistub()
    {
        //セリフと動画
        PlayVoice(SoundMgr.eVoice.Distube_1, fall_distube_sum);

        //ここだとボードの表示が〜、お邪魔バルーンが見えちゃう問題があったからこっちでワイプの表示を行うように変更
        SetDistubeAniem(fall_distube_sum);

        //ここでアニメ

        owner.ApplyDistub(side_index, fall_distube_sum, first_distube_pos_index_list);
        
        // The count and the position list are cleared only after the owner has received them, and
        // the voice and animation choices above also read the count first.
        fall_distube_sum = 0;
        disturb_flg = false;

        InitDisturbColmunList();

        //ゲージ初期化
        SingletonMonoBehaviour<AttackUI>.Instance.UseAttackUISide(side_index);
        ScenePuzzle.Instance.SetAttackNum(side_index,0);
    }
    
    //コンボと連鎖数できまる計算式
    private int CalcDistubNum(int vanish_sum, int combo_num)
    {
        // base_num steps with the blocks removed: 1 below 9, 2 for 9 to 12, 4 for 13 to 19, and 5
        // from 20. The result is base_num times the combo count (combo_num - 1, floored at 0); for
        // example, 14 blocks at combo_num 3 give 4 * 2 = 8.
        var base_num = 1;
        
        if (vanish_sum >= 20)//Game_distube_turn_16_combo)
        {
            base_num = 5;
        }
        else if (13 <= vanish_sum && vanish_sum < 20)//Game_distube_turn_combo)
        {
            base_num = 4;
        }
        else if (9 <= vanish_sum && vanish_sum < 13)
        {
			base_num = 2;
        }

		var add_num = combo_num - 1;

        if (add_num < 0)
        {
            add_num = 0;
        }
        var ret = add_num * base_num;

        //1pでcpuの時だけ、低下アイテム削除フラグが立っていたら
        if ((int)SingletonMonoBehaviour<StageMgr>.Instance.PlayMode == (int)StageMgr.ePlayMode.Normal && side_index == 1&&ret > 0)
        {
            // Only in NORMAL mode on side 1 is a positive result scaled by StageMgr's difficulty
            // factor and rounded up; zero stays zero.
            ret = Mathf.CeilToInt(ret *
                                  SingletonMonoBehaviour<StageMgr>.Instance.GetDifficltyAttack((int)SingletonMonoBehaviour<SaveDataMgr>.Instance.AttackDiffculty));
        }
        
        return ret;
    }



    
    public int AddDistube(int add_num, int combo_num, out int now_distube_num)
    {
        // Recomputes the turn total from the running block count. The increase over the previous
        // total, floored at 0, goes out through now_distube_num, and the return value is the
        // committed plus turn total. For example, base 5, add 5, combo_num 3 and a previous total
        // of 2 give CalcDistubNum(10, 3) = 4, an increase of 2 and a new total of 4.
        var now_num =  CalcDistubNum(distube_base_sum + add_num, combo_num);
        
        now_distube_num = now_num - turn_distub_sum;

        if (now_distube_num < 0)
        {
            now_distube_num = 0;
        }
        
        turn_distub_sum = now_num;
        
        distube_base_sum += add_num;
        
        //今回降ってくるおじゃまの予定数
        return fall_distube_sum + turn_distub_sum;
    }

    private string GetWaitAnimeName()
    {
        //ピンチかどうか調べる
        if (owner.GetHeightIndex(side_index) <= 5)
        {
            // A height index of 5 or less selects the pinch animation.
            return "game_pinch";
        }

        return "game_wait";
    }
    private void SetDistubeAniem(int vnum)
    {
        //ピンチかどうか調べる
        var wait_name = GetWaitAnimeName();

        // Fewer than 15 falling blocks play the sad reaction and 15 or more the surprised one;
        // both then return to the current wait animation.
        if (vnum < 15)
        {
            ScenePuzzle.GetInstance().SetCharaSpineAnime(side_index , "adv_sad" ,wait_name);
        }
        else
        {
            ScenePuzzle.GetInstance().SetCharaSpineAnime(side_index , "adv_surprised" ,wait_name);
        }
    }
        
    //消えた数に応じてスコアを加算する
    int AddScore(int vanish_num, bool skip_bonus)
    { 
        // Points are vanish_num * 10 * combo_num, and with bonuses allowed a combo_num of 5 or
        // more doubles them. For example, 4 cells at combo_num 5 give 200, doubled to 400.
        int see_num = vanish_num * Board.SCORE_BASE_VALUE * combo_num;

        if(skip_bonus == false)
        {
            //ボーナス点の倍率の調整用
            var double_num = 0;
            
            if (combo_num >= Board.COMBO_SCORE_BONUS_TRETHOLD)
            {
                PuzzleBoard.DebugLog(side_index, $"５コンボボーナス v:{ vanish_num} c:{combo_num}");
                double_num += Board.COMBO_SCORE_BONUS;
            }
            if (double_num > 0)
                see_num *= double_num;
        }           

        score_num += see_num;

        // Dummy boards return right after adding, with no display update.
        if(is_dummy_mode)
            return see_num;
            
        if (score_num > Board.MAX_SCORE)
        {
            score_num = Board.MAX_SCORE;
        }

        ScenePuzzle.Instance.SetScore(side_index, score_num);

        return see_num;
    }

    public void DbgAddScore(int add_score)
    {
        // Adds a raw amount, caps the total at 9999999, and shows it unless in dummy mode.
        score_num += add_score;

        if (score_num > Board.MAX_SCORE)
            score_num = Board.MAX_SCORE;

        if(is_dummy_mode)
            return;
        
        ScenePuzzle.Instance.SetScore(side_index, score_num);
    }


    //ドロップpieceをスクリプト値で決定する。今一体デバッグ用（main-2d）
    public void ResetDropGroup(int[] now_group, int[] next_group)
    {
        // Fills both pieces from the given parameter arrays using the character selected for this
        // side.
        var chara_index = StageMgr.GetSelectCharaIndex((StageMgr.Side)side_index);

        SingletonMonoBehaviour<DropPieceMgr>.Instance.SetDropGroupMlParam(chara_index,_dropGroup, now_group);
        SingletonMonoBehaviour<DropPieceMgr>.Instance.SetDropGroupMlParam(chara_index, _nextDropGroup, next_group);
    }



    public bool CheckGameOverSetNextState()
    {
        //ゲームオーバー判定+ゲームオーバー側はそこで処理を止める
        if (owner.CheckGameOver(side_index) != -1)
        {
            // Any owner result other than -1 means game over; the state is set and true is
            // returned.
            cycle_state = CState.GameOver;
            return true;
        }

        return false;
    }

    public bool IsGameOver()
    {
        return cycle_state == CState.GameOver;
    }

    public void CancelGameOver()
    {
        if (cycle_state == CState.GameOver)
        {
            // Resumes at NextEffectWait, so the following update moves on to Next once no drop
            // coroutine is pending.
            cycle_state = CState.NextEffectWait;
        }
    }

    
    //ボイスをならす
    void PlayVoice(SoundMgr.eVoice voice_type, int sub_value = 0)
    {
        if(is_dummy_mode == true)
            return ;
        
        switch (voice_type)
        {
            case SoundMgr.eVoice.Rensa_1:
                // Rensa_1 is offset by sub_value through enum arithmetic and capped at Rensa_8,
                // which requires consecutive enum values.
                voice_type = SoundMgr.eVoice.Rensa_1 + sub_value;
                //コンボ数が多いと８が出ない
                voice_type = voice_type > SoundMgr.eVoice.Rensa_8 ? SoundMgr.eVoice.Rensa_8 : voice_type;
                break;

            case SoundMgr.eVoice.Distube_1:
                // More than 14 blocks selects Distube_3; otherwise Distube_1 or Distube_2 is
                // chosen with equal chance.
                if (sub_value > 14)
                {
                    voice_type = SoundMgr.eVoice.Distube_3;
                }
                else
                {
                    voice_type = SoundMgr.eVoice.Distube_2;
                    if (UnityEngine.Random.value < 0.5f)
                    {
                        voice_type = SoundMgr.eVoice.Distube_1;
                    }
                }
                break;
        }


        
        SingletonMonoBehaviour<SoundMgr>.Instance.PlayVoice(side_index, voice_type, StageMgr.GetSelectCharaIndex((StageMgr.Side) side_index));
    }
    void PlaySE(string se_name, int sub_value = 0)
    {
        if(is_dummy_mode == true)
            return ;
        
        SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("se_all", se_name);
    }

    public void SetDropGroupMoveEnable(bool b)
    {
        _dropGroup.SetEnableMove(b);
    }


    public void SetCanDistube(bool b)
    {
        can_distube_play = b;
    }
};
