/*
 * Generates and builds each player's falling four-cell pieces. Init loads the arrival and
 * animation JSON, caches the normal and cotton sprite tables indexed by state and then colour, and
 * creates one reservation queue per side, which SetDropGroupRasevationData keeps two turns ahead.
 * Each queued turn picks a spot pattern that leaves one of the four cells empty, then a colour
 * from the character's arrival array and a state from the turn-based state table, all drawn from
 * the side's MersenneTwister instance. SetDropGroup takes the front of that queue, or copies a
 * source group, and instantiates one DropObj per cell, with SetPiece assigning its sprites.
 * Tokoton mode switches to shared static arrival data that TokotonArrivalLevelUp widens.
 */
using GameDataXcelObj;
using PseudoRandom;
using System;
using System.Collections.Generic;
using UnityEngine;
using Custom;
/// <summary>
/// ブロック管理クラス
/// </summary>
public class DropPieceMgr : SingletonMonoBehaviour<DropPieceMgr>
{
    /// <summary>
    /// 色数
    /// </summary>
    public const int BlockColor_ColorAllMax = 8;
    /// <summary>
    /// Seven colours without Cat; BlockColor_ColorAllMax above also counts Cat, matching the eight
    /// enum entries from Candy to Cat.
    /// </summary>
    public const int BlockColor_ColorMax = 7;
    /// <summary>
    /// ドロップブロック自体の色
    /// </summary>
    public enum BlockColor
    {
        /// <summary>
        /// なし
        /// </summary>
        None = -1,
        /// <summary>
        /// キャンディ
        /// </summary>
        Candy,
        /// <summary>
        /// クッキー
        /// </summary>
        Cookie,
        /// <summary>
        /// ゼリー
        /// </summary>
        Jelly,
        /// <summary>
        /// マカロン
        /// </summary>
        Macron,
        /// <summary>
        /// ロールケーキ
        /// </summary>
        Rollcake,
        /// <summary>
        /// カヌレ
        /// </summary>
        Kanure,
        /// <summary>
        /// マシュマロ
        /// </summary>
        Marsh,
        /// <summary>
        /// 猫
        /// </summary>
        Cat,
    }
    /// <summary>
    /// ドロップブロックの挙動色
    /// </summary>
    public enum BlockState
    {
        /// <summary>
        /// なし
        /// </summary>
        None = -1,
        /// <summary>
        /// 蓋付き
        /// </summary>
        Lidblock,
        /// <summary>
        /// びん
        /// </summary>
        Bottleblock,
        /// <summary>
        /// ふつう
        /// </summary>
        Block,
        /// <summary>
        /// 最大
        /// </summary>
        MAX,
        /// <summary>
        ///  アニメーションブロック
        /// </summary>
        AnimeBlock = MAX,
    }
    /// <summary>
    /// ドロップブロック自体のassetbundle
    /// </summary>
    List<List<Sprite>> piece_sprite_list;
    /// <summary>
    /// Same [state][colour] layout as piece_sprite_list, filled with the co_-prefixed sprites and
    /// used when StageMgr reports cotton selected for the side.
    /// </summary>
    List<List<Sprite>> co_piece_sprite_list;
    // 落ちてくるブロック
    GameObject dropObjPrefab;
    /// <summary>
    /// ドロップブロックアニメーションシート
    /// </summary>
    [SerializeField, Disable] DropObjAnimeSheet block_anime_data;
    /// <summary>
    /// Animation frames keyed by base name plus frame number, e.g. base "x" with three frames gives
    /// x0, x1 and x2; the sprite bank lookup is lowercased but the key keeps the sheet's case.
    /// </summary>
    Dictionary<string, Sprite> block_anime_dic;
    /// <summary>
    /// Same keys as block_anime_dic; each value is the co_ variant when the bank has one, otherwise
    /// the normal frame, so cotton lookups fall back without a second search.
    /// </summary>
    Dictionary<string, Sprite> co_block_anime_dic;

    /// <summary>
    /// 落下マス数
    /// </summary>
    static readonly int SPOT_TYPE_MAX = 4;
    /// <summary>
    /// 各マスの落下フラグ
    /// </summary>
    static readonly bool[,] SPOT_POS_TYPE = new bool[,]
    {
        {true ,true ,true ,false },
        {true ,true ,false ,true  },
        {true ,false ,true ,true  },
        {false ,true ,true ,true  }
    };

