/*
 * Controls one 2×2 falling block group on a PuzzleBoard. Init and ResetPos place it on a grid of
 * 80-unit columns. FixedUpdateSelf, run each step by the owner, first probes board cells with
 * colliders to decide whether rotation and each sideways move are allowed. It then handles rotate,
 * sideways and fast-drop input and lowers the group in fixed-size steps on a countdown. spot_flag
 * records the four slots and is permuted with each 90-degree turn; colors, slot flags, position
 * and rotation are packed into and restored from P2PData for the online opponent.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class DropGroup : MonoBehaviour {
    public CanvasGroup cgroup;

    [UnityEngine.SerializeField, Custom.Disable]
    private int pos_x;
    [UnityEngine.SerializeField, Custom.Disable]
    private int pos_y;

    [UnityEngine.SerializeField, Custom.Disable]
    private int left_up_index;

    [UnityEngine.SerializeField, Custom.Disable]
    private Vector2 LeftPos = Vector2.zero;

    [UnityEngine.SerializeField]
    private float speed = 1.0f;

    private PuzzleBoard owner;

    /// <summary>
    /// Sign of the 90-degree z turn: RotLeft turns +90 (counterclockwise), RotRight turns -90.
    /// </summary>
    public const int RotLeft = 1;
    public const int RotRight = -1;

    [UnityEngine.SerializeField]
    private BoxCollider2D[] move_check_collider;
    public float move_x = 160.0f;
    public float move_y = -655.0f;
    [UnityEngine.SerializeField]
    private int h_index;

    [UnityEngine.SerializeField]
    private int side_index;

    [UnityEngine.SerializeField, Custom.Disable]
    [UnityEngine.Tooltip("そもそも動けるか")]
    private bool enable_move = true;
    [UnityEngine.SerializeField, Custom.Disable]
    [UnityEngine.Tooltip("操作できるか")]
    private bool enable_controle = true;

    [UnityEngine.SerializeField]
    private BoxCollider2D _rot_checkCollier;
    [UnityEngine.SerializeField, Custom.Disable]
    [UnityEngine.Tooltip("配置の判定を行うか")]
    public bool enable_hitcheck = true;
    public bool IsEnableDeproyCheck { get { return this.enable_hitcheck; } }

    // 移動可能かどうか
    [UnityEngine.SerializeField, Custom.Disable]
    private bool[] enable_hmove = new bool[2];

    public List<DropObj> drop_obj_list;     

    /// <summary>
    /// Slots in the order top-left, top-right, bottom-left, bottom-right, matching the probe
    /// offsets in CheckMoveCollider.
    /// </summary>
    [UnityEngine.SerializeField, Custom.Disable]
    public bool[] spot_flag = new bool[4];

    [UnityEngine.SerializeField, Custom.Disable]
    private bool enable_rot = true;

    //----------
    [UnityEngine.SerializeField, Custom.Disable, UnityEngine.Tooltip("次の移動先ラインインデックス")]
    private int next_h_index = -1;

    [UnityEngine.SerializeField, Custom.Disable, UnityEngine.Tooltip("横移動のタイマー（使わない）")]
    private float move_x_time = 0.0f;
    [UnityEngine.SerializeField, Custom.Disable, UnityEngine.Tooltip("横移動の移動量（基本的に使ってない）")]
    private float add_x = 0.0f;
    /// <summary>
    /// Countdown drained by deltaTime times speed. When it goes below zero the group steps down one
    /// increment.
    /// </summary>
    [UnityEngine.SerializeField, Custom.Disable, UnityEngine.Tooltip("移動用のカウンター")]
    private float move_wait = 0.0f;
    [UnityEngine.SerializeField, Custom.Disable, UnityEngine.Tooltip("出現時のHインデックス")]
    private int first_h_index;
    //----------
    private ContactFilter2D main_contact_filter;

    private void Start() {
    }

    /// <summary>
    /// Shared by every group. InitEnvParam or InitTokotonEnvParam sets them, and they scale the
    /// fall step in FixedUpdateSelf.
    /// </summary>
    public static float FALL_SPEED_MUL_VALUE = 1.0f;
    private static float DIFFICULTY_FALL_SPEED = 1.0f;

    public static void InitEnvParam() {
        FALL_SPEED_MUL_VALUE = 1.0f;

        // Difficulty speed comes from the saved setting, but online matching scenes always use
        // level 1.
        DIFFICULTY_FALL_SPEED = SingletonMonoBehaviour<StageMgr>.Instance.GetDifficltySpeed((int)SingletonMonoBehaviour<SaveDataMgr>.Instance.SpeedDifficuly);
        switch(GameMgr.Instance.Scene) {
            case GameDefine.eScene.OnlinePuzzleVS:
            case GameDefine.eScene.OnlineMatchingTokoton:
                DIFFICULTY_FALL_SPEED = SingletonMonoBehaviour<StageMgr>.Instance.GetDifficltySpeed(1);
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Steps become 0.7 of normal size (26 * 0.7 = 18.2 units) and difficulty is fixed at 1.
    /// </summary>
    public static void InitTokotonEnvParam() {
        FALL_SPEED_MUL_VALUE = 0.7f;
        // 難易度固定
        DIFFICULTY_FALL_SPEED = 1.0f;
    }

    public void SetEnableMove(bool b) {
        this.enable_move = b;
    }

    /// <summary>
    /// sy sets the starting row height: sy 2 gives LeftPos (86, 240). sx is only stored here;
    /// ResetPos is what applies it to x and h_index.
    /// </summary>
    public void Init(int sx , int sy , PuzzleBoard owner , int side_index) {
        this.first_h_index = sx;

        this.LeftPos = new Vector3(86.0f , 80.0f + (80.0f * sy) , 0.0f);
        this.SetLeftPos(this.LeftPos);

        this.owner = owner;
        this.move_y = -300.0f;

        this.side_index = side_index;
    }

    public void FixedUpdateSelf(PadData pad) {
        if(!this.enable_move) {
            return;
        }



        // Runs before input so the rotation and sideways flags reflect the current position.
        this.CheckMoveCollider();
        if(this.enable_controle) {
            if(pad != null) {
                // A rotation uses up the whole step: no pending column change or fall happens on
                // this pass. With a null pad, speed keeps its last value.
                if(TorretroPad.IsRotRightBtn(pad)) {
                    this.SetRot(DropGroup.RotRight);        //回転
                    return;
                } else if(TorretroPad.IsRotLeftBtn(pad)) {
                    this.SetRot(DropGroup.RotLeft);         //回転
                    return;
                } else if(pad.CheckArrowRepeat(PadData.eBtn.Left)) {
                    this.MoveH(-1 , this.enable_hmove[0]);  //横移動
                } else if(pad.CheckArrowRepeat(PadData.eBtn.Right)) {
                    this.MoveH(1 , this.enable_hmove[1]);   //横移動
                }

                //回転中でなければ
                if(pad.CheckArrow(PadData.eBtn.Down)) {
                    //下
                    this.speed = 10.0f;
                } else {
                    this.speed = 1.0f;
                }
            }
        }

        // Applies the column chosen by MoveH: column 3 gives x = 86 + 240 = 326. next_h_index
        // returns to -1, meaning nothing is pending.
        if(this.next_h_index != -1) {
            float pos_x = this.LeftPos.x + (this.next_h_index * Board.CELL_SIZE);
            Vector3 pos = this.transform.localPosition;
            pos.x = pos_x;
            this.transform.localPosition = pos;

            this.h_index = next_h_index;
            this.next_h_index = -1;
        }


        float move = 0.0f;
        // At most one step per call. With speed 1 and both multipliers 1, the group drops 26 units
        // about every 0.096 s; holding down (speed 10) drains the countdown ten times faster.
        this.move_wait -= Time.deltaTime * this.speed;
        if(this.move_wait < 0.0f) {
            move = Board.MOVE_ADD_Y * FALL_SPEED_MUL_VALUE * DIFFICULTY_FALL_SPEED;
            this.move_wait = Board.MOVE_WAIT_TIME;
        }

        this.transform.localPosition += new Vector3(0.0f , move , 0.0f);
    }

    public void SetEnableControll(bool b) {
        this.enable_controle = b;
    }

    public void SetVisible(bool b) {
        this.gameObject.SetActive(b);
    }

    //空いているポジションか
    public bool IsEmptyIndex(int i) {
        // Returns the slot flag as it is.
        return this.spot_flag[i];
    }

    /// <summary>
    /// 左上の座標を変更
    /// </summary>
    public void SetLeftPos(Vector2 v) {
        // Sets the position straight to v, without any column offset.
        this.LeftPos = v;
        this.transform.localPosition = v;
    }

    /// <summary>
    /// リセット
    /// </summary>
    public void ResetPos() {
        // Restores the spawn column and the LeftPos height, clears the rotation, and re-enables
        // control and visibility.
        float pos_x = this.LeftPos.x + (this.first_h_index * Board.CELL_SIZE);
        Vector3 pos = this.LeftPos;
        pos.x = pos_x;
        this.transform.localPosition = pos;
        this.h_index = this.first_h_index;

        this.transform.localRotation = UnityEngine.Quaternion.identity;
        this.SetEnableControll(true);
        this.SetVisible(true);
    }

    /// <summary>
    /// 横に移動
    /// </summary>
    private void MoveH(int dir , bool enable_move) {
        if(move_seqence != null) {
            move_seqence.Complete();
            move_seqence = null;
        } else {
            // Columns outside 0 to 5 are refused. The parameter enable_move is the per-side result
            // of CheckMoveCollider and hides the field of the same name. The move is only stored
            // in next_h_index for FixedUpdateSelf to apply.
            if(h_index + dir < 0 || h_index + dir > 5 || enable_move == false) {
                return;
            }

            next_h_index = h_index + dir;
            this.add_x = Board.CELL_SIZE * dir;
            this.move_x_time = -0.2f;
        }
    }

    private Sequence rot_seqence;
    private Sequence move_seqence;
    /// <summary>
    /// 回転
    /// </summary>
    private void SetRot(int dir = 1) {
        // 進行中のが会ったら終わらせる
        if(rot_seqence != null) {
            // Each new tween turns relative to the current rotation, so finishing the running one
            // first keeps turns at exact multiples of 90 degrees.
            rot_seqence.Complete();
        }

        if(this.enable_rot == false) {
            return;
        }

        this.enable_hitcheck = false;
        // Turns 90 degrees in 0.1 s, waits 0.02 s, then sets enable_hitcheck.
        this.rot_seqence = DOTween.Sequence()
            .SetRelative()
            .Append(this.transform.DOLocalRotate(new Vector3(0.0f , 0.0f , 90 * dir) , 0.100f))
            .AppendInterval(0.020f)
            .OnComplete(() => {
                this.enable_hitcheck = true;
            })
            .Play(); ;

        // 回転音
        SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("se_all" , "Ui_Block_Roll");

        // spot_flag is permuted at once, not when the tween ends.
        if(dir == DropGroup.RotLeft) {
            //左回転
            DropGroup.RotArrayLeft(ref this.spot_flag);
        } else {
            DropGroup.RotArrayRight(ref this.spot_flag);

        }

    }

    /// <summary>
    /// 左回転
    /// </summary>
    public static void RotArrayLeft<T>(ref T[] src_array) {
        // Counterclockwise: with [TL, TR, BL, BR] = [a, b, c, d], the result is [b, d, a, c].
        // Needs at least four elements.
        T temp = src_array[0];
        src_array[0] = src_array[1];
        src_array[1] = src_array[3];
        src_array[3] = src_array[2];
        src_array[2] = temp;
    }

    /// <summary>
    /// 右回転
    /// </summary>
    public static void RotArrayRight<T>(ref T[] src_array) {
        // Clockwise and the inverse of RotArrayLeft: [a, b, c, d] becomes [c, a, d, b].
        T temp = src_array[3];
        src_array[3] = src_array[1];
        src_array[1] = src_array[0];
        src_array[0] = src_array[2];
        src_array[2] = temp;
    }

    private void CheckMoveCollider() {
        this.enable_rot = true;
        Collider2D[] hitcheck = new Collider2D[50];
        // Rotation is blocked when the rotation collider overlaps a BoardCellCenter whose board
        // cell is not empty. Hits beyond the 50-slot buffer are not seen.
        int ret = this._rot_checkCollier.OverlapCollider(this.main_contact_filter , hitcheck);
        if(ret > 0) {
            for(int k = 0; k < ret; k++) {
                if(hitcheck[k].tag == "BoardCellCenter") {
                    //判定
                    BoardCellObj _cell_obj = hitcheck[k].transform.parent.gameObject.GetComponent<BoardCellObj>();
                    if(_cell_obj != null) {
                        if(owner.GetCellState(_cell_obj.all_index).IsEmptyCell() == false) {
                            this.enable_rot = false;
                        }
                    }
                }
            }
        }

        // Per-slot probe offsets, in the same slot order as spot_flag. The loop below reads at
        // most four entries.
        float[] y = new float[] {
            40.0f, 40.0f,
           -40.0f, -40.0f
        };
        float[] x = new float[] {
           -80.0f ,  80.0f ,
           -80.0f ,  80.0f
        };

        this.enable_hmove[0] = this.enable_hmove[1] = true;

        float cal = 0.0f;
        //移動可能チェック
        for(int i = 0; i < this.move_check_collider.Length; i++) {
            // A set slot widens the box to 160 and centers it at x[i]. Slot 0 then spans x -160 to
            // 0 instead of -80 to 0, reaching one column further out.
            this.move_check_collider[i].size = new Vector2((this.spot_flag[i] ? 160.0f : 80.0f), 80.0f);
            this.move_check_collider[i].offset = new Vector2((this.spot_flag[i] ? x[i] : x[i] * 0.5f), y[i] + cal);
            CircleCollider2D[] _hitcheck = new CircleCollider2D[50];
            int _ret = this.move_check_collider[i].OverlapCollider(new ContactFilter2D() , _hitcheck);
            if(_ret > 0) {
                for(int j = 0; j < _ret; j++) {
                    if(_hitcheck[j].tag == "BoardCellCenter") {
                        //判定
                        BoardCellObj _cell_obj = _hitcheck[j].transform.parent.gameObject.GetComponent<BoardCellObj>();
                        if(_cell_obj != null) {
                            if(owner.GetCellState(_cell_obj.all_index).IsEmptyCell() == false) {
                                // Even slots feed the left flag and odd slots feed the right.
                                // break only stops scanning this collider's hits.
                                this.enable_hmove[i % 2] = false;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    public int rd_index;

    public void SetNextAnimeSprite() {
        for(int i = 0; i < this.drop_obj_list.Count; i++) {
           DropObj obj = this.drop_obj_list[i];
           obj.SetNextAnimeSprite();
           obj.AnimeImage.enabled = true;
        }

        // Sets the wait before the first step to about ten times the normal 0.096 s interval,
        // divided by the multiplier: about 1.37 s at 0.7.
        this.move_wait = Board.FIRST_MOVE_WAIT_TIME / FALL_SPEED_MUL_VALUE;
    }

    //-----------------
    // マルチ関連
    //-----------------
    public int[] GetMlParam() {
        int[] param = new int[4];
        for(int _i = 0; _i < 4; _i++) {
            // A null entry leaves 0 in its slot. The list needs at least four entries.
            if(this.drop_obj_list[_i] == null) {
                continue;
            }
            param[_i] = this.drop_obj_list[_i].GetMlParam();
        }
        return param;
    }
    public float[] GetMlParamF() {
        float[] param = new float[4];
        int[] p = this.GetMlParam();
        for(int _i = 0; _i < 4; _i++) {
            param[_i] = (float)p[_i];
        }
        return param;
    }

    /// <summary>
    /// 送信データ作成
    /// </summary>
    public void SetVSSendDataGroupColor(ref byte[] dest_data) {
        for(int i = 0; i < 4; i++) {
            // Writes one byte per DropObj into dest_data[0..3], so all four entries must be
            // present.
            dest_data[i] = this.drop_obj_list[i].GetVSData();
        }
    }

    /// <summary>
    /// 色を適用する
    /// </summary>
    public void ApplyVSSendDataGroupColor(byte[] src_data , bool apply_spot_flag) {
        for(int i = 0; i < 4; i++) {
            // ApplyVSData's result becomes the slot flag only when apply_spot_flag is set.
            bool flag = this.drop_obj_list[i].ApplyVSData(src_data[i]);
            if(apply_spot_flag) {
                this.spot_flag[i] = flag;
            }
        }
    }

    /// <summary>
    /// カラー設定
    /// </summary>
    public void SetVSSendData(ref OnlineVSModule.P2PData dest_data) {
        this.SetVSSendDataGroupColor(ref dest_data.drop_pice);
        dest_data.drop_spot_flag = 0;
        for(int i = 0; i < 4; i++) {
            if(this.spot_flag[i]) {
                // Bit i carries slot i: flags true, false, false, true give 0x09.
                dest_data.drop_spot_flag |= (byte)(0x01 << i);
            }
        }
        // Position is truncated to whole units. eulerAngles.z lies in 0 to 360, so a -90 turn is
        // sent as 270.
        dest_data.drop_pice_x = (short)((RectTransform)this.transform).anchoredPosition.x;
        dest_data.drop_pice_y = (short)((RectTransform)this.transform).anchoredPosition.y;
        dest_data.drop_pice_rot = (short)((RectTransform)this.transform).localRotation.eulerAngles.z;
    }

    /// <summary>
    /// データ適用する
    /// </summary>
    public void ApplyVSSendData(OnlineVSModule.P2PData src_data) {
        // Reverses the bit packing, then sets position and rotation at once without a tween.
        // Colors arrive separately through ApplyVSSendDataGroupColor.
        for(int i = 0; i < 4; i++) {
            bool flag = false;
            if((src_data.drop_spot_flag & (byte)(0x01 << i)) != 0) {
                flag = true;
            }
            this.spot_flag[i] = flag;
        }
        ((RectTransform)this.transform).anchoredPosition = new Vector2(src_data.drop_pice_x , src_data.drop_pice_y);
        this.transform.localRotation = Quaternion.Euler(0.0f , 0.0f , (float)src_data.drop_pice_rot);
    }
}
