/*
 * Runs the character select scene. Init builds the layout, two mirrored icon wheels and one
 * SelectData per side, then starts a coroutine that loads the first Spines and marks the scene
 * ready. Once fades finish, UpdateExec counts down the timer and reads each active pad. Arrows
 * start a relative wheel tween whose completion steps select_chara_index and swaps the shown
 * Spine; other buttons reroll block colors, confirm, cancel or pick at random. Both sides share
 * one Spine cache indexed by character plus side times list count. When every active side has
 * decided, OnAllDecide picks the CPU rival or sets up the versus stage, stores the choices in
 * StageMgr and changes scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using DG.Tweening;
using UnityEngine.UI;
using System.Linq;
using System;

/// <summary>
/// Subclasses can override SpineDispPos, UpdateSub and OnAllDecideProc to move the Spines, take
/// over per-frame input, or replace the finishing step.
/// </summary>
public class SceneCharaSelect : SceneBase {
    #region VARIABLE

    // ベースレイアウト
    protected LayoutReproduction m_Base;
    // シーン切り替えナンバー
    protected int scene_change_num = 0;

    // 確定完了待ち
    [SerializeField]
    [Custom.Disable]
    protected bool all_decide_wait = false;

    /// <summary>
    /// Indexes the two confirmation Spines in _ui_lspint_array, one per side; Max sizes that array.
    /// </summary>
    private enum eUiSpine {
        OK_0,
        OK_1,
        Max,
    };

    [SerializeField]
    [Custom.Disable]
    [Tooltip("キャラ選択可能きゃらIDリスト")]
    List<int> const_chara_id_list = null;
    [SerializeField]
    [Custom.Disable]
    [Tooltip("キャラスパインデータ")]
    private LayoutSpine[] _chara_lspint_array;
    [SerializeField]
    [Custom.Disable]
    [Tooltip("シルク専用")]
    private LayoutSpine[] _chara_option_lspint_array;
    /// <summary>
    /// One per side; shows the arrival block colors for the character that side has selected.
    /// </summary>
    private UseBlockUI[] use_block_ui;
    /// <summary>
    /// Confirmation Spine per side, created in the load callback and played when that side decides.
    /// </summary>
    protected LayoutSpine[] _ui_lspint_array;
    [SerializeField]
    [Custom.Disable]
    private float select_time_count = 0.0f;
    /// <summary>
    /// Last whole second drawn, so UpdateSelectTime touches the number only when it changes.
    /// </summary>
    private int disp_select_time;
    LayoutImage _time_num;
    private const float APM3_SELECT_TIME_LIMIT = 60.0f;

    /// <summary>
    /// 1 means play against the CPU on the P2 side, 2 means two human players; the input loop only
    /// reads sides below this count.
    /// </summary>
    protected int player_num {
        get {
            return StageMgr.Instance.PlayerNum;
        }
    }
    /// <summary>
    /// Spine positions for the P1 and P2 rooms, mirrored on x.
    /// </summary>
    readonly private Vector2[] spine_pos = new Vector2[] {
        new Vector2(-660, -1060),
        new Vector2(660, -1060),
    };
    protected virtual Vector2[] SpineDispPos {
        get {
            return spine_pos;
        }
    }
    [SerializeField]
    [Custom.Disable]
    [Tooltip("キャラ選択の回転角度")]
    float select_rot = 45f;

    /// <summary>
    /// CanvasGroup on each side's Spine root; SetLSpingVisible drops it to 0 and fades it back in
    /// every time a character is shown.
    /// </summary>
    CanvasGroup[] spine_root_cgroup = new CanvasGroup[2];
    [SerializeField]
    [Custom.Disable]
    [Tooltip("キャラ選択データ")]
    protected SelectData[] selectDatas = new SelectData[2];
    [System.Serializable]
    public class SelectData {
        public readonly static float ROT_TIME_BASE = 0.5f;
        public readonly static float SPINE_LOAD_TIME = 0.2f;
        public Transform icon_root;
        public bool random_effect;
        /// <summary>
        /// True while the wheel rotate tween runs; during it the pad is only checked for a held
        /// arrow.
        /// </summary>
        public bool is_move = false;
        public float press_time = 0.0f;
        public bool speed_up = false;
        public int select_chara_index = 0;
        public List<Transform> icon_list = new List<Transform>();
        public PadData.eBtn last_pad = PadData.eBtn.None;
        /// <summary>
        /// Duration of one wheel step; halved while an arrow is held, never below 0.05, and put
        /// back to ROT_TIME_BASE on a frame with no recognised button.
        /// </summary>
        public float rot_time = ROT_TIME_BASE;
        public float load_time = 0.0f;
        /// <summary>
        /// Position whose Spine has been set up for this side; -1 until the first set-up.
        /// </summary>
        public int load_chara_index = -1;
        public bool is_loading = false;
        public LayoutSpine spine_obj;
        public Transform spine_root;
        public GameObject[] select_arrow = new GameObject[2];
        public Image name_image;
        public bool is_decide;
        public bool is_decide_state;
        /// <summary>
        /// Side index, 0 or 1. It picks the OffScreenSpineMgr room, the StageMgr side and the
        /// entries in the per-side UI arrays.
        /// </summary>
        public int room_id;
        public int skin_index;
        public int skin_max = 1;
        /// <summary>
        /// Per-skin lock flag. Init counts the unlocked ones among the first SKIN_MAX into skin_max
        /// and shows the lock icon for each locked skin after the first.
        /// </summary>
        public bool[] skin_lock_flag = new bool[(int)SpineDataMgr.eSkinName.Max] {
            false,
            false,
            true,
        };
        public GameObject[] skin_select_sprite = new GameObject[(int)SpineDataMgr.eSkinName.Max];
    }
    #endregion VARIABLE

    /// <summary>
    /// Fills the base scene's lists of sprite banks, BGM and SE used by this scene.
    /// </summary>
    public SceneCharaSelect() {
        m_UseBankList = new GameDefine.eBank[] {
            GameDefine.eBank.CharaSelect
            ,GameDefine.eBank.Str_JP
        };
        // 残したいBGM名リスト
        m_UseBgmList = new string[] {
            "B_Charaselect"
        };
        // 残したいSE名リスト
        m_UseSeList = new string[] {
            "chara_voice_common"
        };
    }

    public override void Exit() {
        base.Exit();
    }
    /** 初期化 */
    public override void Init() {
        // Block colors for both sides are rolled and the arrival block data loaded before the
        // UseBlockUI objects further down are created.
        StageMgr.Instance.RandomCottonBlockColor(StageMgr.Side.P1);
        StageMgr.Instance.RandomCottonBlockColor(StageMgr.Side.P2);
        StageMgr.Instance.CopyMyCottonArrivalColor();
        gameObject.AddComponent<DropPieceMgr>().LoadArrivalBlockDataOnry();
        DropPieceMgr.Instance.InitTokotonArrivalData();

        SoundMgr.Instance.PlayBGM("B_Charaselect", 1.0f, 0.0f, 0.0f);
        // New instances replace the serialized entries, so inspector values for these do not carry
        // into play.
        selectDatas[0] = new SelectData();
        selectDatas[1] = new SelectData();

        // レイアウト作成
        m_Base = LayoutReproduction.Create(Vector2.zero, "layout_chara_select", CanvasMgr.eDispSort.UI, null);
        m_Base.GetObject("P1Cos").gameObject.SetActive(false);
        m_Base.GetObject("P2Cos").gameObject.SetActive(false);
        // The CPU label variants show for one player and the 2P variants for two.
        m_Base.GetObjectByName("charaselect_choicemoji_cpu").gameObject.SetActive(this.player_num == 1);
        m_Base.GetObjectByName("charaselect_choicemoji_2p").gameObject.SetActive(this.player_num == 2);
        m_Base.GetObjectByName("game_cpu").gameObject.SetActive(this.player_num == 1);
        m_Base.GetObjectByName("game_2p").gameObject.SetActive(this.player_num == 2);
        m_Base.GetObjectByName("UiPadGroupAddRanking").gameObject.SetActive(false);
        m_Base.GetObjectByName("game_1p").image.rectTransform.anchoredPosition = new Vector2(m_Base.GetObjectByName("game_1p").image.rectTransform.anchoredPosition.x, 50);
        m_Base.GetObjectByName("game_2p").image.rectTransform.anchoredPosition = new Vector2(m_Base.GetObjectByName("game_2p").image.rectTransform.anchoredPosition.x, 50);
        m_Base.GetObjectByName("game_cpu").image.rectTransform.anchoredPosition = new Vector2(m_Base.GetObjectByName("game_cpu").image.rectTransform.anchoredPosition.x, 50);
        // Moves the UI Spine group to child slot 7 among its siblings, which sets its draw order
        // against them.
        m_Base.GetObjectByName("UiSpineGroup").transform.SetSiblingIndex(7);

        m_Base.GetObjectByName("TimeGroup").image.rectTransform.anchoredPosition = new Vector2(m_Base.GetObjectByName("TimeGroup").image.rectTransform.anchoredPosition.x, 370);
        m_Base.GetObjectByName("TimeGroup").image.rectTransform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
        // The countdown and the displayed number both start at 60.
        select_time_count = APM3_SELECT_TIME_LIMIT;
        _time_num = m_Base.GetObjectByLabel("countdowntime");
        _time_num.SetNum(60);

        // The two stars spin forever in opposite directions, one full turn every 6 seconds at
        // constant speed.
        m_Base.GetObjectByName("charaselect_choicestar_1p")
        .transform.DOLocalRotate(new Vector3(0, 0, 360), 6, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
        m_Base.GetObjectByName("charaselect_choicestar_2p")
        .transform.DOLocalRotate(new Vector3(0, 0, -360), 6, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);

        LayoutImage arrowl_up = m_Base.GetObjectByLabel("arrowl_up");
        LayoutImage arrowl_dn = m_Base.GetObjectByLabel("arrowl_dn");
        LayoutImage arrowr_up = m_Base.GetObjectByLabel("arrowr_up");
        LayoutImage arrowr_dn = m_Base.GetObjectByLabel("arrowr_dn");

        // Flips the down arrows vertically so they point the other way.
        arrowl_dn.transform.localScale = new Vector3(1, -1, 1);
        arrowr_dn.transform.localScale = new Vector3(1, -1, 1);

        const float ARROW_MOVE_Y = 30.0f;
        const float ARROW_MOVE_TIME = 0.75f;

        LayoutImage[] arrow_dict_org = new LayoutImage[] {
            arrowl_up, arrowr_up
        };
        LayoutImage[] arrow_dict_inv = new LayoutImage[] {
            arrowl_dn, arrowr_dn
        };

        // Pairs each up arrow with its down arrow. SetRelative makes each one bob 30 units and
        // back over 1.5 seconds, forever: up arrows move up first, down arrows move down first.
        for (int i = 0; i < arrow_dict_org.Length; i++) {
            var arrow = arrow_dict_org[i].transform;
            Sequence seq_org = DOTween.Sequence();
            seq_org.SetRelative()
            .Append(arrow.DOLocalMoveY(ARROW_MOVE_Y, ARROW_MOVE_TIME).SetEase(Ease.OutQuad))
            .Append(arrow.DOLocalMoveY(-ARROW_MOVE_Y, ARROW_MOVE_TIME).SetEase(Ease.OutQuad))
            .SetLoops(-1);

            var arrow_inv = arrow_dict_inv[i].transform;
            Sequence seq_inv = DOTween.Sequence();
            seq_inv.SetRelative()
            .Append(arrow_inv.DOLocalMoveY(-ARROW_MOVE_Y, ARROW_MOVE_TIME).SetEase(Ease.OutQuad))
            .Append(arrow_inv.DOLocalMoveY(ARROW_MOVE_Y, ARROW_MOVE_TIME).SetEase(Ease.OutQuad))
            .SetLoops(-1);
        }
        m_Base.GetObjectByName("P1Name").image.rectTransform.anchoredPosition = new Vector2(m_Base.GetObjectByName("P1Name").image.rectTransform.anchoredPosition.x, -157);
        m_Base.GetObjectByName("P2Name").image.rectTransform.anchoredPosition = new Vector2(m_Base.GetObjectByName("P2Name").image.rectTransform.anchoredPosition.x, -157);

        use_block_ui = new UseBlockUI[2];
        // For each side, the block group gets a UseBlockUI at x 30 or 460, scaled to 0.35, and
        // wired to its eight block images.
        for (int i = 0; i < 2; i++) {
            use_block_ui[i] = m_Base.GetObjectByName($"p{i + 1}_block_group").gameObject.AddComponent<UseBlockUI>();
            RectTransform rec_tra = use_block_ui[i].transform as RectTransform;
            rec_tra.anchoredPosition = new Vector2(i == 0 ? 30 : 30 + 430, -474);
            rec_tra.localScale = new Vector3(UseBlockUI.ICON_SCALE, UseBlockUI.ICON_SCALE, 1.0f);
            use_block_ui[i].Init(i, 1, new Image[]{
                m_Base.GetObjectByLabel($"use_block_p{i + 1}_0").image,
                m_Base.GetObjectByLabel($"use_block_p{i + 1}_1").image,
                m_Base.GetObjectByLabel($"use_block_p{i + 1}_2").image,
                m_Base.GetObjectByLabel($"use_block_p{i + 1}_3").image,
                m_Base.GetObjectByLabel($"use_block_p{i + 1}_4").image,
                m_Base.GetObjectByLabel($"use_block_p{i + 1}_5").image,
                m_Base.GetObjectByLabel($"use_block_p{i + 1}_6").image,
                m_Base.GetObjectByLabel($"use_block_p{i + 1}_7").image
            });
        }

        LayoutImage lay_img_root = m_Base.GetObjectByName("SpineGroup");
        // The room list enables the first two of four rooms, matching room_id 0 and 1.
        GameObject spine_root_go = SingletonMonoBehaviour<OffScreenSpineMgr>.Instance.CreateSpineRootObj(lay_img_root.transform);
        //チョトットがキャラ選択で使えるように
        SingletonMonoBehaviour<OffScreenSpineMgr>.Instance.SetEnableRoom(
            new bool[]{
                true,
                true,
                false,
                false
            }
        );
        spine_root_go.name = "off_spine_root";
        // Each side gets its own child under off_spine_root with a RectTransform and CanvasGroup,
        // so the sides fade independently. SetParent with false keeps the local layout values.
        GameObject p1_spine_root_go = new GameObject("p1_spine_root_go");
        p1_spine_root_go.AddComponent<RectTransform>();
        spine_root_cgroup[0] = p1_spine_root_go.AddComponent<CanvasGroup>();
        p1_spine_root_go.transform.SetParent(spine_root_go.transform, false);

        GameObject p2_spine_root_go = new GameObject("p2_spine_root_go");
        p2_spine_root_go.AddComponent<RectTransform>();
        spine_root_cgroup[1] = p2_spine_root_go.AddComponent<CanvasGroup>();
        p2_spine_root_go.transform.SetParent(spine_root_go.transform, false);

        selectDatas[0].spine_root = p1_spine_root_go.transform;
        selectDatas[1].spine_root = p2_spine_root_go.transform;

        selectDatas[0].room_id = 0;
        selectDatas[1].room_id = 1;
        selectDatas[0].name_image = m_Base.GetObjectByLabel("p1_name").image;
        selectDatas[1].name_image = m_Base.GetObjectByLabel("p2_name").image;

        // For each side, counts unlocked skins into skin_max and links the costume sprites (labels
        // such as p1_cos_1), showing only the first. It also shows the lock icons (labels such as
        // p1_lock_cos2) for each locked skin after the first.
        for (int i = 0; i < selectDatas.Length; i++) {
            selectDatas[i].skin_max = 0;
            for (int j = 0; j < SpineDataMgr.SKIN_MAX; j++) {
                if (!selectDatas[i].skin_lock_flag[j]) {
                    selectDatas[i].skin_max++;
                }
                string n = "p" + (i + 1).ToString() + "_cos_" + (j + 1).ToString();
                selectDatas[i].skin_select_sprite[j] = m_Base.GetObjectByLabel(n).gameObject;
                selectDatas[i].skin_select_sprite[j].SetActive(j == 0);
                if (j > 0) {
                    n = "p" + (i + 1).ToString() + "_lock_cos" + (j + 1).ToString();
                    m_Base.GetObjectByLabel(n).gameObject.SetActive(selectDatas[i].skin_lock_flag[j]);
                }
            }
        }

        selectDatas[0].icon_root = m_Base.GetObjectByLabel("icon_root_l").transform;
        selectDatas[1].icon_root = m_Base.GetObjectByLabel("icon_root_r").transform;

        // Passes a filter list holding 10 to GetCharaIDList; the same list's length sizes
        // _chara_option_lspint_array.
        List<int> filter_list = new List<int>();
        filter_list.Add(10);
        const_chara_id_list = SpineDataMgr.Instance.GetCharaIDList(filter_list);
        int const_chara_id_list_count = const_chara_id_list.Count;
        float enable_rad = 0;
        select_rot = 360f / const_chara_id_list_count;
        // Places each side's icons on a circle of radius 507 around its icon_root. P1 starts at 0
        // degrees and steps by +select_rot; P2 starts at 180 and steps by -select_rot. With 8
        // characters, the second icon lands at 45 degrees, about (358.5, 358.5), for P1 and at 135
        // degrees, about (-358.5, 358.5), for P2.
        for (int j = 0; j < 2; j++) {
            for (int i = 0; i < const_chara_id_list_count; i++) {
                int cara_id = const_chara_id_list[i];
                GameObject imgobj = new GameObject("chara_icon_" + cara_id);
                Image img = imgobj.AddComponent<Image>();
                img.sprite = SpriteBankMgr.Instance.GetSprite(GameDefine.eBank.CharaSelect, "charaselect_icon_" + cara_id);
                img.SetNativeSize();
                imgobj.transform.SetParent(selectDatas[j].icon_root, false);
                imgobj.AddComponent<AlwaygUpObj>();
                float x = Mathf.Cos(enable_rad * Mathf.Deg2Rad) * (480 + 27);
                float y = Mathf.Sin(enable_rad * Mathf.Deg2Rad) * (480 + 27);
                imgobj.transform.localPosition = new Vector3(x, y, 0);
                imgobj.transform.localScale = Vector3.one;

                // Opposite steps mirror the two wheels; the rotate directions in UpdateExec and
                // CharaRandomSelect are mirrored to match.
                enable_rad += j == 0 ? select_rot : -select_rot;
                selectDatas[j].icon_list.Add(imgobj.transform);
            }
            enable_rad = 180.0f;
        }

        // Both sides start on position 0, so both show the first character's name.
        selectDatas[0].name_image.sprite = GetCharaNameSprite(const_chara_id_list[0]);
        selectDatas[1].name_image.sprite = GetCharaNameSprite(const_chara_id_list[0]);

        // Sized for both sides at once.
        _chara_lspint_array = new LayoutSpine[const_chara_id_list_count * 2];
        _chara_option_lspint_array = new LayoutSpine[filter_list.Count * 2];

        // The scene is only marked init-done when this coroutine finishes.
        StartCoroutine(LoadAllCharaSpine());
        ApmUnVisibleUI();
    }
    /// <summary>
    /// Disables the footer Image components only; their GameObjects stay active.
    /// </summary>
    protected void ApmUnVisibleUI() {
        m_Base.GetObjectByName("all_footer_frame").image.enabled = false;
        m_Base.GetObjectByName("footer_return").image.enabled = false;
        m_Base.GetObjectByName("footer_ok").image.enabled = false;
        m_Base.GetObjectByName("footer_choice").image.enabled = false;
        m_Base.GetObjectByName("charaselect_footer_random").image.enabled = false;
    }
    /// <summary>
    /// Returns the cached Spine for a side and list position, or null if it has not been built yet.
    /// </summary>
    LayoutSpine GetSelectLSpintObj(int player_idx, int chara_idx) {
        if (_chara_lspint_array[chara_idx + player_idx * const_chara_id_list.Count] == null) {
            return null;
        }
        return _chara_lspint_array[chara_idx + player_idx * const_chara_id_list.Count];
    }
    /// <summary>
    /// Shows or hides a character by name through the side's room, using "&lt;spine
    /// name&gt;_chara_&lt;position + 1&gt;", or "nown" if none is cached. When the character id is
    /// 9, the chara_10 object of that room is toggled too. Every call then restarts the 0.3 second
    /// fade-in of the whole side.
    /// </summary>
    public void SetLSpingVisible(int player_idx, int chara_idx, bool v) {
        LayoutSpine spobj = GetSelectLSpintObj(player_idx, chara_idx);
        string obj_name = "nown";
        if (spobj != null) {
            obj_name = string.Format("{0}_chara_{1}", spobj.name, chara_idx + 1);
        }
        SingletonMonoBehaviour<OffScreenSpineMgr>.Instance.GetRoomObj(player_idx).SetVislble(obj_name, v);
        if (const_chara_id_list[chara_idx] == Board.COTTON_CHARA_IDX) {
            // チョトットのフルーフォルムを表示
            SingletonMonoBehaviour<OffScreenSpineMgr>.Instance.GetRoomObj(player_idx).SetVislble(string.Format("spine_chara_10_R{0}_chara_10", player_idx), v);
        }
        // フェードインする
        spine_root_cgroup[player_idx].alpha = 0;
        spine_root_cgroup[player_idx].DOFade(1, 0.3f);
    }
    void DBGProcTime(DateTime base_time, string mes) {
        TimeSpan time = DateTime.Now - base_time;
        Debug.Log(string.Format("{0} 処理時間:{1}", mes, time.TotalMilliseconds));
    }
    /// <summary>
    /// Requests the OK button Spine, the first character's Spine and the chara_10 Spine through
    /// load callbacks. It then polls each frame until both sides' first character and both option
    /// Spines exist. After that it shows position 0 on both sides, binds spine_obj and marks the
    /// scene ready.
    /// </summary>
    IEnumerator LoadAllCharaSpine() {
        _ui_lspint_array = new LayoutSpine[(int)eUiSpine.Max];

        SpineDataMgr.Instance.Load(SaveDataMgr.Instance.GetLangSpineName("charaselect_ok"), (SpineDataMgr.SpineData spdata) => {
            // ボタンposition
            var button_pos = new Vector2[]{
                new Vector2(510-260, -840),
                new Vector2(1460+210, -840),
            };

            // Creates OK_0 and OK_1 at mirrored button positions (250, -840) and (1670, -840),
            // each set to the first frame of charaselect_ok.
            for (int i = 0; i <= (int)SceneCharaSelect.eUiSpine.OK_1; i++) {
                LayoutSpine lspobj = LayoutSpine.CreateSkeletonGraphic(string.Format("spine_charaselect_ok_{0}", i), m_Base.GetObjectByName("UiSpineGroup").transform, spdata);
                lspobj.SetAnimeFirstFrame("charaselect_ok", true);
                lspobj.SetAnchordPos(button_pos[i]);
                _ui_lspint_array[i] = lspobj;
            }

        });

        // キャラのスパイン読み込み
        int load_len = 1;
        // Only position 0 is loaded up front; other characters are built on demand by
        // SetupCharSpine. chara_idx is copied so the callback captures this iteration's value.
        for (int i = 0; i < load_len; i++) {
            int chara_idx = i;
            string spine_name = "chara_" + const_chara_id_list[i];
            SpineDataMgr.Instance.Load(spine_name, (SpineDataMgr.SpineData spdata) => {
                for (int j = 0; j < 2; j++) {
                    Transform parent_room_tra = selectDatas[j].spine_root;
                    // Each side gets its own instance in its own room, stored at chara_idx + j *
                    // count; only position 0 is left active.
                    LayoutSpine lspobj = LayoutSpine.CreateSkeltonAnime(j, string.Format("spine_{0}_R{1}", spine_name, j), parent_room_tra, spdata);
                    lspobj.SetSkin(SpineDataMgr.Instance.GetSkinName(0));
                    lspobj.SetAnimation("game_wait", true);
                    lspobj.SetPos(SpineDispPos[j]);
                    _chara_lspint_array[chara_idx + j * const_chara_id_list.Count] = lspobj;
                    lspobj.gameObject.SetActive(chara_idx == 0);
                }
            });
        }

        // Builds one chara_10 instance per room with the Blotty skin, placed at z -1 at that
        // side's Spine position.
        SpineDataMgr.Instance.Load("chara_10", (SpineDataMgr.SpineData spdata) => {
            for (int i = 0; i < 2; i++) {

                LayoutSpine lspobj = LayoutSpine.CreateSkeltonAnime(i, string.Format("spine_chara_10_R{0}", i),
                selectDatas[i].spine_root,
                spdata);

                lspobj.SetSkin(SpineDataMgr.Instance.GetSkinName((int)SpineDataMgr.eSkinName.Blotty));
                lspobj.SetAnimation("game_wait", true);
                Vector3 opt_pos = new Vector3(SpineDispPos[i].x, SpineDispPos[i].y, -1);
                lspobj.SetPos(opt_pos);
                _chara_option_lspint_array[i] = lspobj;

            }
        });

        // 全てのスパイン読み込み待ち
        bool is_loading;
        // Checks slots 0 and Count, the first character for P1 and P2, plus every option slot. It
        // yields at least one frame even if everything is already there.
        do {
            is_loading = false;
            if (_chara_lspint_array[0] == null || _chara_lspint_array[const_chara_id_list.Count] == null) {
                is_loading = true;
            }
            for (int i = 0; i < _chara_option_lspint_array.Length; i++) {
                if (_chara_option_lspint_array[i] == null) {
                    is_loading = true;
                }
            }
            yield return null;
        } while (is_loading);
        // Hides everything in both rooms first, so only the selected character becomes visible and
        // its fade-in plays.
        SingletonMonoBehaviour<OffScreenSpineMgr>.Instance.GetRoomObj(0).SetAllVisible(false);
        SingletonMonoBehaviour<OffScreenSpineMgr>.Instance.GetRoomObj(1).SetAllVisible(false);
        SetLSpingVisible(0, 0, true);
        SetLSpingVisible(1, 0, true);

        this.selectDatas[0].spine_obj = GetSelectLSpintObj(0, this.selectDatas[0].select_chara_index);
        this.selectDatas[1].spine_obj = GetSelectLSpintObj(1, this.selectDatas[1].select_chara_index);
        m_isInitDone = true;
        // Restarts the countdown so Spine load time is not taken from the players.
        select_time_count = APM3_SELECT_TIME_LIMIT;
    }
    // 何もしない
    public override void SetInitDone() {

    }
    // 慧想外の終了
    void OnDestroy() {
        // Tears down all offscreen Spines, fades the BGM out over one second and destroys the
        // layout root.
        OffScreenSpineMgr.Instance.AllDestroy();
        SoundMgr.Instance.StopBGM(1.0f, true);
        Destroy(m_Base.gameObject);
        m_Base = null;
    }
    /// <summary>
    /// Hook for subclasses. Returning true skips the input loop and the all-decided check for that
    /// frame; the timer has already ticked by then.
    /// </summary>
    protected virtual bool UpdateSub() {
        return false;
    }
    /// <summary>
    /// Runs only in Main mode after all fades finish. It checks pads, then the decided flag, ticks
    /// the timer and calls UpdateSub before handling per-side input.
    /// </summary>
    public override void UpdateExec() {

        if (GameMgr.Instance.Mode != GameMgr.eMode.Main) {
            return;
        }
        if (!GameMgr.Instance.IsAllFadeFinish()) {
            return;
        }

        // If there are not enough pads for player_num, it drops back to one player and returns to
        // the title.
        if (!PadMgr.Instance.SetPlayerNum(player_num)) {
            Debug.Log("パットが足りないので戻す");
            PadMgr.Instance.SetPlayerNum(1);
            GameMgr.Instance.ChangeScene(GameDefine.eScene.Title, GameMgr.eFade.ImageFade);
            return;
        }

        if (all_decide_wait) {
            return;
        }

        select_time_count -= Time.deltaTime;
        UpdateSelectTime();

        if (this.UpdateSub()) {
            return;
        }
        // ANDs is_decide over active sides only. With one player, P2 is not included here, so P1
        // deciding alone starts OnAllDecide.
        bool is_decide_all = true;
        for (int isx = 0; isx < selectDatas.Length; isx++) {
            PadData pad = PadMgr.Instance.GetPad(isx);
            SelectData _select_data = selectDatas[isx];
            if (isx < player_num) {
                is_decide_all &= _select_data.is_decide;
            }
            // Inactive sides and sides running CharaRandomSelect take no input.
            if (isx >= player_num || _select_data.random_effect) {
                continue;
            }
            // While a step tween runs, holding the same arrow past half of rot_time halves
            // rot_time, never going below 0.05: 0.5, 0.25, 0.125, 0.0625, then 0.05. speed_up is
            // armed again when the next step starts, so each step can halve it once. Releasing
            // clears press_time.
            if (_select_data.is_move) {
                if (_select_data.speed_up) {
                    if (pad.CheckArrow(_select_data.last_pad)) {
                        _select_data.press_time += Time.deltaTime;
                        if (_select_data.press_time > _select_data.rot_time * 0.5f) {
                            _select_data.speed_up = false;
                            _select_data.rot_time = _select_data.rot_time * 0.5f;
                            if (_select_data.rot_time < 0.05f) {
                                _select_data.rot_time = 0.05f;
                            }
                        }
                    } else {
                        _select_data.press_time = 0.0f;
                        _select_data.speed_up = false;
                    }
                }
                continue;
            }
            // One action per side per frame, in priority order: up, down, random colors, seven
            // colors, decide, cancel, random pick, then idle.
            Tweener swap_anime = null;
            // Up turns P1's wheel by +select_rot and P2's by -select_rot, relative to the current
            // angle; on completion the index goes down by one.
            if (pad.CheckArrow(PadData.eBtn.Up) && !_select_data.is_decide_state) {
                SoundMgr.Instance.PlaySE("se_all", "Ui_Move");
                swap_anime = _select_data.icon_root
                .DOLocalRotate(new Vector3(0, 0, isx == 0 ? select_rot : -select_rot), _select_data.rot_time).SetRelative();
                _select_data.last_pad = PadData.eBtn.Up;
            }
            else if (pad.CheckArrow(PadData.eBtn.Down) && !_select_data.is_decide_state) {
                SoundMgr.Instance.PlaySE("se_all", "Ui_Move");
                swap_anime = _select_data.icon_root
                .DOLocalRotate(new Vector3(0, 0, isx == 0 ? -select_rot : select_rot), _select_data.rot_time).SetRelative();
                _select_data.last_pad = PadData.eBtn.Down;
            } else if (TorretroPad.IsCottonRandomColor(pad) && !_select_data.is_decide_state) {
                // Color changes are ignored in the CharaSelectTokoton scene. Otherwise this side's
                // colors are rerolled, the arrival colors recopied and the block UI refreshed for
                // the current character.
                if (GameMgr.Instance.Scene != GameDefine.eScene.CharaSelectTokoton) {
                    SoundMgr.Instance.PlaySE("se_all", "Ui_Move");
                    StageMgr.Instance.RandomCottonBlockColor((StageMgr.Side)_select_data.room_id);
                    StageMgr.Instance.CopyMyCottonArrivalColor();
                    use_block_ui[_select_data.room_id].UpdateArrivalBlockUI(const_chara_id_list[_select_data.select_chara_index]);
                }
            } else if (TorretroPad.IsCottonSevenColor(pad) && !_select_data.is_decide_state) {
                if (GameMgr.Instance.Scene != GameDefine.eScene.CharaSelectTokoton) {
                    SoundMgr.Instance.PlaySE("se_all", "Ui_Move");
                    StageMgr.Instance.ResetCottonBlockColor(_select_data.room_id);
                    StageMgr.Instance.CopyMyCottonArrivalColor();
                    use_block_ui[_select_data.room_id].UpdateArrivalBlockUI(const_chara_id_list[_select_data.select_chara_index]);
                }
            } else if ((TorretroPad.IsDecideBtn(pad) | select_time_count < 0) && !_select_data.is_decide_state) {
                _ui_lspint_array[isx].gameObject.SetActive(true);
                _ui_lspint_array[isx].OneShowtAnimation("charaselect_ok");
                _select_data.is_decide_state = true;
                _select_data.is_decide = true;
                SoundMgr.Instance.PlaySE("se_all", "Ui_Ok");
                // ボタン押したらキャラのボタンな
                StartCoroutine(SetDecideAime(_select_data));
            } else if (TorretroPad.IsCancelBtn(pad)) {
                SoundMgr.Instance.PlaySE("se_all", "Ui_Cancel");
                if (!(_select_data.is_decide | _select_data.is_decide_state)) {
                    GameMgr.Instance.ChangeScene(GameDefine.eScene.Title, GameMgr.eFade.ImageFade);
                } else {
                    _select_data.is_decide = false;
                    _select_data.is_decide_state = false;
                    _ui_lspint_array[_select_data.room_id].ResetAnime();
                    _select_data.spine_obj.SetAnimation("game_wait", true);
                }
            } else if (TorretroPad.IsRandomDecideBtn((pad))) {
                // Random.Range with ints excludes the upper bound, so the position is 0 to 8.
                // CharaRandomSelect sets random_effect, which blocks input for this side until it
                // ends.
                StartCoroutine(CharaRandomSelect(_select_data, UnityEngine.Random.Range(0, 9)));
            } else {
                // Idle frame. After the shown position has differed from the set-up one for more
                // than 0.2 seconds while not loading, is_loading is set.
                _select_data.rot_time = SelectData.ROT_TIME_BASE;
                if (_select_data.load_chara_index != _select_data.select_chara_index
                && !_select_data.is_loading) {
                    _select_data.load_time += Time.deltaTime;
                    if (_select_data.load_time > SelectData.SPINE_LOAD_TIME
                    && !_select_data.is_loading) {
                        _select_data.is_loading = true;
                    }
                }
            }
            // Marks the side as moving and arms hold detection. When the tween ends, the index
            // wraps: with 8 characters, Up from 0 gives -1 then 7, and Down from 7 gives 8 then 0.
            // The Spine, name and block UI then switch to the new character.
            if (swap_anime != null) {
                _select_data.is_move = true;
                _select_data.speed_up = true;
                swap_anime.OnComplete(() => {
                    _select_data.is_move = false;
                    _select_data.load_time = 0.0f;
                    if (_select_data.last_pad == PadData.eBtn.Up) {
                        _select_data.select_chara_index--;
                    }
                    else {
                        _select_data.select_chara_index++;
                    }
                    if (_select_data.select_chara_index >= const_chara_id_list.Count) {
                        _select_data.select_chara_index = 0; // ループ
                    }
                    if (_select_data.select_chara_index < 0) {
                        _select_data.select_chara_index = const_chara_id_list.Count - 1; // ループ
                    }
                    string spine_name = "chara_" + const_chara_id_list[_select_data.select_chara_index];
                    // Builds the Spine first if it is missing, so SetLSpingVisible can find it by
                    // name.
                    SetupCharSpine(_select_data.select_chara_index, spine_name, _select_data);
                    SingletonMonoBehaviour<OffScreenSpineMgr>.Instance.GetRoomObj(_select_data.room_id).SetAllVisible(false);
                    SetLSpingVisible(_select_data.room_id, _select_data.select_chara_index, true);
                    _select_data.spine_obj = GetSelectLSpintObj(_select_data.room_id, _select_data.select_chara_index);
                    _select_data.name_image.sprite = GetCharaNameSprite(const_chara_id_list[_select_data.select_chara_index]);
                    _select_data.name_image.SetNativeSize();
                    use_block_ui[_select_data.room_id].UpdateArrivalBlockUI(const_chara_id_list[_select_data.select_chara_index]);
                });
            }
        }

        // The flag is set before OnAllDecideProc, so the finishing step starts only once.
        if (!all_decide_wait && is_decide_all) {
            all_decide_wait = true;
            OnAllDecideProc();
        }
    }


    protected virtual void OnAllDecideProc() {
        StartCoroutine(OnAllDecide());
    }
    /// <summary>
    /// Against the CPU, Init1PStage returns the CPU's list position from P1's id. P2's wheel is
    /// turned to it with CharaRandomSelect, and after 0.8 seconds it is marked decided. With two
    /// players it waits 0.8 seconds and sets up the versus stage. The choices are then stored, and
    /// after 0.5 seconds the game goes to Puzzle, or to Drama with Puzzle as its next scene.
    /// </summary>
    IEnumerator OnAllDecide() {
        bool use_random = false;
        if (player_num == 1) {
            SelectData _cpu_select_data = selectDatas[1];
            int chara_idx = 0;
            if (use_random) {
                // Collects every position except P1's and shuffles them by ordering on fresh
                // Guids, then takes the first.
                List<int> filter_id = new List<int>();
                for (int i = 0; i < const_chara_id_list.Count; i++) {
                    if (selectDatas[0].select_chara_index == i) {
                        continue;
                    }
                    filter_id.Add(i);
                }
                filter_id = filter_id.OrderBy(a => Guid.NewGuid()).ToList();
                chara_idx = filter_id[0];
            } else {
                chara_idx = StageMgr.Instance.Init1PStage(
                        const_chara_id_list[selectDatas[0].select_chara_index],
                        const_chara_id_list
                    );
            }
            yield return StartCoroutine(
                    CharaRandomSelect(
                        _cpu_select_data,
                        chara_idx
                    )
                );
            yield return new WaitForSeconds(0.8f);
            _cpu_select_data.is_decide = true;
        } else {
            yield return new WaitForSeconds(0.8f);
            StageMgr.Instance.InitVSStage();
        }
        SetDecideChara();
        yield return new WaitForSeconds(0.5f);
        if (use_random || player_num == 2) {
            GameMgr.Instance.ChangeScene(GameDefine.eScene.Puzzle, GameMgr.eFade.ImageFade);
        }
        else {
            SceneDrama.BackScene = GameDefine.eScene.Puzzle;
            GameMgr.Instance.ChangeScene(GameDefine.eScene.Drama, GameMgr.eFade.ImageFade);
        }
    }
    /// <summary>
    /// Converts both sides' positions to character ids and stores each id with that side's
    /// skin_index.
    /// </summary>
    protected void SetDecideChara() {
        int cs_0 = const_chara_id_list[selectDatas[0].select_chara_index];
        int cs_1 = const_chara_id_list[selectDatas[1].select_chara_index];
        StageMgr.Instance.SetSelectData(StageMgr.Side.P1, cs_0, selectDatas[0].skin_index);
        StageMgr.Instance.SetSelectData(StageMgr.Side.P2, cs_1, selectDatas[1].skin_index);
    }
    Sprite GetCharaNameSprite(int chara_id) {
        // Name sprites are looked up as adv_name_<id>.
        string name = string.Format("adv_name_{0}", chara_id);
        return SpriteBankMgr.Instance.GetSprite(name);
    }
    IEnumerator SetDecideAime(SelectData _select_data) {
        // The position is captured at the start, so the coroutine waits each frame for that exact
        // Spine even if the side moves on. It then binds spine_obj, plays the voice, loops
        // charasele_ok and sets is_decide.
        int chara_idx = _select_data.select_chara_index;
        int room_idx = _select_data.room_id;
        while (true) {
            if (_chara_lspint_array[chara_idx + room_idx * const_chara_id_list.Count] != null) {
                break;
            }
            yield return null;
        }
        _select_data.spine_obj = _chara_lspint_array[chara_idx + room_idx * const_chara_id_list.Count];
        SoundMgr.Instance.PlayVoice(_select_data.room_id, SoundMgr.eVoice.CharaSelect, const_chara_id_list[_select_data.select_chara_index]);
        _select_data.spine_obj.SetAnimation("charasele_ok", true);
        _select_data.is_decide = true;
    }
    /**
        スパインを構築する
        ※何割かは再利用する
    */
    void SetupCharSpine(int chara_idx, string spine_name, SelectData _select_data) {
        // Returns early if the Spine is already cached, just marking it loaded. Otherwise it needs
        // SpineData already loaded under spine_name; if Find returns null, nothing is built and
        // the load flags stay as they were. Position 8 gets the Blotty skin, and every other
        // position gets Normal.
        int room_idx = _select_data.room_id;
        if (GetSelectLSpintObj(room_idx, chara_idx) != null) {
            _select_data.load_chara_index = _select_data.select_chara_index;
            _select_data.is_loading = false;
            return;
        }
        SpineDataMgr.SpineData tem = SpineDataMgr.Instance.Find(spine_name);
        if (tem != null) {
            LayoutSpine lspobj = LayoutSpine.CreateSkeltonAnime(_select_data.room_id, string.Format("spine_{0}_R{1}", spine_name, _select_data.room_id), _select_data.spine_root, tem);
            if (chara_idx == 8) {
                lspobj.SetSkin(SpineDataMgr.Instance.GetSkinName((int)SpineDataMgr.eSkinName.Blotty));
            }
            else {
                lspobj.SetSkin(SpineDataMgr.Instance.GetSkinName((int)SpineDataMgr.eSkinName.Normal));
            }
            lspobj.SetAnimeFirstFrame("game_wait", false);
            lspobj.SetAnimation("game_wait", true);
            lspobj.SetPos(SpineDispPos[room_idx]);
            // Built inactive. The later SetAllVisible and SetLSpingVisible calls decide what the
            // room shows.
            lspobj.gameObject.SetActive(false);
            _chara_lspint_array[chara_idx + room_idx * const_chara_id_list.Count] = lspobj;
            _select_data.load_chara_index = _select_data.select_chara_index;
            _select_data.is_loading = false;
            SingletonMonoBehaviour<OffScreenSpineMgr>.Instance.GetRoomObj(_select_data.room_id).SetAllVisible(false);
        }    
    }
    /// <summary>
    /// Does nothing while loading or with no Spine bound. It steps skin_index by addnum and wraps
    /// to 0 at skin_max or SKIN_MAX, or to skin_max - 1 below 0: with skin_max 2, 1 + 1 gives 0 and
    /// 0 - 1 gives 1. It then applies the skin and shows only the matching costume sprite.
    /// </summary>
    public void SkinChange(SelectData sd, int addnum) {
        if (sd.is_loading) {
            return;
        }
        if (sd.spine_obj == null) {
            return;
        }
        sd.skin_index += addnum;
        if (sd.skin_index >= sd.skin_max) {
            sd.skin_index = 0;
        }
        if (sd.skin_index >= SpineDataMgr.SKIN_MAX) {
            sd.skin_index = 0;
        }
        if (sd.skin_index < 0) {
            sd.skin_index = sd.skin_max - 1;
        }
        sd.spine_obj.SetSkin(SpineDataMgr.Instance.GetSkinName(sd.skin_index));
        for (int i = 0; i < sd.skin_select_sprite.Length; i++) {
            sd.skin_select_sprite[i].SetActive(i == sd.skin_index);
        }
    }
    /// <summary>
    /// Jumps straight to select_idx and turns the wheel to an absolute angle in 0.1 seconds. Icon i
    /// sits at i * select_rot on P1, so -i * select_rot brings it to where position 0 starts; P2 is
    /// mirrored. With 45 degrees and index 3, that is -135 for P1 and 135 for P2. It then shows the
    /// character, waits for SetDecideAime, plays the OK Spine and only then clears random_effect.
    /// </summary>
    IEnumerator CharaRandomSelect(SelectData _select_data, int select_idx) {
        _select_data.random_effect = true;
        SkeletonAnimation tsa = _chara_lspint_array[0].SkelAnime;
        int id = const_chara_id_list[select_idx];
        SkeletonDataAsset asset = SpineDataMgr.Instance.FindChara(id).skeleton_data;

        _select_data.select_chara_index = select_idx;
        float _time = 0.1f;
        float _angle = -select_idx * select_rot;
        if (_select_data.room_id == 1) {
            _angle *= -1;
        }
        _select_data.icon_root
        .DOLocalRotate(new Vector3(0, 0, _angle), _time).SetEase(Ease.Linear);
        SoundMgr.Instance.PlaySE("se_all", "Ui_Move");
        yield return new WaitForSeconds(_time);
        yield return new WaitForSeconds(0.1f);

        string spine_name = "chara_" + const_chara_id_list[_select_data.select_chara_index];
        SetupCharSpine(_select_data.select_chara_index, spine_name, _select_data);
        SingletonMonoBehaviour<OffScreenSpineMgr>.Instance.GetRoomObj(_select_data.room_id).SetAllVisible(false);
        SetLSpingVisible(_select_data.room_id, _select_data.select_chara_index, true);
        _select_data.spine_obj = GetSelectLSpintObj(_select_data.room_id, _select_data.select_chara_index);
        _select_data.name_image.sprite = GetCharaNameSprite(const_chara_id_list[_select_data.select_chara_index]);
        use_block_ui[_select_data.room_id].UpdateArrivalBlockUI(const_chara_id_list[_select_data.select_chara_index]);
        _select_data.name_image.SetNativeSize();
        yield return new WaitForSeconds(0.2f);
        yield return StartCoroutine(SetDecideAime(_select_data));
        SoundMgr.Instance.PlaySE("se_all", "Ui_Ok");
        _ui_lspint_array[_select_data.room_id].gameObject.SetActive(true);
        _ui_lspint_array[_select_data.room_id].OneShowtAnimation("charaselect_ok");
        yield return new WaitForSeconds(0.5f);
        _select_data.is_decide = true;
        _select_data.is_decide_state = true;
        _select_data.random_effect = false;

    }
    /// <summary>
    /// 画面にタイマー表示
    /// override不可
    /// </summary>
    public void UpdateSelectTime() {
        // Truncates to whole seconds and redraws only on change, clamping negatives to zero: 59.7
        // shows 59, and -1.3 shows 0.
        if ((int)select_time_count != disp_select_time) {
            disp_select_time = (int)select_time_count;
            if (disp_select_time < 0) {
                disp_select_time = 0;
            }
            _time_num.SetNum(disp_select_time);
        }
    }

}