    /// <summary>
    /// 各マスの座標
    /// </summary>
    static readonly Vector2[] SPOT_POS = new Vector2[]
    {
        // 左上
        new Vector2(-40 ,40),
        // 右上
        new Vector2(40 ,40),
        // 左下
        new Vector2(-40 ,-40),
        // 右下
        new Vector2(40 ,-40)
    };

    /// <summary>
    /// Arrival data shared by every character and side in Tokoton mode; InitTokotonArrivalData
    /// replaces it, and TokotonArrivalLevelUp swaps its array as turns pass.
    /// </summary>
    static private GameDataXcelObj.BlockArrivalData dbg_all_arrival_data = new GameDataXcelObj.BlockArrivalData();

    /// <summary>
    /// ブロックデータ
    /// </summary>
    [SerializeField, Disable]
    BlockArrivalSheet block_arrival_data;

    /// <summary>
    /// Tokoton selects the shared arrival data in GetArrivalData and the Tokoton table in
    /// GetBlockStateArrivalData; any other mode uses the per-character sheet and the stint table.
    /// </summary>
    [SerializeField, Disable]
    StageMgr.ePlayMode _drop_table_mode;

    //予約出現シート
    const int RASEVATION_MAX_NUM = 2;
    /// <summary>
    /// One queue per side, index 0 for player one and 1 for player two, created by
    /// InitRasevationData.
    /// </summary>
    [SerializeField, Disable]
    ReservationDataList[] chara_raservation;
    static private bool dbg_enable_disp_flag = false;
    static private int dbg_select_stint_index = 0;
    static private int dbg_select_stint_data_index = 0;
    static private int dbg_enable_color_flag = (1 << 0) | (1 << 1);

    public ReservationDataList GetReserveationData(int side)
    {
        return chara_raservation[side];
    }

    /// <summary>
    /// ドロップテーブル予約シート
    /// </summary>
    [Serializable]
    public class ReservationDataList
    {
        /// <summary>
        /// 選択キャラのindex
        /// </summary>
        public int chara_idx;
        /// <summary>
        /// プレイヤーサイド
        /// </summary>
        public int side_idx;

        /// <summary>
        /// ドロップテーブルのターン
        /// </summary>
        public int turn_num;
        /// <summary>
        /// ターン総数
        /// </summary>
        public int all_turn_num;
        /// <summary>
        ///ドロップテーブル予約ブロックリスト
        /// </summary>
        public List<RasevationDataOne> reservation_list;
        /// <summary>
        /// Starts with no queued turns and both counters at zero; SetDropGroupRasevationData then
        /// fills the list.
        /// </summary>
        public ReservationDataList(int chara_idx, int side_idx)
        {
            this.chara_idx = chara_idx;
            this.side_idx = side_idx;

            this.turn_num = 0;
            this.all_turn_num = 0;

            this.reservation_list = new List<RasevationDataOne>();
        }
    }
    /// <summary>
    /// ドロップテーブル予約シート１ターン
    /// </summary>
    [Serializable]
    public class RasevationDataOne
    {
        /// <summary>
        /// 下何マスを 落とすか
        /// </summary>
        public int spot_type;
        /// <summary>
        /// マスごとの情報
        /// </summary>
        public int[] block_color_array;
        public int[] block_state_array;
        public RasevationDataOne()
        {
            // -1 in both arrays marks a cell that the spot pattern leaves empty;
            // SetDropGroupRasevationDataOne overwrites only the three filled cells.
            block_color_array = new int[] { -1, -1, -1, -1 };
            block_state_array = new int[] { -1, -1, -1, -1 };
        }
        /// <summary>
        /// Builds a debug label such as "0:Candy:Block1:Cookie:Lidblock" for the filled cells,
        /// skipping negative entries, and wraps it in a Unity rich-text yellow tag.
        /// </summary>
        public string tostring()
        {
            string retval = "";
            for (int i = 0; i < SPOT_POS.Length; i++)
            {
                if (block_color_array[i] >= 0)
                {
                    var type = (BlockColor)block_color_array[i];
                    retval += string.Format("{0}:{1}", i, type.ToString());
                }
                if (block_state_array[i] >= 0)
                {
                    var type = (BlockState)block_state_array[i];
                    retval += ":" + type.ToString();
                }
            }
            return "<color=yellow>" + retval + "</color>";
        }
    }
    /// <summary>
    /// With side_onry set, only that side's queue is rebuilt, keeping its existing character and
    /// ignoring both select_chara arguments, so the array must already exist; with the default -1,
    /// both queues are recreated and each is filled with two turns.
    /// </summary>
    public void InitRasevationData(int select_chara_p1, int select_chara_p2, int side_onry = -1)
    {
        if (side_onry != -1)
        {
            int p = chara_raservation[side_onry].chara_idx;
            chara_raservation[side_onry] = new ReservationDataList(p, side_onry);
            SetDropGroupRasevationData(chara_raservation[side_onry]);
            return;
        }

        chara_raservation = new ReservationDataList[RASEVATION_MAX_NUM];
        chara_raservation[0] = new ReservationDataList(select_chara_p1, 0);
        chara_raservation[1] = new ReservationDataList(select_chara_p2, 1);

        //ドロップ物決める
        SetDropGroupRasevationData(chara_raservation[0]);
        SetDropGroupRasevationData(chara_raservation[1]);
    }
    public int GetDropTurnNum(int side)
    {
        return chara_raservation[side].turn_num;
    }

