/*
 * Acts as an ML-Agents agent that plays one side of the shared board by feeding a virtual pad.
 * When the watched board reaches its Next state, UpdateSelf starts the ThinkDeproy coroutine. The
 * coroutine copies the live cells and the current and next piece data, then simulates placements
 * on a worker task, using a dummy BoardOne backed by the PuzzleBoard on this GameObject. In
 * heuristic mode the ranked choice goes through SetHumanPlay and Heuristic. Otherwise the
 * simulation only fills board_patn_array for action masking, and the trained model chooses.
 * OnActionReceived turns the chosen action into a queue of timed presses, which UpdateSelf plays
 * out while the piece drops; curriculum parameters set colors, block kinds and reward scales.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static PadData;
using System;
using Unity.MLAgents;
using System.Threading.Tasks;
using Unity.MLAgents.Sensors;

public class PuzzleCpu : Agent
{
    /// <summary>
    /// Idol waits for a new piece, Think lasts until a decision arrives, and Answer lasts while
    /// queued presses play out. GameOver is set by SetSettlement, and its case in UpdateSelf does
    /// nothing.
    /// </summary>
    public enum eState
    {
        Idol,
        Think,
        Answer,//実行
        GameOver,
    }

    /// <summary>
    /// Passed to ThinkCpu to run every placement only for game-over flags. It matches the case 99
    /// label there, so the two must change together.
    /// </summary>
    private const int SKIP_COMPAIR_BOARD_ASSESMENT_LEVEL = 99;

    [SerializeField, Custom.Disable] private eState now_state = eState.Idol;

    /// <summary>
    /// Selects which 7-wide half of the 14-wide grid this agent plays. Column and observation
    /// offsets multiply it by 7, and IsMyBoardIndex treats 0 as the left half and any other value
    /// as the right.
    /// </summary>
    [SerializeField, Custom.Disable] private int side_index = -1;

    /// <summary>
    /// Simulation board put in dummy mode by Init; TestBoardRun drives it with a forced target
    /// column and rotation.
    /// </summary>
    [SerializeField, Custom.Disable] private BoardOne dummy_board;
    [SerializeField, Custom.Disable] PadData dummyPad;
    [SerializeField, Custom.Disable] private PuzzleBoard owner;

    /// <summary>
    /// SetDummyPad resets this to -1, and UpdateSelf returns it once the press queue runs empty.
    /// </summary>
    [SerializeField, Custom.Disable] private int deproy_index = -1;
    [SerializeField, Custom.Disable] private int deproy_rot_value = -1;


    /// <summary>
    /// Snapshot of the live board taken by SyncNowBoardCellState; the working list is restored from
    /// it before each simulated placement.
    /// </summary>
    [SerializeField, Tooltip("変化前のデータ"), Custom.Disable] CellStateData[] _dummy_cell_state_list_base;
    [SerializeField, Tooltip("操作用のデータ"), Custom.Disable] private CellStateData[] _dummy_cell_state_list;
    CellStateData[] _continue_dummy_cell_state_list;

    /// <summary>
    /// 現在のCPUが見ているBoardOne
    /// </summary>
    [SerializeField, Tooltip("接続されてるBoardOne"), Custom.Disable] BoardOne owner_boardone;

    /// <summary>
    /// Reset when a new piece arrives and advanced by frame time while presses are played in
    /// Answer.
    /// </summary>
    float wait_time;


    /// <summary>
    /// Filled on the main thread so the worker task started in ThinkDeproy can draw random values
    /// without calling UnityEngine.Random, which Unity allows only on the main thread.
    /// </summary>
    [SerializeField, Tooltip("スレッドでランダム値を使うための事前プール"), Custom.Disable] List<float> randm_pool_list = new List<float>();
    /// <summary>
    /// When non-negative and the stage number plus one equals 4, CollectDiscreteActionMasks masks
    /// the four actions of this column.
    /// </summary>
    int last_put_column_idx = -1;

    #region ダミーパットのデータ
    /// <summary>
    /// One queued virtual press: pad_button_bit is cast to eBtn and pressed once wait_time has
    /// counted below zero. Only the head of the queue counts down, so delays add up one after
    /// another.
    /// </summary>
    [System.Serializable]
    public class DummyInputData
    {
        /// <summary>
        /// Default delay when none is given; every call in this class passes an explicit delay.
        /// </summary>
        const float WAIT_TIME_MAX = 0.03f;

        public float wait_time;

        public int pad_button_bit;
        public DummyInputData(int pat, float wt = WAIT_TIME_MAX)
        {
            pad_button_bit = pat;
            wait_time = wt;
        }
    };
    [SerializeField, Custom.Disable] List<DummyInputData> _dummy_input_list;
    #endregion

    /// <summary>
    /// Used while idle during Drop: Full presses Down every frame, Half only when the drop group's
    /// anchored y is below zero, and None never.
    /// </summary>
    [SerializeField, Custom.Disable]
    eDownType enable_down_key = eDownType.None;

    /// <summary>
    /// Grows by frame time in every UpdateSelf call and is reset by InitWallOpenTime, so it
    /// measures the time since the last wall-open press was queued.
    /// </summary>
    [SerializeField, Custom.Disable]
    float wall_open_timer;
    /// <summary>
    /// Random delay between 30 and 55 seconds that wall_open_timer must pass before
    /// IsWallOpenEnable can return true.
    /// </summary>
    [SerializeField, Custom.Disable]
    float need_wall_open_time;
    [SerializeField, Custom.Disable]
    eOpen wall_open_flag;

    public enum eOpen
    {
        None,
        Need,
        Used,
    }

    /// <summary>
    /// Pushed to the owner board on every UpdateSelf call through SetEnablePiceColor, together with
    /// block_flag; SetCurricurumLevelParam overwrites both.
    /// </summary>
    [SerializeField, Custom.Disable]
    public int enable_color = 3;
    [SerializeField, Custom.Disable]
    public int block_flag = 2;

    #region ダミーボードのデータ

    /// <summary>
    /// ブロックの評価理税
    /// </summary>
    [System.Serializable]
    public class DummyBoardAssessment
    {
        public int y_line;
        public int rot_val;

        public bool is_gameover;
        public bool is_openattack;

        public int valid_cell_num;
        public int max_height;

        public List<int> some_color_group_list = new List<int>();
        public int combo_num;

        public int futuer_count;
        int futuer_yline;
        int futuer_rotval;

        /// <summary>
        /// Debug text of the metrics; the future column and rotation are appended only when
        /// futuer_count is positive.
        /// </summary>
        public string tostring()
        {
            string ret = string.Format("未来{0} セル数{1} 高さ{2} 隣接数{3} コンボ数{4} ゲームオーバー{5} 開放{6} Y{7} R{8}",
                futuer_count,
                valid_cell_num,
                max_height,
                some_color_group_list.Count,
                combo_num,
                is_gameover,
                is_openattack,
                y_line,
                rot_val
                );

            if (futuer_count > 0)
            {
                ret += string.Format(" FY{0} FR{1}",
                    futuer_yline,
                    futuer_rotval);
            }

            return ret;
        }

        //同じであれば
        public bool Equal(DummyBoardAssessment src_data)
        {
            if (valid_cell_num == src_data.valid_cell_num &&
                max_height == src_data.max_height &&
                combo_num == src_data.combo_num)
            {
                if (some_color_group_list.Count != src_data.some_color_group_list.Count)
                {
                    return false;
                }
                for (int i = 0; i < some_color_group_list.Count; i++)
                {
                    if (some_color_group_list[i] != src_data.some_color_group_list[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts the groups that have exactly tgt_connect cells. Example: sizes [1,3,3,4] with
        /// tgt_connect 3 give 2.
        /// </summary>
        public int GetSomeColorConnectNum(int tgt_connect)
        {
            if (some_color_group_list.Count == 0)
            {
                return 0;
            }
            int ret = 0;
            foreach (var data in some_color_group_list)
            {
                if (data == tgt_connect)
                {
                    ret++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Because the list is sorted ascending, the last entry is the largest group; [1,3,3,4]
        /// gives 4, and an empty list gives 0.
        /// </summary>
        public int GetMaxSomeColorConnectNum()
        {
            if (some_color_group_list.Count == 0)
            {
                return 0;
            }
            return some_color_group_list[some_color_group_list.Count - 1];
        }

        /// <summary>
        /// Overwrites the column, rotation and future count; the private future column and rotation
        /// printed by tostring are left as they are.
        /// </summary>
        public void SetContinueData(int column, int rot, int fc)
        {
            y_line = column;
            rot_val = rot;
            futuer_count = fc;
        }
    }

    /// <summary>
    /// Holds 24 entries in the order column*4+rotation, the same encoding as the action index, so
    /// entry i describes action i when masks are built.
    /// </summary>
    [SerializeField]
    List<DummyBoardAssessment> board_patn_array = new List<DummyBoardAssessment>();

    /// <summary>
    /// 達成内容の観測変数 baseがついているので初回チェック
    /// </summary>
    [SerializeField, Custom.Disable] DummyBoardAssessment base_result_data;
    /// <summary>
    /// Written by the worker task and read on the main thread only after the task has completed. In
    /// the model path it may be replaced by a bare open-attack marker that OnActionReceived checks.
    /// </summary>
    DummyBoardAssessment think_data;

    #endregion

    /// <summary>
    /// 現在の報酬
    /// </summary>
    [SerializeField, Custom.Disable] float now_reward;
    /// <summary>
    /// 次が負の報酬
    /// </summary>
    [SerializeField, Custom.Disable] bool next_minas_reward;

    /// <summary>
    /// Reused across evaluations; GetSomeColorCellNum clears it before each board scan.
    /// </summary>
    PuzzleBoard.SomeColorData tmp_somecolor_list = new PuzzleBoard.SomeColorData();

    /// <summary>
    /// ダミーボード
    /// </summary>
    public CellStateData[] DummyCellStateList
    {
        get
        {
            return _dummy_cell_state_list;
        }
    }

    /// <summary>
    /// Simulation PuzzleBoard on this GameObject. ResetDummyBoardCellState and GetMaxHeight repoint
    /// its cell list to the array they work on.
    /// </summary>
    PuzzleBoard DymmyPuzzleBoard;

    public BoardOne DummyBoard
    {
        get
        {
            return dummy_board;
        }
    }

    void SetState(eState st)
    {
        now_state = st;
    }

    Agent _self_agent;
    Unity.MLAgents.Policies.BehaviorParameters _bparam;

    /// <summary>
    /// Scale applied to every reward in SendReward; at 1 the rewards pass through unchanged.
    /// </summary>
    private const float mul_reward_val = 1f;


    /// <summary>
    /// Must run before UpdateSelf, since it builds the pad, the dummy board and the cell arrays. A
    /// supplied model forces inference. If no model is supplied and none is assigned in
    /// BehaviorParameters, the behavior becomes HeuristicOnly, so ThinkCpu's rules drive play.
    /// </summary>
    public void Init(PuzzleBoard owner, int side_index, Unity.Barracuda.NNModel nn_model = null)
    {
        _self_agent = this.gameObject.GetComponent<Agent>();
        _bparam = this.gameObject.GetComponent<Unity.MLAgents.Policies.BehaviorParameters>();

        if (nn_model != null)
        {
            _bparam.Model = nn_model;
            _bparam.BehaviorType = Unity.MLAgents.Policies.BehaviorType.InferenceOnly;
        }

        if (_bparam.Model == null)
        {
            _bparam.BehaviorType = Unity.MLAgents.Policies.BehaviorType.HeuristicOnly;
        }

        DymmyPuzzleBoard = this.transform.GetComponent<PuzzleBoard>();
        DymmyPuzzleBoard.InitTmpList();
        DymmyPuzzleBoard.skip_dbg_gui = true;


        this.side_index = side_index;
        this.owner = owner;
        dummyPad = new PadData();

        // Starts with both sticks centered and every button released.
        dummyPad.UpdatePad(0f, 0f, 0f, 0f, false, false, false, false, false, false, false, false, false, false, false, false);

        dummy_board = new BoardOne();
        dummy_board.Init(
            DymmyPuzzleBoard, side_index);

        dummy_board.is_dummy_mode = true;

        //セルを用意する
        _dummy_cell_state_list = new CellStateData[196];
        _dummy_cell_state_list_base = new CellStateData[196];

        for (int i = 0; i < 14; i++)
        {
            for (int j = 0; j < 14; j++)
            {
                int idx = i * 14 + j;

                _dummy_cell_state_list[idx] = new CellStateData(idx);
                _dummy_cell_state_list_base[idx] = new CellStateData(idx);
            }
        }

        deproy_index = -1;
        SetState(eState.Idol);

        InitRandomPool();

        InitWallOpenTime();
    }

    void InitWallOpenTime()
    {
        // The pool gives values in [0,1], so this yields 30 to 55 seconds.
        need_wall_open_time = GetRandomF() * 25.0f + 30f;
        wall_open_flag = eOpen.None;
        wall_open_timer = 0;
    }

    /// <summary>
    /// Returns true only when the owner's wall count reaches a random threshold and the timer has
    /// passed need_wall_open_time. Each call draws a fresh threshold and uses one pool value.
    /// Example: a draw of 0.5 gives (int)11.0 = 11, so 10 walls fail and 11 pass.
    /// </summary>
    bool IsWallOpenEnable()
    {
        //壁の溜り具合を確認
        int wall = owner.CalcWallSomeBlockNum(0);
        int need_wall = (int)((GetRandomF() * 6.0f) + 8f);

        if(wall< need_wall)
        {
            return false;
        }

        if(wall_open_timer> need_wall_open_time)
        {
            return true;
        }

        return false;
    }

    void InitRandomPool()
    {
        randm_pool_list.Clear();

        // Enough draws for one piece's thinking; ThinkDeproy refills the pool before every
        // decision.
        const int POOL_NUM = 100;

        for (int i = 0; i < POOL_NUM; i++)
        {
            randm_pool_list.Add(UnityEngine.Random.Range(0f,1f));
        }
    }

    float GetRandomF()
    {
        return randm_pool_list.shift();
    }

    /// <summary>
    /// プールからランダムな選択値を取得
    /// </summary>
    /// <param name="max"></param>
    /// <returns></returns>
    int GetRandomSelect(int max)
    {
        return (int)Mathf.Floor(GetRandomF() * max);
    }

    /// <summary>
    /// Hold the rule-based column and rotation between SetHumanPlay and the Heuristic call that
    /// turns them into an action.
    /// </summary>
    int huristic_input_ylien;
    int huristic_input_rot_val;


    /// <summary>
    /// Per-piece decision coroutine. It syncs the piece data and cells, sets the down-key style,
    /// then runs the simulation on a worker task while yielding each frame so the main thread keeps
    /// running.
    /// </summary>
    IEnumerator ThinkDeproy()
    {
        // Refilled here on the main thread, before the worker task starts drawing from it.
        InitRandomPool();

        // Must come before the simulation, because TestBoardRun reads _drop_group_mlparam_list.
        SyncDropGroupData(owner_boardone);

        //現在のセルの情報を同期
        SyncNowBoardCellState(owner.AllCellStateList);

        // Uses the stage number plus one, the same level value ThinkCpu receives in the heuristic
        // branch.
        SetCpuDownKeyEnable((SingletonMonoBehaviour<StageMgr>.Instance.NowStageNum + 1), SingletonMonoBehaviour<StageMgr>.Instance.IsSelectCotton(StageMgr.Side.P1));

        if(_bparam.BehaviorType== Unity.MLAgents.Policies.BehaviorType.HeuristicOnly)
        {
            var thr_a = Task.Run(() =>
            {
                think_data = ThinkCpu(SingletonMonoBehaviour<StageMgr>.Instance.NowStageNum + 1, owner_boardone);
            });

            // Polls once per frame until the worker finishes, so think_data is complete before it
            // is read.
            while (thr_a.IsCompleted == false)
            {
                yield return null;
            }

            // Hands the ranked column and rotation over; the resulting decision comes back through
            // Heuristic and OnActionReceived.
            SetHumanPlay(think_data.y_line,think_data.rot_val, owner_boardone);
        }
        else
        {
            var thr_a = Task.Run(() =>
            {
                // Level 99 only records game-over flags in board_patn_array for masking and leaves
                // think_data null. The model makes the real choice.
                ThinkCpu(SKIP_COMPAIR_BOARD_ASSESMENT_LEVEL, owner_boardone);
            });

            while (thr_a.IsCompleted == false)
            {
                yield return null;
            }


            // A null think_data is replaced by a marker so that OnActionReceived may append a
            // wall-open press.
            if(IsWallOpenEnable() && GetRandomF() < 0.5f)//50%で開放チクタく
            {
                think_data = new DummyBoardAssessment();
                think_data.is_openattack = true;
            }

            // The model's action is filtered by CollectDiscreteActionMasks, which uses
            // board_patn_array from the search above.
            RequestDecision();
        }

        yield return null;
    }

    /// <summary>
    /// Per-frame driver that advances the state machine and sets at most one pad key per call. It
    /// returns -2 when stop_flag is set and -1 otherwise. The exception is the call that finds the
    /// press queue empty, which returns deproy_index right away.
    /// </summary>
    public int UpdateSelf(BoardOne my_board, bool stop_flag = false)
    {
        now_reward = GetCumulativeReward();

        bool[] down_flag = new bool[16];


        // Rewrites the pad with every button released first, so a key is down only in a call that
        // sets it again.
        dummyPad.UpdatePad(0, 0f, 0f, 0f, down_flag[0], down_flag[1], down_flag[2], down_flag[3], down_flag[4], down_flag[5], down_flag[6], down_flag[7], down_flag[8], down_flag[9], false, false);

        if (owner != null)
        {
            owner.SetEnablePiceColor(side_index, enable_color, block_flag);
        }

        wall_open_timer += Time.deltaTime;

        switch (now_state)
        {
            case eState.Idol:
                {
                    // A new piece starts the thinking coroutine. The state stays Think until
                    // OnActionReceived moves it to Answer.
                    if (my_board.CycleState == BoardOne.CState.Next)
                    {
                        //報酬管理
                        wait_time = 0;
                        owner_boardone = my_board;

                        StartCoroutine(ThinkDeproy());
                        SetState(eState.Think);
                    }

                    else if (my_board.CycleState == BoardOne.CState.Drop)
                    {
                        switch (enable_down_key)
                        {
                            case eDownType.Half:
                                // Half mode presses Down only once the falling group's anchored y
                                // has gone below zero.
                                if((owner_boardone._dropGroup.transform as RectTransform).anchoredPosition.y<0f)
                                {
                                    dummyPad.SetKeyDown(eBtn.Down);
                                }
                                break;

                            case eDownType.Full:
                                dummyPad.SetKeyDown(eBtn.Down);
                                break;
                        }
                    }
                }
                break;
            case eState.Answer:
                {
                    // Presses are consumed only while the piece is dropping, so the queue pauses
                    // in any other board state.
                    if (my_board.CycleState == BoardOne.CState.Drop)
                    {
                        wait_time += Time.deltaTime;

                        //入力待ち -1 はラスト
                        if (_dummy_input_list.Count == 0)
                        {
                            SetState(eState.Idol);
                            return deproy_index;
                        }

                        // Only the head counts down. Example: two moves at 0.05 seconds and one
                        // rotation at 0.16 seconds fire at about 0.05, 0.10 and 0.26 seconds.
                        _dummy_input_list[0].wait_time -= Time.deltaTime;

                        if (_dummy_input_list[0].wait_time < 0)
                        {
                            // Both branches cast the value straight to eBtn. 0 to 3 are movement
                            // buttons, while 4 and 5 from SetDummyPad and 7 from AddWallOpenPad
                            // take the other branch.
                            if (0 <= _dummy_input_list[0].pad_button_bit && _dummy_input_list[0].pad_button_bit <= 3)
                            {
                                dummyPad.SetKeyDown((eBtn)_dummy_input_list[0].pad_button_bit);
                            }
                            else
                            {
                                //壁開放
                                dummyPad.SetKeyDown((eBtn)_dummy_input_list[0].pad_button_bit);
                            }

                            // Remove takes the first matching reference, which here is the head
                            // that just fired.
                            _dummy_input_list.Remove(_dummy_input_list[0]);
                        }
                    }
                }
                break;
            case eState.GameOver:

                break;
        }

        if (stop_flag)
        {
            return -2;
        }
        return -1;
    }


    public PadData GetPad()
    {
        return dummyPad;
    }


    public Unity.MLAgents.Agent MyAgent
    {
        get
        {
            return this as Unity.MLAgents.Agent;
        }
    }

    /// <summary>
    /// 報酬を送る
    /// </summary>
    /// <param name="a"></param>
    void SendReward(float a)
    {
        AddReward(a * mul_reward_val);
    }



    /// <summary>
    /// Scales by the erased count: an eraseReward of 0.1 with 4 cells gives 0.4. The curriculum
    /// table does not set eraseReward, so it keeps its serialized value.
    /// </summary>
    public void SetVanishReward(int num)
    {
        SendReward(eraseReward * num);
    }

    /// <summary>
    /// Gives a flat reward whatever num is.
    /// </summary>
    public void SetSomeColorReward(int num)
    {
        SendReward(someColorReward);
    }

    /// <summary>
    /// Scales by chain length: with the table default of 0.001, a chain of 3 gives 0.003.
    /// </summary>
    public void SetComboReward(int rensa_num)
    {
        SendReward(combo_reward * rensa_num);
    }

    public void SetDistubeReward()
    {
        SendReward(0.3f);
    }

    /// <summary>
    /// Stops the state machine; the win flag is not used.
    /// </summary>
    public void SetSettlement(int win_flag)
    {
        now_state = eState.GameOver;
    }

    public override void Initialize()
    {
        PuzzleBoard.DebugLog(5 + side_index, "Initialize");
        now_state = eState.Idol;
    }

    /// <summary>
    /// Each episode returns to Idol and reapplies the curriculum settings.
    /// </summary>
    public override void OnEpisodeBegin()
    {
        now_state = eState.Idol;
        SetEnvParam();
    }

    [SerializeField, Custom.Disable]
    public int curricurum_level;

    public void SetEnvParam()
    {
        var envParams = Academy.Instance.EnvironmentParameters;

        // Defaults to 1 when training supplies no value, which selects table row 1.
        curricurum_level = (int)envParams.GetWithDefault("curricurum_level", 1f);

        SetCurricurumLevelParam(curricurum_level);
    }

    [SerializeField, Custom.Disable]
    private float eraseReward;

    [SerializeField, Custom.Disable]
    float someColorReward;

    [SerializeField, Custom.Disable]
    float miss_reward;

    [SerializeField, Custom.Disable]
    float combo_reward;

    /// <summary>
    /// ブロック・ボトル・蓋を含んだセルの0〜の値に変換
    /// </summary>
    /// <param name="cell_state"></param>
    /// <returns></returns>
    int GetObservatinsCellValue(CellStateData cell_state)
    {
        var color = (int)cell_state.block_color;
        var block = (int)cell_state.block_state;

        return GetObservatinsCellValue(color, block);
    }

    int GetObservatinsCellValue(int color, int block)
    {

        // Empty cells map to 0, and color 7 maps to Cat regardless of block state.
        if (color == -1 || block == -1)
        {
            return (int)eCellBitType.None;
        }
        else if (color == 7)
        {
            //猫
            return (int)eCellBitType.Cat;
        }
        // Three ranges of seven follow the enum order: state 0 gives 1 to 7, state 1 gives 8 to 14
        // and state 2 gives 15 to 21. Example: state 1, color 2 gives 10.
        return (block * 7 + color + 1);//0を空に使う
    }

    /// <summary>
    /// 0〜1に正規化
    /// </summary>
    /// <param name="cell_state"></param>
    /// <returns></returns>
    float NormalizeObservationsCellValue(CellStateData cell_state)
    {
        return (GetObservatinsCellValue(cell_state)) / ((float)eCellBitType.Max);
    }


    /// <summary>
    /// Unpacks each packed value with CellStateData's helpers and normalizes it the same way as
    /// cells, giving 0 for empty.
    /// </summary>
    float[] NormalizeMlparam(float[] src_data)
    {
        float[] ret = new float[src_data.Length];

        for (int i = 0; i < src_data.Length; i++)
        {

            int col_val = (int)src_data[i];
            if (CellStateData.IsEmpty(col_val))
            {
                ret[i] = 0;
            }
            else
            {

                int main_bit = GetObservatinsCellValue(CellStateData.GetPColor(col_val), CellStateData.GetPState(col_val));

                ret[i] = (main_bit) / ((float)eCellBitType.Max);
            }
        }

        return ret;
    }

    /// <summary>
    /// 観測
    /// </summary>
    /// <param name="sensor"></param>
    public override void CollectObservations(VectorSensor sensor)
    {
        /*
         * ・盤面の配置情報
           ・操作ブロックの色と状態（シフト変化を確認できるように）
         * ・次に降ってくるブロックの色と状態
         */

        const int COL_LING_DIV = 7;
        // 14/7 gives 2 halves, so each plane covers 196/2 = 98 cells: 14 rows of 7 columns.
        int total_div_num = 14 / COL_LING_DIV;


        int ALL_CELL_VAL_DIV_NUM = _dummy_cell_state_list_base.Length / total_div_num;


        List<float[]> colored_main_vals = new List<float[]>();

        for (int i = 0; i < 8; i++)
        {
            colored_main_vals.Add(new float[ALL_CELL_VAL_DIV_NUM]);
        }

        //セル単色ごと
        for (int i = 0; i < ALL_CELL_VAL_DIV_NUM; i++)
        {
            //縦に7セルずつ分割
            int y_idx = Mathf.FloorToInt(i / COL_LING_DIV);

            int x_idx = i % COL_LING_DIV;

            // Maps a half-local position to the shared grid. Example: side 1, i = 9 gives row 1,
            // column 2, and 14+2+7 = 23.
            int idx = y_idx * 14 + x_idx + (side_index * COL_LING_DIV);

            var col = (int)_dummy_cell_state_list_base[idx].block_color;

            if (col == -1) continue;
            var states = (int)_dummy_cell_state_list_base[idx].block_state + 1;

            // A cell's value sits only in its color's plane, as (state+1)/3: state 0 gives about
            // 0.33 and state 2 gives 1.
            colored_main_vals[col][i] = (float)states;
            colored_main_vals[col][i] = colored_main_vals[col][i] / 3.0f;
        }

        List<float[]> work_drop_val = new List<float[]>();
        List<float[]> work_drop_next_val = new List<float[]>();


        for (int i = 0; i < 8; i++)
        {
            work_drop_val.Add(new float[4]);
            work_drop_next_val.Add(new float[4]);
        }

        // A piece has four cells, each written to its color's plane at its slot index.
        var my_drop_group = owner_boardone._dropGroup;
        if (my_drop_group != null)
        {
            for (int i = 0; i < 4; i++)
            {
                var col = (int)my_drop_group.drop_obj_list[i].BlockColor;
                if (col == -1) continue;
                var states = (int)my_drop_group.drop_obj_list[i].BlockState + 1;

                work_drop_val[col][i] = (float)states;
                work_drop_val[col][i] = work_drop_val[col][i] / 3.0f;
            }
        }
        else
        {
            Debug.Log("this._drop_grou がぬる");
        }

        var next_drop_group = owner_boardone._nextDropGroup;
        if (next_drop_group != null)
        {
            for (int i = 0; i < 4; i++)
            {
                var col = (int)next_drop_group.drop_obj_list[i].BlockColor;
                if (col == -1) continue;
                var states = (int)next_drop_group.drop_obj_list[i].BlockState + 1;

                work_drop_next_val[col][i] = (float)states;
                work_drop_next_val[col][i] = work_drop_next_val[col][i] / 3.0f;
            }
        }
        else
        {
            Debug.Log("this._drop_grou がぬる");
        }


        sensor.AddObservation(side_index);
        for (int i = 0; i < 8; i++)
        {
            var col_data = colored_main_vals[i];
            sensor.AddObservation(col_data);
        }

        for (int i = 0; i < 8; i++)
        {
            sensor.AddObservation(work_drop_val[i]);
        }
        // (4×8)

        for (int i = 0; i < 8; i++)
        {
            sensor.AddObservation(work_drop_next_val[i]);
        }
        // (4×8)
    }

    /// <summary>
    /// 強制ゲームオーバー判定
    /// </summary>
    /// <param name="actionMasker"></param>
    public override void CollectDiscreteActionMasks(DiscreteActionMasker actionMasker)
    {
        
        if (_bparam.BehaviorType != Unity.MLAgents.Policies.BehaviorType.HeuristicOnly)
        {
            List<int> is_gameover_index = new List<int>();

            bool do_all_mask = false;

            if ((SingletonMonoBehaviour<StageMgr>.Instance.NowStageNum + 1) == 4)
            {
                do_all_mask = true;
            }

            if (do_all_mask && last_put_column_idx >= 0)
            {
                // Actions of a column span column*4 to column*4+3; column 2 gives actions 8 to 11.
                var lpv = last_put_column_idx * 4;

                is_gameover_index.Add(lpv + 0);
                is_gameover_index.Add(lpv + 1);
                is_gameover_index.Add(lpv + 2);
                is_gameover_index.Add(lpv + 3);
            }

            // Index i of board_patn_array is action i, so a losing entry masks exactly that
            // action.
            for (int i = 0; i < board_patn_array.Count; i++)
            {
                if (board_patn_array[i].is_gameover == true && !is_gameover_index.Contains(i))
                {
                    is_gameover_index.Add(i);
                }
            }
            // The Contains check keeps indices unique, so equal counts mean every action would be
            // masked.
            if (board_patn_array.Count != is_gameover_index.Count)
            {
                actionMasker.SetMask(0, is_gameover_index);
            }
        }
    }

    /// <summary>
    /// アクション値から列と回転数を取得
    /// </summary>
    /// <param name="value"></param>
    /// <param name="y_lint"></param>
    /// <param name="rot_val"></param>
    void GetActionYLineAndRot(int value, out int y_lint, out int rot_val)
    {
        y_lint = (int)Mathf.Floor(value / 4);//yライン
        rot_val = value % 4;//回数
    }

    int GEtActionValue(int y_line, int rot_val)
    {
        return y_line * 4 + rot_val;
    }

    /// <summary>
    /// Queues the moves for the chosen action. A wall-open press is added only when think_data
    /// carries the open-attack marker and the column is 0 or 1.
    /// </summary>
    public override void OnActionReceived(float[] vectorAction)
    {
        int y_line;
        int rot_val;

        //ひとつのアクションからy_lineとrot_valに分割
        GetActionYLineAndRot((int)vectorAction[0], out y_line, out rot_val);

        SetDummyPad(y_line, rot_val);
        last_put_column_idx = y_line;

        if (think_data != null && think_data.is_openattack == true)
        {
            if (y_line == 0 || y_line == 1)
            {
                // The timer resets only when the press is actually queued, so an open attack at
                // another column does not delay the next one.
                InitWallOpenTime();
                AddWallOpenPad();
            }
        }
    }


    /// <summary>
    /// Stores the rule-based choice and requests a decision. In HeuristicOnly mode, ML-Agents
    /// answers through Heuristic, which returns this choice.
    /// </summary>
    public void SetHumanPlay(int yline, int rot, BoardOne my_board)
    {
        huristic_input_ylien = yline;
        huristic_input_rot_val = rot;
        this.owner_boardone = my_board;
        base.RequestDecision();
        SetState(eState.Think);
    }

    /// <summary>
    /// 手動操作を代わりに送る
    /// </summary>
    /// <param name="actionsOut"></param>
    public override void Heuristic(float[] actionsOut)
    {
        base.Heuristic(actionsOut);
        var val = GEtActionValue(huristic_input_ylien, huristic_input_rot_val);
        actionsOut[0] = val;
    }

    //cellのデータを同期
    public void SyncNowBoardCellState(CellStateData[] base_cell_state_array)
    {
        for (int i = 0; i < this._dummy_cell_state_list.Length; i++)
        {
            _dummy_cell_state_list[i].CopyAllState(base_cell_state_array[i]);
            _dummy_cell_state_list_base[i].CopyAllState(base_cell_state_array[i]);
        }
    }

    //一時変更した配列の回復
    public void ResetDummyBoardCellState()
    {
        for (int i = 0; i < this._dummy_cell_state_list.Length; i++)
        {
            this._dummy_cell_state_list[i].CopyAllState(_dummy_cell_state_list_base[i]);
        }
        DymmyPuzzleBoard.SetAllCellStateListRef(this._dummy_cell_state_list);
    }

    /// <summary>
    /// Index 0 holds the current piece and index 1 the next piece, as filled by SyncDropGroupData.
    /// </summary>
    [SerializeField, Custom.Disable]
    public List<int[]> _drop_group_mlparam_list;

    //現在配置しているドロップグループを取る
    public void SyncDropGroupData(BoardOne my_board)
    {
        _drop_group_mlparam_list = new List<int[]>();

        //操作->次の順
        _drop_group_mlparam_list.Add(my_board._dropGroup.GetMlParam());
        _drop_group_mlparam_list.Add(my_board._nextDropGroup.GetMlParam());
    }

    public void SetDummyDropgroup(int idx)
    {
        dummy_board.dummy_drop_group_mlparam = _drop_group_mlparam_list[idx];
    }

    /// <summary>
    /// Tests whether a top-left index lies in this side's play area, rows 5 to 12. Side 0 needs a
    /// left-half index with x from 0 to 6; any other side needs a right-half index with x from 7 to
    /// 12.
    /// </summary>
    bool IsMyBoardIndex(int left_up_idx)
    {
        int x = Board.GetXIndex(left_up_idx);
        int y = Board.GetYIndex(left_up_idx);


        if (side_index == 0)
        {
            if (Board.IsLeftIndex(left_up_idx) == true &&
              ((0 <= x) && (x < 7) &&
              ((5 <= y) && (y <= 12))))
            {
                return true;
            }
            return false;
        }
        else
        {
            if ((
            Board.IsLeftIndex(left_up_idx) == false &&
            ((7 <= x) && (x < 13)) &&
            ((5 <= y) && (y <= 12)))
            )
            {
                return true;
            }
            return false;
        }
    }


    /// <summary>
    /// Builds the press queue: horizontal moves first, then rotations. The offset counts from
    /// column 2, so column 0 queues two presses of button 3 and column 5 queues three presses of
    /// button 1.
    /// </summary>
    public void SetDummyPad( int put_index, int rot_val)
    {
        SetState(eState.Answer);

        deproy_index = -1;
        deproy_rot_value = rot_val;

        // A new list drops any presses left over from the previous piece.
        _dummy_input_list = new List<DummyInputData>();

        var new_col = put_index - 2;

        var use_num = Mathf.Abs(new_col);
        for (int i = 0; i < use_num; i++)
        {
            if (new_col < 0)
            {
                var data = new DummyInputData(3, 0.05f);
                _dummy_input_list.Add(data);
            }
            else
            {
                var data = new DummyInputData(1, 0.05f);
                _dummy_input_list.Add(data);
            }
        }

        //******rot
        if (rot_val == 3)
        {
            //右
            var data = new DummyInputData(4, 0.16f);
            _dummy_input_list.Add(data);
        }
        else
        {
            for (int i = 0; i < rot_val; i++)
            {
                //左
                var data = new DummyInputData(5, 0.16f);
                _dummy_input_list.Add(data);
            }
        }
    }

    /// <summary>
    /// Appended after all moves, so the wall-open press fires one second after the last rotation.
    /// </summary>
    void AddWallOpenPad()
    {
        //壁開放
        var data = new DummyInputData(7, 1.00f);
        _dummy_input_list.Add(data);
    }

    /// <summary>
    /// Converts a half-local column to the shared-grid column: column 3 on side 1 gives 10.
    /// </summary>
    int GetYlineLeftUpIndex(int y_line, int side)
    {
        return y_line + (7 * side);
    }

    /// <summary>
    /// 配置パターン全て　
    /// </summary>
    /// <param name="my_board"></param>
    public DummyBoardAssessment TestBoardAllRun(int cpu_leve, BoardOne my_board, int take_drop, bool skip_compair)
    {
        board_patn_array.Clear();

        DymmyPuzzleBoard.EnableAllSpace = false;

        for (int y_line = 0; y_line < Y_LINE_MAX; y_line++)
        {
            for (int rot_val = 0; rot_val < 4; rot_val++)
            {
                ResetDummyBoardCellState();


                var data = TestBoardRun(y_line, rot_val, my_board, 0, skip_compair);

                board_patn_array.Add(data);
            }
        }


        //以下コンペア

        if (skip_compair) return null;


        return ComprisonBoardAssessment(cpu_leve, board_patn_array);
    }

    /// <summary>
    /// Plays one placement on the dummy board with the current piece selected by drop_mlparam_idx.
    /// It steps until the board reaches Next or GameOver, or until a million updates pass, then
    /// records whether the result is a game over.
    /// </summary>
    public DummyBoardAssessment TestBoardRun(int y_line, int rot_val, BoardOne my_board, int drop_mlparam_idx, bool gameover_onry)
    {
        //一つのパターンでの性能を検知する
        int left_up_index = GetYlineLeftUpIndex(y_line, side_index);

        dummy_board.dummy_drop_group_mlparam = _drop_group_mlparam_list[drop_mlparam_idx];
        dummy_board.CycleState = BoardOne.CState.Drop;

        dummy_board.InitCpuUsePram();

        bool anser_gameover = false;

        //未来の盤面を作る
        for (int i = 0; i < 1000000; i++)
        {
            // Passes the target column index and rotation on every step of the simulated drop.
            dummy_board.UpdateSelf(null, true, true, left_up_index, rot_val);

            if (dummy_board.CycleState == BoardOne.CState.Next || dummy_board.CycleState == BoardOne.CState.GameOver)
            {
                //ゲームオーバーを検知
                anser_gameover = dummy_board.CheckGameOverSetNextState();
                break;
            }
        }

        DummyBoardAssessment ans = null;
        // The game-over-only path skips the metric scans; its column and rotation stay at their
        // default of 0.
        if (gameover_onry == true)
        {
            ans = new DummyBoardAssessment();
        }
        else
        {
            // Metrics are read from the working array after the simulated drop.
            ans =  InitBoardAssessment(y_line, rot_val, _dummy_cell_state_list, dummy_board.MAX_COMBO);
        }

        ans.is_gameover = anser_gameover;
        return ans;
    }
    /// <summary>
    /// 盤面評価指数を計る
    /// </summary>
    /// <param name="src_data"></param>
    /// <returns></returns>
    public int GetMaxHeight(CellStateData[] src_data)
    {
        DymmyPuzzleBoard.SetAllCellStateListRef(src_data);

        return DymmyPuzzleBoard.GetHeightIndex(this.side_index);
    }
    /// <summary>
    /// Side 0 counts non-empty cells in the left half and side 1 in the right half. Any other value
    /// counts the whole grid.
    /// </summary>
    int GetValidCellNum(int side, CellStateData[] cell_array)
    {
        int ret = 0;
        for (int i = 0; i < cell_array.Length; i++)
        {
            switch (side)
            {
                case 0:
                    if (!Board.IsLeftIndex(i)) continue;
                    break;
                case 1:
                    if (Board.IsLeftIndex(i)) continue;
                    break;
            }

            if (!cell_array[i].IsEmptyCell()) ret++;
        }
        return ret;
    }

    /// <summary>
    /// Scans this side's cells for same-color groups and returns their sizes sorted ascending;
    /// groups of 4, 1 and 3 give [1,3,4].
    /// </summary>
    List<int> GetSomeColorCellNum(CellStateData[] cell_array)
    {
        List<int> ret = new List<int>();


        tmp_somecolor_list.Clear();

        //すべてのセルへのアクション　
        DymmyPuzzleBoard.AllCellStateAction(this.side_index, false, ((CellStateData cell_state, int all_index) =>
        {
            DymmyPuzzleBoard.CheckDeproySomeColor(all_index, 0, ref tmp_somecolor_list);
        }));
        int[] keys = new int[tmp_somecolor_list.group_dic_list.Keys.Count];
        tmp_somecolor_list.group_dic_list.Keys.CopyTo(keys, 0);

        for (int i = 0; i < keys.Length; i++)
        {
            var data = tmp_somecolor_list.group_dic_list[keys[i]];
            ret.Add(data.count);
        }

        //昇順にソート
        ret.Sort((a, b) => { return a - b; });

        return ret;
    }

    /// <summary>
    /// 盤面の評価指標
    /// </summary>
    /// <param name="src_data"></param>
    /// <returns></returns>
    public DummyBoardAssessment InitBoardAssessment(int y_line, int rot_val, CellStateData[] src_data, int combo_num)
    {
        return new DummyBoardAssessment()
        {
            y_line = y_line,
            rot_val = rot_val,

            combo_num = combo_num,

            valid_cell_num = GetValidCellNum(this.side_index, src_data),
            max_height = GetMaxHeight(src_data),

            some_color_group_list = GetSomeColorCellNum(src_data),
        };
    }

    /// <summary>
    /// Picks a placement by rule ranking. Ties among the best are broken with pool randomness, and
    /// level 6 mixes in extra random candidates.
    /// </summary>
    DummyBoardAssessment ComprisonBoardAssessment(int cpu_level, List<DummyBoardAssessment> src_list)
    {
        bool is_all_same = true;

        // If every outcome is identical, any of the entries may be picked, including losing ones.
        for (int i = 0; i < src_list.Count; i++)
        {
            if (!src_list[0].Equal(src_list[i]))
            {
                is_all_same = false;
                break;
            }
        }
        //全部変わらないと
        if (is_all_same)
        {
            //一緒ならサイコロふる
            int new_idx = GetRandomSelect(src_list.Count);

            return src_list[new_idx];
        }

        //ゲームオーバー判定
        var play_board_list = new List<DummyBoardAssessment>();

        for (int i = 0; i < src_list.Count; i++)
        {
            if (src_list[i].is_gameover == false)
            {
                play_board_list.Add(src_list[i]);
            }
        }

        // If every placement loses, all of them are ranked anyway so an answer still exists.
        if (play_board_list.Count == 0)
        {
            play_board_list = src_list;
        }

        //順位を明確にする

        play_board_list.Sort((a, b) =>
        {
            if (a.valid_cell_num == b.valid_cell_num)
            {
                if (a.combo_num == b.combo_num)
                {
                    //3コを見る
                    int a_num = a.GetSomeColorConnectNum(3);
                    int b_num = b.GetSomeColorConnectNum(3);

                    if (a_num == b_num)
                    {
                        int a_nms = a.GetMaxSomeColorConnectNum();
                        int b_nms = b.GetMaxSomeColorConnectNum();
                        if (a_nms == b_nms)
                        {
                            if (a.some_color_group_list.Count == b.some_color_group_list.Count)
                            {
                                //ちかいのが無い場合　高さがいちばん安定だとあれば(迫力をとるなら逆にして高いとる感じに)
                                return b.max_height - a.max_height;
                            }
                            else
                            {
                                return b.some_color_group_list.Count - a.some_color_group_list.Count;
                            }
                        }
                        else
                        {
                            return b_nms - a_nms;
                        }
                    }
                    else
                    {
                        return b_num - a_num;
                    }
                }
                else
                {
                    return b.combo_num - a.combo_num;
                }
            }
            else
            {
                return a.valid_cell_num - b.valid_cell_num;
            }
        });

        // Every entry whose metrics equal the best one's is kept as an equal candidate.
        List<DummyBoardAssessment> top_list = new List<DummyBoardAssessment>();
        for (int i = 0; i < play_board_list.Count; i++)
        {
            if (play_board_list[0].Equal(play_board_list[i]) == true)
            {
                top_list.Add(play_board_list[i]);
            }
        }

        int mul_val = 0;

        // Level 6 adds twice as many random playable entries. With 2 top entries there are 6
        // candidates, and at least a third of the draws land on a top one.
        if (cpu_level == 6)
        {
            mul_val = top_list.Count * 2;
        }

        for (int i = 0; i < mul_val; i++)
        {
            top_list.Add(play_board_list[GetRandomSelect(play_board_list.Count)]);
        }


        //ランダムで表示
        int sel = GetRandomSelect((top_list.Count));

        return top_list[sel];
    }

    enum eDownType
    {
        None,
        Half,
        Full,
    }

    /// <summary>
    /// Levels 0, 5, 7 and any level not listed use Full; levels 1 and 2 use None; levels 3, 4 and 6
    /// use Half.
    /// </summary>
    void SetCpuDownKeyEnable(int cpu_level, bool is_cotton)
    {
        enable_down_key = eDownType.None;

        switch (cpu_level)
        {
            case 0: //がはは ND無し
                enable_down_key = eDownType.Full;
                break;
            case 1: //ぽぽる
                enable_down_key = eDownType.None;
                break;

            case 2: //にょる
                enable_down_key = eDownType.None;
                break;

            case 3: //ぱたん
                enable_down_key = eDownType.Half;
                break;

            case 4: //ぺかる
                enable_down_key = eDownType.Half;
                break;

            case 5: //ぷりん
                enable_down_key = eDownType.Full;

                break;

            case 6: //ぽろん
                enable_down_key = eDownType.Half;
                break;

            case 7: //ぼそり
                enable_down_key = eDownType.Full;
                break;

            default: //その他（8の予定）
                enable_down_key = eDownType.Full;
                break;
        }
    }

    /// <summary>
    /// Persists between pieces: lv1_count advances ThinkLv1's column, and lv2_line keeps the last
    /// column ThinkLv2 tried.
    /// </summary>
    [SerializeField, Custom.Disable] CpuWork _cpu_work = new CpuWork();

    [System.Serializable]
    public class CpuWork
    {
        public int lv1_count;
        public int lv2_line;
    }

    /// <summary>
    /// Runs on the worker task. Level 1 cycles columns and level 2 takes the first non-losing
    /// column. Levels 6 and 7 rank a full search, and 99 only records game-over flags. All other
    /// levels, including 8, run the same ranked search.
    /// </summary>
    public DummyBoardAssessment ThinkCpu(int cpu_level, BoardOne my_board)
    {
        think_data = null;
        switch (cpu_level)
        {
            case 1:
                think_data = ThinkLv1();
                break;
            case 2:
                think_data = ThinkLv2(my_board);
                break;
            case 6:
            case 7:
                think_data = TestBoardAllRun(cpu_level, my_board, 0, false);
                break;
            case SKIP_COMPAIR_BOARD_ASSESMENT_LEVEL:
                think_data = TestBoardAllRun(7, my_board, 0, true);
                break;
            default:
            case 8:
                think_data = TestBoardAllRun(cpu_level, my_board, 1, false);
                break;
        }
        return think_data;
    }

    /// <summary>
    /// がはは
    /// 左右1つ相殺
    /// 特に変形も無し
    /// ・一番左行
    /// </summary>
    /// <returns></returns>
    DummyBoardAssessment ThinkLv1()
    {
        DummyBoardAssessment ans = new DummyBoardAssessment();
        //ここで左から積むよ
        ans.y_line = _cpu_work.lv1_count % Y_LINE_MAX;
        ans.rot_val = 0;

        _cpu_work.lv1_count++;


        // Half the time, once IsWallOpenEnable allows it, the answer is marked for a wall-open
        // attack.
        if (IsWallOpenEnable() && GetRandomF() < 0.5f)//50%で開放チクタく
        {
            ans.is_openattack = true;
        }

        return ans;
    }

    // ぽぽる
    // 左右1つ相殺
    // 特に変形も無し
    // ・一番左の空いている行 

    DummyBoardAssessment ThinkLv2(BoardOne my_board)
    {
        DummyBoardAssessment ans = new DummyBoardAssessment();

        for (int i = 0; i < Y_LINE_MAX; i++)
        {
            _cpu_work.lv2_line = i;

            //戻して
            ResetDummyBoardCellState();
            var gameover_check = TestBoardRun(_cpu_work.lv2_line, 0, my_board, 0, false);
            //そのままゲームオーバーかをチェックするだけ

            //ローカルで実行する
            if (gameover_check.is_gameover == false)
            {
                break;
            }
        }

        ans.y_line = _cpu_work.lv2_line;
        ans.rot_val = 0;


        if (IsWallOpenEnable() && GetRandomF() < 0.5f)//50%で開放チクタく
        {
            ans.is_openattack = true;
        }
        return ans;
    }

    public enum eActIndex
    {
        ActPaternNum = 0,
    }

    /// <summary>
    /// Order matches the block*7+color+1 formula: Lidblock, then Bottleblock, then Block, each in
    /// seven colors, then Cat. Max (23) is the normalization divisor.
    /// </summary>
    enum eCellBitType
    {
        None = 0,

        Candy_Lidblock,
        Cookie_Lidblock,
        Jelly_Lidblock,
        Macron_Lidblock,
        Rollcake_Lidblock,
        Kanure_Lidblock,
        Marsh_Lidblock,

        Candy_Bottleblock,
        Cookie_Bottleblock,
        Jelly_Bottleblock,
        Macron_Bottleblock,
        Rollcake_Bottleblock,
        Kanure_Bottleblock,
        Marsh_Bottleblock,

        Candy_Block,
        Cookie_Block,
        Jelly_Block,
        Macron_Block,
        Rollcake_Block,
        Kanure_Block,
        Marsh_Block,

        Cat,

        Max
    }

    /// <summary>
    /// One curriculum row: color count, block kind and reward scales. The reward defaults are
    /// -0.001 for misses and 0.001 for same-color groups and combos.
    /// </summary>
    private class CurriData
    {
        public int color_flag;
        public int block_flag;

        public float miss_reward;
        public float some_color_reward;
        public float combo_reward;

        public CurriData(int c, DropPieceMgr.BlockState b, float missr = -0.001f, float somecolor = 0.001f, float combo = 0.001f)
        {
            color_flag = c;
            block_flag = (int)b;
            miss_reward = missr;
            some_color_reward = somecolor;
            combo_reward = combo;
        }
    }

    /// <summary>
    /// Applies row clevel of an 11-row table (levels 0 to 10). Out-of-range levels keep the
    /// previous settings. Example: level 3 gives 3 colors, Block pieces and a miss reward of -0.30.
    /// </summary>
    void SetCurricurumLevelParam(int clevel)
    {
        var curri_datas = new CurriData[]
        {
            //レベル
            //何色の固定か
            //ブロック蓋ボトル
            //負の報酬確率値
            //おかずの報酬値
            //コンボの報酬値 
            new CurriData(2,DropPieceMgr.BlockState.Lidblock),
            new CurriData(1,DropPieceMgr.BlockState.Block),
            new CurriData(2,DropPieceMgr.BlockState.Block,-0.50f),
            new CurriData(3,DropPieceMgr.BlockState.Block,-0.30f),
            new CurriData(4,DropPieceMgr.BlockState.Block,-0.10f),
            new CurriData(2,DropPieceMgr.BlockState.Bottleblock,-0.05f),
            new CurriData(3,DropPieceMgr.BlockState.Bottleblock,-0.03f),
            new CurriData(4,DropPieceMgr.BlockState.Bottleblock),
            new CurriData(3,DropPieceMgr.BlockState.Lidblock),
            new CurriData(4,DropPieceMgr.BlockState.Lidblock),
            new CurriData(6,DropPieceMgr.BlockState.MAX),
        };

        if (0 <= clevel && clevel < curri_datas.Length)
        {
            enable_color = curri_datas[clevel].color_flag;
            block_flag = curri_datas[clevel].block_flag;

            miss_reward = curri_datas[clevel].miss_reward;
            someColorReward = curri_datas[clevel].some_color_reward;
            combo_reward = curri_datas[clevel].combo_reward;
        }
    }

    /// <summary>
    /// Six placement columns per side, the same count as the literal 6 in the search loops and
    /// ThinkLv1.
    /// </summary>
    const int Y_LINE_MAX = 6;
}