    /// <summary>
    /// Returns the row of the first entry whose turn_num is at least the given turn; rows rise in
    /// turn order, so turn 25 passes 10 and 20 and stops at 30, giving {1, 2, 3}, while a turn past
    /// 90 falls through to the last row, {1, 0, 0}. InitStingArrivalData must have run first.
    /// </summary>
    int[] GetBlockStateArrivalData(int turn_num)
    {
        //ドロップブロック出現情報
        StintArrivalBlockStateData[] blockStateData = stintArrivalBlockStateData;
        if (_drop_table_mode == StageMgr.ePlayMode.Tokoton)
        {
            blockStateData = tokotonArrivalBlockStateData;
        }
        for (int i = 0; i < blockStateData.Length; i++)
        {
            var data = blockStateData[i];
            if (turn_num <= data.turn_num)
            {
                return data.block_state_probability;
            }
        }
        return blockStateData[blockStateData.Length - 1].block_state_probability;
    }

    /// <summary>
    /// ドロップテーブル予約シート１ターンをセット Side毎
    /// </summary>
    /// <param name="side_idx"></param>
    /// <returns></returns>
    RasevationDataOne SetDropGroupRasevationDataOne(int turn_num, int chara_idx, int side_idx)
    {
        // The side's generator draws the spot pattern first, then each filled cell's colour and
        // state in that fixed order, so reordering the draws changes the pieces that follow for
        // that side.
        var rng = MersenneTwister.GetSideInstanse((MersenneTwister.eIndex)side_idx);

        //ドロップテーブル予約内容１ターン作る
        RasevationDataOne retval = new RasevationDataOne();
        int pick_spot_type = rng.genrand_N(SPOT_TYPE_MAX);

        retval.spot_type = pick_spot_type;
        for (int i = 0; i < SPOT_POS.Length; i++)
        {
            // Cells whose pattern flag is false keep the -1 set by the constructor.
            if (SPOT_POS_TYPE[pick_spot_type, i] == false)
            {
                continue;
            }
            // The colour comes from the character's arrival array, or from the shared Tokoton
            // array in that mode, and the state comes from the row for this turn.
            retval.block_color_array[i] = RandomPick.Pick(GetArrivalData(chara_idx, side_idx).arrival_val_array, rng);
            retval.block_state_array[i] = RandomPick.Pick(GetBlockStateArrivalData(turn_num), rng);
        }
        return retval;
    }

    public void SetDropGroupRasevationData(DropPieceMgr.ReservationDataList dest_data, bool skip_all_turn_add = false)
    {
        // Tops the queue up to two turns; when two are already queued, nothing is generated.
        // turn_num rises with every generated turn, so it runs ahead of the turn being played by
        // the queue length, and all_turn_num rises too unless skip_all_turn_add is set.
        int endnum = 2 - dest_data.reservation_list.Count;
        for (int i = 0; i < endnum; i++)
        {
            var until_data = SetDropGroupRasevationDataOne(dest_data.turn_num, dest_data.chara_idx, dest_data.side_idx);
            dest_data.reservation_list.Add(until_data);
            dest_data.turn_num++;
            if (!skip_all_turn_add)
            {
                dest_data.all_turn_num++;
            }

        }
    }

    /// <summary>
    /// ドロップブロックアニメシート
    /// </summary>
    /// <param name="anime_type"></param>
    /// <returns></returns>
    public List<DropObjAnimeData> GetBlockAnimeData(DropObjAnimeSheet.ANIME_TYPE anime_type, BlockColor bcolor, BlockState bstate)
    {
        // Matches on anime_type and on the colour name compared case-insensitively, e.g.
        // BlockColor.Cat matches a block_type of "Cat" or "cat"; an empty list comes back when no
        // row fits.
        string block_type_string_state = bcolor.ToString().ToLower(); ;

        List<DropObjAnimeData> retval = new List<DropObjAnimeData>();
        foreach (var block_anime_source in block_anime_data.data_list)
        {
            if (block_anime_source.anime_type == (int)anime_type &&
                block_anime_source.block_type.ToLower() == block_type_string_state)
            {
                retval.Add(block_anime_source);
            }
        }
        return retval;
    }
    /// <summary>
    /// Keys carry no co_ prefix in either dictionary; a name missing from the chosen dictionary
    /// returns null.
    /// </summary>
    public Sprite GetBlockAnimeFrameSprite(string file_name, bool is_cotton)
    {
        if (is_cotton)
        {
            if (co_block_anime_dic.ContainsKey(file_name))
            {
                return co_block_anime_dic[file_name];
            }
            return null;
        }
        if (block_anime_dic.ContainsKey(file_name))
        {
            return block_anime_dic[file_name];
        }
        return null;
    }

    /// <summary>
    /// ドロップ時の出現テーブル初期化データ
    /// </summary>
    [Serializable]
    public class StintArrivalBlockStateData
    {
        /// <summary>
        /// 切り替わり時のターン数
        /// </summary>
        public int turn_num;

        // 出現情報
        public int[] block_state_probability;

        public StintArrivalBlockStateData(int init_turn_num)
        {
            turn_num = init_turn_num;
            // Default row before SetData: only index 0 is non-zero.
            block_state_probability = new int[] { 1, 0, 0 };
        }
        public void SetData(int turn, int[] blocks)
        {
            this.turn_num = turn;
            this.block_state_probability = blocks;
        }
    }
    /// <summary>
    /// Both tables are static, so they are built once and shared by all instances; each row's
    /// turn_num is an upper bound, searched in order by GetBlockStateArrivalData.
    /// </summary>
    static private StintArrivalBlockStateData[] stintArrivalBlockStateData = null;
    static private StintArrivalBlockStateData[] tokotonArrivalBlockStateData = null;
    static public void InitStingArrivalData(bool force_init = false)
    {
        // Without force_init, the tables are built only on the first call; force_init rebuilds
        // both.
        if( !force_init )
        {
            if( stintArrivalBlockStateData != null)
            {
                return;
            }
        }

        // STINT_ARRIVAL_DATA_MAX (10) sets both the row count and the first row's turn bound, and
        // the SetData calls below replace every i * 10 bound the constructor sets.
        stintArrivalBlockStateData = new StintArrivalBlockStateData[STINT_ARRIVAL_DATA_MAX];
        tokotonArrivalBlockStateData = new StintArrivalBlockStateData[STINT_ARRIVAL_DATA_MAX];
        for (int i = 0; i < stintArrivalBlockStateData.Length; i++)
        {
            stintArrivalBlockStateData[i] = new StintArrivalBlockStateData(
                i * STINT_ARRIVAL_DATA_MAX);

            tokotonArrivalBlockStateData[i] = new StintArrivalBlockStateData(
                i * STINT_ARRIVAL_DATA_MAX);
        }
        stintArrivalBlockStateData[0].SetData(STINT_ARRIVAL_DATA_MAX, new int[] { 0, 1, 3 });
        stintArrivalBlockStateData[1].SetData(20, new int[] { 0, 2, 3 });
        stintArrivalBlockStateData[2].SetData(30, new int[] { 1, 2, 3 });
        stintArrivalBlockStateData[3].SetData(35, new int[] { 0, 0, 1 });
        stintArrivalBlockStateData[4].SetData(40, new int[] { 1, 1, 3 });
        stintArrivalBlockStateData[5].SetData(50, new int[] { 1, 1, 2 });
        stintArrivalBlockStateData[6].SetData(60, new int[] { 1, 1, 2 });
        stintArrivalBlockStateData[7].SetData(70, new int[] { 1, 0, 2 });
        stintArrivalBlockStateData[8].SetData(80, new int[] { 1, 0, 1 });
        stintArrivalBlockStateData[9].SetData(90, new int[] { 1, 0, 0 });

        // The Tokoton table holds the same rows as the stint table.
        tokotonArrivalBlockStateData[0].SetData(STINT_ARRIVAL_DATA_MAX, new int[] { 0, 1, 3 });
        tokotonArrivalBlockStateData[1].SetData(20, new int[] { 0, 2, 3 });
        tokotonArrivalBlockStateData[2].SetData(30, new int[] { 1, 2, 3 });
        tokotonArrivalBlockStateData[3].SetData(35, new int[] { 0, 0, 1 });
        tokotonArrivalBlockStateData[4].SetData(40, new int[] { 1, 1, 3 });
        tokotonArrivalBlockStateData[5].SetData(50, new int[] { 1, 1, 2 });
        tokotonArrivalBlockStateData[6].SetData(60, new int[] { 1, 1, 2 });
        tokotonArrivalBlockStateData[7].SetData(70, new int[] { 1, 0, 2 });
        tokotonArrivalBlockStateData[8].SetData(80, new int[] { 1, 0, 1 });
        tokotonArrivalBlockStateData[9].SetData(90, new int[] { 1, 0, 0 });
    }

    /// <summary>
    /// Tokoton starts with non-zero entries at indices 0, 1, 2 and 4, that is Candy, Cookie, Jelly
    /// and Rollcake.
    /// </summary>
    public void InitTokotonArrivalData()
    {
        dbg_all_arrival_data = new GameDataXcelObj.BlockArrivalData();
        dbg_all_arrival_data.arrival_val_array = new int[] { 1, 1, 1, 0, 1, 0, 0 };
    }

    /// <summary>
    /// Integer division happens before FloorToInt, so turn 200 gives 200 / 90 = 2, plus 4 is 6,
    /// which enables the first six colours; turns 90 to 179 give case 5 with five colours, turns
    /// below 90 give case 4 with the starting four, and every other value falls to the default
    /// with all seven. Each call replaces the array.
    /// </summary>
    public void TokotonArrivalLevelUp(int turn_num)
    {
        switch (Mathf.FloorToInt(turn_num / Board.TOKOTON_COLOR_UP_TURN_NUM) + 4)
        {
            case 4: dbg_all_arrival_data.arrival_val_array = new int[] { 1, 1, 1, 0, 1, 0, 0 }; break;
            case 5: dbg_all_arrival_data.arrival_val_array = new int[] { 1, 1, 1, 1, 1, 0, 0 }; break;
            case 6: dbg_all_arrival_data.arrival_val_array = new int[] { 1, 1, 1, 1, 1, 1, 0 }; break;
            default: dbg_all_arrival_data.arrival_val_array = new int[] { 1, 1, 1, 1, 1, 1, 1 }; break;
        }
    }

    public const int STINT_ARRIVAL_DATA_MAX = 10;

    public void SetDropPiceTableMode(StageMgr.ePlayMode table_mode)
    {
        this._drop_table_mode = table_mode;
    }
    /// <summary>
    /// データのみロードする
    /// スペシャリストのドロップテーブル確認用
    /// </summary>
    public void LoadArrivalBlockDataOnry()
    {
        // Fills only block_arrival_data and leaves the sprites, animation data and reservation
        // queues untouched.
        string data_string = SingletonMonoBehaviour<JsonFileMgr>.Instance.GetJsonString("block_arrival");
        block_arrival_data = JsonUtility.FromJson<BlockArrivalSheet>(data_string);
    }
    /// <summary>
    /// Order matters: the static state tables and block_arrival_data must exist before
    /// InitRasevationData, because filling the queues draws colours from the arrival sheet and
    /// states from the turn table.
    /// </summary>
    public void Init(GameObject dropObjPrefab, int select_chara_p1, int select_chara_p2)
    {
        // ドロップ時の色の出現可能性
        InitStingArrivalData();    // 固定データ
        // ドロップ時の色の出現可能性 : キャラクラス管理
        string data_string = SingletonMonoBehaviour<JsonFileMgr>.Instance.GetJsonString("block_arrival");
        block_arrival_data = JsonUtility.FromJson<BlockArrivalSheet>(data_string);
        //予約シート初期化        
        InitRasevationData(select_chara_p1, select_chara_p2);

        //ブロックアーミューションデータ取得
        string anime_json = SingletonMonoBehaviour<JsonFileMgr>.Instance.GetJsonString("block_anime");
        block_anime_data = JsonUtility.FromJson<DropObjAnimeSheet>(anime_json);

        //ブロックアニメーションロード
        block_anime_dic = new Dictionary<string, Sprite>();
        co_block_anime_dic = new Dictionary<string, Sprite>();
        // A frame name that is already present makes Dictionary.Add throw, so base name plus frame
        // number must be unique across the sheet.
        foreach (var anime_data in block_anime_data.data_list)
        {
            int anime_ptn_num = anime_data.anime_ptn_num;
            for (int i = 0; i < anime_ptn_num; i++)
            {
                string spr_name = string.Format("{0}{1}", anime_data.img_file_base_name, i);
                Sprite ss = SpriteBankMgr.Instance.GetSprite(GameDefine.eBank.Game, spr_name.ToLower());
                block_anime_dic.Add(spr_name, ss);

                string cotton_spr_name = "co_" + spr_name;
                Sprite cottonSprite = SpriteBankMgr.Instance.GetSprite(GameDefine.eBank.Game, cotton_spr_name.ToLower());
                if (cottonSprite == null)
                {
                    co_block_anime_dic.Add(spr_name, ss);
                }
                else
                {
                    co_block_anime_dic.Add(spr_name, cottonSprite);
                }
            }
        }

        // 落ちてくるブロック
        this.dropObjPrefab = dropObjPrefab;

        piece_sprite_list = new List<List<Sprite>>();
        co_piece_sprite_list = new List<List<Sprite>>();

        // ドロップブロックの画像をセット
        piece_sprite_list.Clear();
        co_piece_sprite_list.Clear();
        // The outer index follows BlockState: Lidblock 0, Bottleblock 1, Block 2. None and MAX,
        // whose value AnimeBlock shares, are skipped, so only these three lists exist.
        foreach (BlockState state in Enum.GetValues(typeof(BlockState)))
        {
            if (state == BlockState.None || state == BlockState.MAX)
            {
                continue;
            }
            List<Sprite> state_list = new List<Sprite>();
            List<Sprite> cotton_state_list = new List<Sprite>();
            // The inner index follows BlockColor 0 to 7, so list[state][colour] matches the enum
            // casts used by GetSprite and SetPiece.
            foreach (BlockColor color in Enum.GetValues(typeof(BlockColor)))
            {
                if (color == BlockColor.None)
                {
                    continue;
                }
                // Cat has no lid or bottle sprite; a null keeps its slot so that later colours
                // stay aligned with their indices.
                if (color == BlockColor.Cat)
                {
                    if (state == BlockState.Lidblock || state == BlockState.Bottleblock)
                    {
                        state_list.Add(null);
                        cotton_state_list.Add(null);
                        continue;
                    }
                }
                // e.g. Block with Candy gives "game_Block_Candy", looked up as "game_block_candy",
                // and the cotton list uses "co_game_block_candy".
                string name = "game_" + state.ToString() + "_" + color.ToString();
                Sprite sp = SpriteBankMgr.Instance.GetSprite(GameDefine.eBank.Game, name.ToLower());
                //スプライト追加
                state_list.Add(sp);
                // Cat reuses its normal sprite in the cotton list.
                if (color == BlockColor.Cat)
                {
                    cotton_state_list.Add(sp);
                }
                else
                {
                    name = "co_" + name;
                    Sprite cotton_face_sp = SpriteBankMgr.Instance.GetSprite(GameDefine.eBank.Game, name.ToLower());
                    cotton_state_list.Add(cotton_face_sp);
                }
            }
            //リストに追加
            piece_sprite_list.Add(state_list);
            co_piece_sprite_list.Add(cotton_state_list);
        }
    }

    /// <summary>
    /// Character indices are 1-based against data_list, so character 1 reads row 0. An index
    /// outside the list is logged before the lookup below, index 9 takes per-side data from
    /// StageMgr instead of the sheet, and Tokoton mode returns the shared data for every character.
    /// </summary>
    public GameDataXcelObj.BlockArrivalData GetArrivalData(int chara_index, int side)
    {
        if (_drop_table_mode == StageMgr.ePlayMode.Tokoton)
        {
            return dbg_all_arrival_data;
        }
        BlockArrivalData data = null;
        var idx = chara_index - 1;
        if (idx < 0 || idx >= block_arrival_data.data_list.Count)
        {
            Apm3Debug.AddLog(string.Format("範囲オーバー:{0}", chara_index));
        }
        if (chara_index == Board.COTTON_CHARA_IDX)
        {
            data = SingletonMonoBehaviour<StageMgr>.Instance.GetCottonColorArrivalData(side);
        }
        else
        {
            data = block_arrival_data.data_list[chara_index - 1];
        }

        return data;
    }

    /// <summary>
    /// ドロップ出現テーブルの場所
    /// この関数は、本番走行や時にやりドロップ物+エフェクト　でしか使えない
    /// セットしてある場所がそれぞれ違う
    /// </summary>
    RasevationDataOne GetDropGroupRaservationData(int side_index)
    {
        //次の分を取り出し
        var data = chara_raservation[side_index].reservation_list.shift();

        //1ターン前の事前ドロップ物を消化したので、もう一度積む
        SetDropGroupRasevationData(chara_raservation[side_index]);
        // By the time data is returned, the queue has been refilled and again holds two upcoming
        // turns.
        return data;
    }

    /// <summary>
    /// ML Agent専用：ランダムなドロップリストを返す
    /// </summary>
    RasevationDataOne GetMLAgentRasevationDataOne(int color_data_idx, int color_flag, int block_flag)
    {
        // Draws from UnityEngine.Random instead of the side generator, so these pieces do not
        // consume the side's reservation sequence; Random.Range with int bounds excludes the
        // maximum, so the pattern is 0 to 3.
        var ret = new RasevationDataOne();

        //ドロップテーブル予約内容１ターン作る
        ret.spot_type = UnityEngine.Random.Range(0, SPOT_TYPE_MAX);

        // Colour data always comes from side 0 for the given character.
        var block_state_arrival_data = GetArrivalData(color_data_idx, 0);
        for (int i = 0; i < SPOT_POS.Length; i++)
        {
            if (SPOT_POS_TYPE[ret.spot_type, i] == false)
            {
                continue;
            }
            // c_f selects the c_f-th non-zero entry below: with {1, 1, 1, 0, 1, 0, 0} and c_f 3,
            // the non-zero indices are 0, 1, 2 and 4, so colour 4 is chosen; a c_f at or past the
            // count of non-zero entries leaves the colour at -1.
            int c_f = UnityEngine.Random.Range(0, color_flag);
            int b_f = UnityEngine.Random.Range(0, 3);
            // block_flag 0, 1 or 2 forces that state; any other value keeps the random state from
            // 0 to 2.
            switch (block_flag)
            {
                case 2: b_f = 2; break;
                case 1: b_f = 1; break;
                case 0: b_f = 0; break;
            }

            int cnt = 0;
            for (int el = 0; el < block_state_arrival_data.arrival_val_array.Length; el++)
            {
                if (block_state_arrival_data.arrival_val_array[el] != 0)
                {
                    if (cnt == c_f)
                    {
                        ret.block_color_array[i] = el;
                        break;
                    }
                    cnt++;
                }
            }
            ret.block_state_array[i] = b_f;
        }

        return ret;
    }
    /// <summary>
    /// An empty cell still gets an object, with state -1, colour 0 and no sprites; a filled cell
    /// receives all three state sprites of its colour, e.g. colour 7 (Cat) passes null, null and
    /// the plain Cat sprite.
    /// </summary>
    public void SetPiece(bool cotton_board, DropObj dest_obj, int color = 0, int state = -1, bool valid_spot_flag = false)
    {
        if (valid_spot_flag == false)
        {
            state = -1;
            color = 0;
        }

        if (cotton_board)
        {
            dest_obj.SetColor(
                (BlockColor)color,
                (BlockState)state,
                (valid_spot_flag == false) ? null : co_piece_sprite_list[0][color],
                (valid_spot_flag == false) ? null : co_piece_sprite_list[1][color],
                (valid_spot_flag == false) ? null : co_piece_sprite_list[2][color]);

        }
        else
        {
            dest_obj.SetColor(
                (BlockColor)color,
                (BlockState)state,
                (valid_spot_flag == false) ? null : piece_sprite_list[0][color],
                (valid_spot_flag == false) ? null : piece_sprite_list[1][color],
                (valid_spot_flag == false) ? null : piece_sprite_list[2][color]);
        }
    }

    // 色のついているブロックプレハブを取得 -   override -
    public Sprite GetSprite(bool cotton_board, BlockColor color, BlockState state)
    {
        // Only states 0 to 2 have sprite lists; None in either argument returns null.
        if (state == BlockState.None || color == BlockColor.None)
        {
            return null;
        }
        if (cotton_board)
        {
            return co_piece_sprite_list[(int)state][(int)color];
        }
        return piece_sprite_list[(int)state][(int)color];
    }

    public void CleanUpChild(DropGroup dest_group)
    {
        // GetComponentsInChildren also returns a DropObj on the group object itself and skips
        // inactive children by default.
        var children = dest_group.transform.GetComponentsInChildren<DropObj>();
        for (int i = 0; i < children.Length; i++)
        {
            children[i].DestroySelf();
        }
    }
    /// <summary>
    /// SetParent with worldPositionStays false keeps the prefab's local transform, then the cell is
    /// placed 40 units from the group centre on each axis according to its spot index.
    /// </summary>
    DropObj CreateDropObjOne(int idx, Transform parent, bool is_cotton)
    {
        // プレハブからオブジェクトを生成
        GameObject obj = Instantiate(dropObjPrefab, Vector3.zero, Quaternion.identity);

        obj.name = "DropObj";

        obj.transform.SetParent(parent, false);
        obj.transform.localPosition = SPOT_POS[idx];

        obj.GetComponent<DropObj>().SetCottonFlag(is_cotton);

        return obj.GetComponent<DropObj>();
    }

    /// <summary>
    ///  ドロップ物グループセット (出現予約表を使う or src_groupからドロップ物グループを読み込むかで作り方が変わる)
    /// </summary>
    /// <param name="side_index">プレイヤー番号"0,1"</param>
    /// <param name="dest_group">作るドロップ物</param>
    /// <param name="src_group">読み込むドロップ物(デバッグドロップゲームシーン用)</param>
    public void SetDropGroup(int side_index, DropGroup dest_group, DropGroup src_group, int color_flag, int block_flag)
    {
        // Cotton selection is read per side and passed to both object creation and sprite choice,
        // so the two agree.
        bool cottomflag = SingletonMonoBehaviour<StageMgr>.instance.IsSelectCotton((StageMgr.Side)side_index);

        {//消し
            CleanUpChild(dest_group);

            // With no source group, the next queued turn is consumed, which also queues a new one;
            // all four cells are created, and spot_flag records which ones the pattern fills.
            if (src_group == null)
            {
                var reservation_one_data = GetDropGroupRaservationData(side_index);

                //ターン毎に作れるようにキャラのタイプも入れてある
                int pick = reservation_one_data.spot_type;
                for (int spot_idx = 0; spot_idx < SPOT_TYPE_MAX; spot_idx++)
                {
                    //ドロップオブジェクト作る
                    dest_group.drop_obj_list[spot_idx] = CreateDropObjOne(spot_idx, dest_group.transform, cottomflag);
                    var dest_obj = dest_group.drop_obj_list[spot_idx];

                    SetPiece(cottomflag, dest_obj, reservation_one_data.block_color_array[spot_idx], reservation_one_data.block_state_array[spot_idx], SPOT_POS_TYPE[pick, spot_idx]);
                    dest_group.spot_flag[spot_idx] = SPOT_POS_TYPE[pick, spot_idx];
                }
                return;
            }
            else
            {
                // Copying a source builds new objects, taking colour, state and spot flag from the
                // matching source cell.
                for (int spot_idx = 0; spot_idx < SPOT_TYPE_MAX; spot_idx++)
                {
                    //ドロップオブジェクト作る
                    dest_group.drop_obj_list[spot_idx] = CreateDropObjOne(spot_idx, dest_group.transform, cottomflag);
                    var dest_obj = dest_group.drop_obj_list[spot_idx];

                    var src_obj = src_group.drop_obj_list[spot_idx];
                    SetPiece(cottomflag, dest_obj, ((int)src_obj.BlockColor), ((int)src_obj.BlockState), src_group.spot_flag[spot_idx]);
                    dest_group.spot_flag[spot_idx] = src_group.spot_flag[spot_idx];

                    //for dbg
                    AlwaygUpObj xxx = dest_obj.GetComponent<AlwaygUpObj>();
                    // Enables AlwaygUpObj on copied cells when the prefab carries one.
                    if (xxx != null)
                    {
                        xxx.enabled = true;
                    }
                }
                return;
            }
        }
    }

    /// <summary>
    /// ドロップブロックパラメータを設定する
    /// AI用だし何も処理うつ必要なし
    /// </summary>
    public void SetDropGroupMlParam(int chara_id, DropGroup dest_group, int[] drop_value_data)
    {
    }
}
