/*
 * Keeps a two-player falling-block board as one 14-by-14 grid of cell states, where index = row *
 * 14 + column, rows run from 0 at the top to 13 at the floor, and columns 0–6 belong to side 0 and
 * 7–13 to side 1. Each frame UpdateSelf reads pad or CPU input per side, steps that side's
 * BoardOne, decides which side may update while the centre wall is open, detects game over and
 * then ticks every visual object. Public phase methods cover landing, breaking, erasing, falling,
 * animating and obstruction, and each runs over one side's cells. While the centre is open,
 * GetSideIndex turns a side into 2, and these methods then work on the whole grid. Init must run
 * before InitBoardCell, because cell creation uses the drop prefab stored by Init.
 */
using Spine.Unity;
using DG.Tweening;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Custom;
using Unity.MLAgents;
using Unity.Barracuda;

public class PuzzleBoard : MonoBehaviour
{
    public bool bizi_loop = false;

    /// <summary>
    /// Counts UpdateSelf frames that run to the end; it is static, so every board shares it, and
    /// frames that return early for a wall opening or game over do not advance it.
    /// </summary>
    public static long frame_count = 0;

    /// <summary>
    /// Takes a side and a message but does nothing, so calls such as the one in ApplyDistub have no
    /// effect.
    /// </summary>
    public static void DebugLog( int side, string mes )
    {
    }

    private const string P1_Color = "#ff69b4";
    private const string P2_Color = "#7fffd4";
    private const string ALL_Color = "#ffd700";

    

    /// <summary>
    /// One BoardOne per side, index 0 for the left and 1 for the right; DestroySelf replaces it
    /// with an empty array.
    /// </summary>
    [SerializeField, Custom.Disable]
    protected BoardOne[] board_ones = new BoardOne[ 2 ];
    /// <summary>
    /// Per-side cell objects in creation order, with index = row * 7 + column within the side, as
    /// built by InitSideCell; InitBoardCell maps them into the full 14-wide grid.
    /// </summary>
    List<BoardCellObj>[] _side_cell_obj_list = new List<BoardCellObj>[ 2 ];
    /// <summary>
    /// Per-side permission passed into BoardOne.UpdateSelf; UpdateSelf clears one entry while the
    /// centre is open so that only one side advances, and sets both back to true when it is closed.
    /// </summary>
    [SerializeField, Custom.Disable, Tooltip( "盤面の更新可能フラグ" )]
    protected bool[] enable_update_boardone = new bool[] { true, true };

    public BoardOne GetBoardOne( int side )
    {
        return board_ones[ side ];
    }

    /// <summary>
    /// Returns the owned grid, not the reference array that GetCellState reads through.
    /// </summary>
    public CellStateData[] AllCellStateList
    {
        get { return _all_cell_state_list; }
    }

    public bool EnableAllSpace
    {
        get { return enable_all_space; }
        set { enable_all_space = value; }
    }

    public bool skip_dbg_gui = false;

    GameObject _dropObjPrefab;
    GameObject _landingObjPrefab;

    /// <summary>
    /// CPU controllers for both sides, created in Init whether or not the side is human; UpdateSelf
    /// only asks a side's CPU for input when that side has no pad player.
    /// </summary>
    [SerializeField, Custom.Disable]
    protected PuzzleCpu[] _puzzleCpu;

    [SerializeField, Custom.Disable]
    protected CenterWall _centerWall;

    /// <summary>
    /// True while the centre wall is open; it makes GetSideIndex return 2 and is passed to the
    /// left/right neighbour lookups used by breaking and erasing.
    /// </summary>
    [SerializeField, Custom.Disable]
    protected bool enable_all_space = false;

    /// <summary>
    /// Erase candidates per side index as returned by GetSideIndex, so slot 2 serves the whole grid
    /// while the centre is open; OnEraseCheck clears and refills its slot on each call.
    /// </summary>
    [SerializeField, Custom.Disable]
    private List< CellStateData >[] erase_tmp_liset = new List< CellStateData >[3];
    /// <summary>
    /// Same-colour group data per side; OnEraseCheck clears the slot of the caller's raw side (0 or
    /// 1), not the GetSideIndex result.
    /// </summary>
    private SomeColorData[] depry_some_color_list = new SomeColorData[3];

    //盤面状態データ
    [SerializeField, Custom.Disable]
    protected CellStateData[] _all_cell_state_list;

    //ここで参照してるデータは外部データ
    [SerializeField, Custom.Disable]
    protected BoardCellObj[] _all_cell_obj_list;
    //何かしらの動作を止めるために参照している、外部データを参照したポインタデータ
    [SerializeField, Custom.Disable]
    protected CellStateData[] _ref_all_cell_state_list;

    /// <summary>
    /// One landing effect object per grid cell, parallel to _all_cell_obj_list and indexed the same
    /// way; DestroySelf walks both arrays with one index.
    /// </summary>
    [SerializeField, Custom.Disable, Tooltip( "着地エフェクト用オブジェクト配列" )]
    private LandingCellObj[] _all_landing_cell_obj_list;

    /// <summary>
    /// Reads through _ref_all_cell_state_list, not the owned grid, so every grid method below sees
    /// whichever array was last passed to SetAllCellStateListRef.
    /// </summary>
    public CellStateData GetCellState( int idx )
    {
        return _ref_all_cell_state_list[ idx ];
    }


    /// <summary>
    /// Bounds the loop in AllCellStateAction; it is 0 before InitBoardCell and after DestroySelf,
    /// and the loop then visits nothing.
    /// </summary>
    public int AllCellStateNum
    {
        get
        {
            if ( _ref_all_cell_state_list == null )
            {
                return 0;
            }
            return _ref_all_cell_state_list.Length;
        }
    }

    /// <summary>
    /// Repoints every GetCellState read; InitBoardCell points it at the owned grid, and UpdateSelf
    /// points it back there after each CPU step.
    /// </summary>
    public void SetAllCellStateListRef( CellStateData[] src_all_cell_state_list )
    {
        _ref_all_cell_state_list = src_all_cell_state_list;
    }

    /// <param name="idx"></param>
    private void SetDeproyCellState( int idx, DropObj _dobj )
    {
        // Copies the landed drop object's colour and state into the cell and flags it as newly
        // dropped; OnCheckBreak with FallType.None looks for that flag, and CycleRefresh clears
        // it.
        CellStateData cinfo = GetCellState( idx );
        cinfo.SetDropObjState( _dobj );
        cinfo.SetNewDropFlag( true );
    }

    private void MLSetDeproyCellState( int idx, DropPieceMgr.BlockColor bcolor, DropPieceMgr.BlockState bstate )
    {
        // Same as SetDeproyCellState, but takes the colour and state directly; TestPutDropGroup
        // uses it for simulated placements.
        CellStateData cinfo = GetCellState( idx );
        cinfo.SetColorAndState( bcolor, bstate );
        cinfo.SetNewDropFlag( true );
    }

    /// <summary>
    /// セルデバッグセット
    /// </summary>
    /// <param name="block_color"></param>
    /// <param name="block_state"></param>
    /// <param name="index"></param>
    void DbgCellSet( DropPieceMgr.BlockColor block_color, DropPieceMgr.BlockState block_state, int index )
    {
        // Writes the state and pushes it to the visual cell at once, without refreshing landing
        // surfaces.
        GetCellState( index ).SetColorAndState( block_color, block_state );
        GetCellObj( index ).SetDropObjState( GetCellState( index ) );
    }

    public BoardCellObj GetCellObj( int idx )
    {
        return _all_cell_obj_list[ idx ];
    }

    private void ApplyCellStateForCellObj( int index )
    {
        CellStateData cinfo = GetCellState( index );
        GetCellObj( index ).SetDropObjState( cinfo );
    }

    public void ApplyAllCellStateForCellObj( int side )
    {
        // The side goes through GetSideIndex first, so every cell is redrawn while the centre is
        // open; landing surfaces are then recomputed because they depend on which cells are
        // filled.
        side = GetSideIndex( side );
        AllCellObjAction( side, ( BoardCellObj bco, int cell_index ) =>
        {
            ApplyCellStateForCellObj( cell_index );
        } );
        RefreshHitCol( side );
    }

    void EnableUpObjHitCollider( int index )
    {
        // Marks the cell directly above index as a landing surface, the same rule RefreshHitCol
        // applies to filled cells.
        index = Board.GetUpIndex( index );
        GetCellState( index ).hit_enable = true;
    }

    /// <summary>
    /// 初回セットアップ処理
    /// </summary>
    public void Init( GameObject dropobjprefab, NNModel cpu_onnx = null )
    {
        // Each side starts with two centre wall openings, and UpdateSelf spends one per opening.
        open_wall_num = new int[] { 2, 2 };
        _dropObjPrefab = dropobjprefab;

        _puzzleCpu = new PuzzleCpu[2];
        // Both sides get an initialised CPU that shares this board and the optional network model,
        // even if a human plays that side.
        for ( int i = 0; i < 2; i++ )
        {
            _puzzleCpu[ i ] = ScenePuzzle.GetInstance().GetCpuAgent( i );
            _puzzleCpu[ i ].Init( this, i, cpu_onnx );
        }
        board_ones = new BoardOne[ 2 ];
        for ( int i = 0; i < board_ones.Length; i++ )
        {
            board_ones[i] = new BoardOne();
            board_ones[i].Init(this, i);
        }

        // The temporary lists must exist before the first OnEraseCheck, and the effects before
        // ExecAnime plays start points.
        InitTmpList();
        InitStartpointEffect();
    }
    /// <summary>
    /// 次ゲーム用に使われる一時的なリスト作成
    /// </summary>
    public void InitTmpList()
    {
        // Three slots, so that index 2, used while the centre is open, has its own list.
        erase_tmp_liset = new List< CellStateData >[ 3 ];
        depry_some_color_list = new PuzzleBoard.SomeColorData[ 3 ];
        for ( int i = 0; i <= 2; i++ )
        {
            erase_tmp_liset[ i ] = new List< CellStateData >();
            depry_some_color_list[ i ] = new SomeColorData();
        }
    }

    StartingPointEffect[] _start_point_effect_array = null;	//同時破壊の開始地点エフェクト

	private void InitStartpointEffect()
	{
        // Five frames shared by every start point effect.
        var sprite_array = new Sprite[]
        {
            SingletonMonoBehaviour< SpriteBankMgr >.Instance.GetSprite( "game_contactpatch_0" ),
            SingletonMonoBehaviour< SpriteBankMgr >.Instance.GetSprite( "game_contactpatch_1" ),
            SingletonMonoBehaviour< SpriteBankMgr >.Instance.GetSprite( "game_contactpatch_2" ),
            SingletonMonoBehaviour< SpriteBankMgr >.Instance.GetSprite( "game_contactpatch_3" ),
            SingletonMonoBehaviour< SpriteBankMgr >.Instance.GetSprite( "game_contactpatch_4" ),
        };
        // Ten effects: slots 0–4 serve side 0 and 5–9 serve side 1, matching eno + side * 5 in
        // ExecAnime.
        _start_point_effect_array = new StartingPointEffect[ 2 * 5 ];
		for ( int i = 0; i < _start_point_effect_array.Length; i++ )
		{
			GameObject eobj = new GameObject( string.Format( "spoint_effect_{0}", i ) );
            SingletonMonoBehaviour< CanvasMgr >.Instance.EntryDispObj( eobj, CanvasMgr.eDispSort.UI );
			StartingPointEffect spe = eobj.AddComponent< StartingPointEffect >();
			spe.Init( sprite_array );
			_start_point_effect_array[ i ] = spe;
        }
    }

    public void SetCenterWall( CenterWall cw )
    {
        _centerWall = cw;
    }

    public void DestroySelf()
    {
        // Tears down the per-side boards first, then clears the references, then destroys the cell
        // visuals and landing effects (both arrays share length and index), then the start point
        // effects; afterwards AllCellStateNum is 0.
        for ( int i = 0; i < board_ones.Length; i++ )
        {
            board_ones[ i ].DestroySelf();
        }

        _ref_all_cell_state_list = null;
        _all_cell_state_list = new CellStateData[ 0 ];
        board_ones = new BoardOne[ 0 ];
        _puzzleCpu = new PuzzleCpu[ 0 ];
        _centerWall = null;

        for ( int i = 0; i < _all_cell_obj_list.Length; i++ )
        {
            _all_cell_obj_list[ i ].DestroySelf();
            _all_cell_obj_list[ i ] = null;
            _all_landing_cell_obj_list[ i ].DestroySelf();
            _all_landing_cell_obj_list[ i ] = null;
        }
        _all_cell_obj_list = new BoardCellObj[ 0 ];
        _all_landing_cell_obj_list = new LandingCellObj[ 0 ];
        for ( int i = 0; i < _start_point_effect_array.Length; i++ )
        {
            _start_point_effect_array[ i ].DestroySelf();
            _start_point_effect_array[ i ] = null;
        }
        _start_point_effect_array = null;
	}

    public void InitSideOnry( int side )
    {
        // Forces every cell of the given side empty and redraws it. The emptying loop uses the raw
        // side, but the redraw goes through GetSideIndex, so with the centre open the redraw
        // covers the whole grid.
        AllCellStateAction( side, false, ( CellStateData cell_state, int all_index ) =>
        {
            cell_state.SetEmptyForce();
        } );
        ApplyAllCellStateForCellObj( side );
    }

    public void InitBoardCell( GameObject cell_prefab, Transform left, Transform right )
    {
        // 196 cells: 14 rows of 14 columns, 7 columns per side.
        _all_cell_state_list = new CellStateData[ 14 * 7 * 2 ];

        //index  は1列縦に降る　つまり上の右ならインデクスは1
        for ( int x = 0; x < 14; x++ )
        {
            for ( int y = 0; y < 14; y++ )
            {
                // Row-major index with x as the row and y as the column; for example, row 13,
                // column 9 is 13 * 14 + 9 = 191.
                int index = ( x * 14 ) + y;
                _all_cell_state_list[ index ] = new CellStateData( index );
            }
        }
        // From here on, grid reads go to the owned array until something repoints the reference.
        SetAllCellStateListRef( _all_cell_state_list );
        _side_cell_obj_list[ 0 ] = InitSideCell( 0, cell_prefab, left );
        _side_cell_obj_list[ 1 ] = InitSideCell( 1, cell_prefab, right );


        _all_cell_obj_list = new BoardCellObj[ 14 * 7 * 2 ];
        _all_landing_cell_obj_list = new LandingCellObj[ 14 * 7 * 2 ];
        for ( int x = 0; x < 14; x++ )
        {
            for ( int y = 0; y < 14; y++ )
            {
                // Maps the full-grid column to the per-side list; for row 2, column 9, the index
                // becomes 2 * 7 + 9 - 7 = 16 in the right-hand list.
                int side_index = ( x * 7 ) + y;
                List< BoardCellObj > side_regist_list = _side_cell_obj_list[ 0 ];
                if ( y >= 7 )
                {
                    side_regist_list = _side_cell_obj_list[ 1 ];
                    side_index -= 7;
                }

                int index = ( x * 14 ) + y;
                // Debug.Break pauses the editor if a grid index gets a cell object twice.
                if ( _all_cell_obj_list[ index ] != null )
                {
                    Debug.Break(); //すでに登録済み
                }
                BoardCellObj bco = side_regist_list[ side_index ];
                bco.Init( index );
                _all_cell_obj_list[ index ] = bco;
                // The floor row starts as a landing surface, matching RefreshHitCol.
                if ( x == 13 )
                {
                    GetCellState( index ).hit_enable = true;
                }

                //着地エフェクトオブジェクトの作成
                GameObject go = Instantiate( ScenePuzzle.Instance._LandingObjPrefab );
                go.name = string.Format( "LandingCellObj_{0}", index );
                go.transform.SetParent( bco.transform.parent, false);
                go.transform.position = bco.transform.position; //y軸の反転は不要
                LandingCellObj lco = go.GetComponent< LandingCellObj >();
                _all_landing_cell_obj_list[ index ] = lco;
                lco.Init( index );
            }
        }
    }

    private List< BoardCellObj > InitSideCell( int idx, GameObject prefab, Transform parent )
    {
        int margin_x = Mathf.FloorToInt( 40f );
        List< BoardCellObj > out_list = new List< BoardCellObj >();
        for ( int x = 0; x < 14; x++ ) //高さの数
        {
            for ( int y = 0; y < 7; y++ ) //横マス
            {
                GameObject cell_obj = GameObject.Instantiate( prefab, Vector3.zero, Quaternion.identity ) as GameObject;
                cell_obj.transform.SetParent( parent, false );
                // x counts rows downward and y counts columns rightward, 80 units apart; row 0,
                // column 0 sits at (46, 194), and each row lowers y by 80, so row 1 is at 114.
                Vector3 pos = new Vector3( 6 + margin_x + ( y * 80 ), -( ( margin_x + 6 - 240 ) + ( 80 * x ) ), 0 );
                cell_obj.transform.localPosition = pos;
                cell_obj.transform.localScale = Vector3.one;
                cell_obj.name = ( ( idx == 0 ) ? "left_" : "right_" ) + "cell_" + y.ToString() + "_" + x.ToString();
                BoardCellObj bco = cell_obj.GetComponent< BoardCellObj >();
                out_list.Add( bco );
                // Links each cell to the cell one row above in the same column, and row 0 has
                // none; with per-side index = row * 7 + column, row 2, column 3 links to entry 10.
                if ( x > 0 )
                {
                    bco.up_col = out_list[ ( ( x - 1 ) * 7 ) + y ]; //7 は一列の数　一個前の列の同じ位置が上
                }

                // Every cell owns one drop object from creation, and that object is registered
                // with the piece manager.
                DropObj _o = GameObject.Instantiate( _dropObjPrefab ).GetComponent< DropObj >();
                _o.SetOwner( this );
                SingletonMonoBehaviour< DropPieceMgr >.Instance.SetPiece( false, _o );
                bco.SetDropObj( _o );

            }
        }
        return out_list;
    }

    //落ちるドロップ情報初期化
    public void InitDropGroup( GameObject drop_prefab, Transform left, Transform left_next, Transform right, Transform right_next )
    {
        board_ones[ 0 ].InitDropGroup( 0, this, drop_prefab, left, left_next );
        board_ones[ 1 ].InitDropGroup( 1, this, drop_prefab, right, right_next );
    }


    public void InitOnPlay()
    {
        for ( int i = 0; i < board_ones.Length; i++ )
        {
            // Each side's current and next groups are filled through the piece manager; the next
            // group starts invisible, and OnBgAnimeEnd fades it in over 0.2 seconds.
            SingletonMonoBehaviour< DropPieceMgr >.Instance.SetDropGroup( i, board_ones[ i ]._dropGroup, null, 3, 2 );
            SingletonMonoBehaviour< DropPieceMgr >.Instance.SetDropGroup( i, board_ones[ i ]._nextDropGroup, null, 3, 2 );
            board_ones[ i ]._nextDropGroup.cgroup.alpha = 0f;
        }
        // Brings the cell visuals and landing surfaces of both halves in line with the grid.
        ApplyAllCellStateForCellObj( 0 );
        ApplyAllCellStateForCellObj( 1 );
    }

    public void OnBgAnimeEnd()
    {
        for ( int i = 0; i < board_ones.Length; i++ )
        {
            board_ones[ i ]._nextDropGroup.cgroup.DOFade( 1f, 0.2f );
        }
    }
   
    /// <summary>
    /// デバッグ表示　未使用
    /// </summary>
    public void UpdateDbg()
    {
    }

    /// <summary>
    /// Remaining centre wall openings per side, set to 2 each in Init.
    /// </summary>
    [SerializeField, Custom.Disable]
    protected int[] open_wall_num;	//開放ブロック数
    /// <summary>
    /// -1 when no side is singled out; otherwise it names the side that keeps updating while the
    /// centre is open.
    /// </summary>
    [SerializeField, Custom.Disable] protected int stop_side = -1;

    /// <summary>
    /// 更新関数
    /// </summary>
    public virtual Board.State UpdateSelf( bool is_update ) //← virtual があると子クラスでオーバーライドできる
    {
        // Per-frame results for each side; a side skipped because the second board is disabled
        // keeps the enum's default value.
        Board.State[] board_state = new Board.State[ 2 ];
        int num = board_ones.Length;//ボード数
        for ( int i = 0; i < num; i++ )
        {
            if ( ScenePuzzle.Instance.ENABLE_P2_BOARD == false && i == 1 ) continue;
            bool   is_cpu = false;
            int    cpu_pos = -1;
            PadData pad = null;
            // A side is human only when its index is below the stage's player count and all-CPU
            // mode is off; otherwise its CPU produces both the pad and a position.
            if ( ( i < SingletonMonoBehaviour< StageMgr >.Instance.PlayerNum ) && ( ScenePuzzle.Instance.ALL_CPU_MODE == false ) )
            {
                pad = SingletonMonoBehaviour< PadMgr >.Instance.GetPad( i );
            }
            else                        
            {
                is_cpu  = true;
                cpu_pos = _puzzleCpu[ i ].UpdateSelf( board_ones[ i ] );
                // The CPU holds this board since Init, so the reference array is pointed back at
                // the owned grid after its step and before BoardOne reads cells.
                SetAllCellStateListRef( _all_cell_state_list );
                pad     = _puzzleCpu[ i ].GetPad();
            }

            //開放ブロック
            if ( ( SingletonMonoBehaviour< StageMgr >.Instance.PlayMode != StageMgr.ePlayMode.Tokoton ) &&
                 TorretroPad.IsOpenAttackBtn( pad ) && 
                 ( open_wall_num[ i ] > 0 ) && 
                 board_ones[ i ].EnableOpenWall && 
                 _centerWall.CanMove( i, 1 ) ) //中央の壁が閉じる時は発動できないでフラグ
            {
                // An opening needs all of these: a mode other than Tokoton, the open attack
                // button, openings left, the board allowing it and the wall able to move. When it
                // fires, UpdateSelf returns None at once, so that frame skips the other side, the
                // update arbitration, game-over detection, visual ticking and the frame counter.
                open_wall_num[ i ] -= 1;
                ScenePuzzle.Instance.SetWallCountDisp( i, open_wall_num[ i ] );
                SingletonMonoBehaviour< SoundMgr >.Instance.PlayVoice( i, SoundMgr.eVoice.WallOpen, StageMgr.GetSelectCharaIndex( (StageMgr.Side)i ), 0 );
                StartCoroutine( ScenePuzzle.Instance.OpenWallEffect( i ) );
                return Board.State.None;
            }

            // The wall is updated inside the loop, so it steps once per active side each frame,
            // and enable_all_space is refreshed before the board step reads it.
            _centerWall.UpdateSelf();
            enable_all_space = _centerWall.NowState == CenterWall.State.Open;
            Board.State bstate = Board.State.None;
            bstate = board_ones[ i ].UpdateSelf( pad, enable_update_boardone[ i ], is_cpu, cpu_pos );
            board_state[ i ] = bstate;

            // When a board reports the wall closing, the wall moves back, any singled-out side is
            // released and the fever visuals reset; the open attack UI hides once neither side has
            // openings left.
            if ( board_ones[ i ].IsWallClose() )
            {
                _centerWall.Move( i, -1 );
                stop_side = -1;
                ScenePuzzle.Instance.EndFeverEffrect( i );
                ScenePuzzle.Instance.SetFeverBg();
                enable_all_space = _centerWall.NowState == CenterWall.State.Open;

                if ( ( open_wall_num[ 0 ] == 0 ) && ( open_wall_num[ 1 ] == 0 ) )
                {
                    ScenePuzzle.Instance.UnshowOpenAttackUI();
                }
            }
        }

        // While the centre is open, only one board runs at a time: stop_side is the one kept
        // running, and the other is frozen through enable_update_boardone.
        if ( enable_all_space )//中央が開いてるとき
        {
            if ( stop_side != -1 ) //どちらかが屍になっってしばらく待機中
            {
                //屍が動作終了したら次に行くよ
                if ( board_state[ stop_side ] == Board.State.None )
                {
                    // Once the running side returns None, both sides are released; SetFeverBg then
                    // receives -1 because stop_side was cleared first.
                    ScenePuzzle.Instance.EndFeverEffrect( stop_side, false );
                    stop_side = -1;
                    enable_update_boardone[ 0 ] = enable_update_boardone[ 1 ] = true;
                    ScenePuzzle.Instance.SetFeverBg( stop_side );
                }
            }
            else//動いてる途中
            {
                // If both sides are busy, the side matching the wall's OpenSide keeps running; if
                // only one is busy, that one runs and the other waits. For example, states {busy,
                // None} give stop_side = 0 and enable {true, false}.
                if ( board_state[ 0 ] != Board.State.None && board_state[ 1 ] != Board.State.None ) //お互い動作中の場合は
                {
                    if ( _centerWall.OpenSide == 0 )//開いてる側が止まる
                    {
                        stop_side = 0;
                        enable_update_boardone[ 0 ] = true;
                        enable_update_boardone[ 1 ] = false;
                    }
                    else if ( _centerWall.OpenSide == 1 )
                    {
                        stop_side = 1;
                        enable_update_boardone[ 0 ] = false;
                        enable_update_boardone[ 1 ] = true;
                    }

                }
                else if ( board_state[ 0 ] != Board.State.None && board_state[ 1 ] == Board.State.None )
                {
                    stop_side = 0;
                    enable_update_boardone[ 0 ] = true;
                    enable_update_boardone[ 1 ] = false;
                }
                else if( board_state[ 0 ] == Board.State.None && board_state[ 1 ] != Board.State.None )
                {
                    stop_side = 1;
                    enable_update_boardone[ 0 ] = false;
                    enable_update_boardone[ 1 ] = true;
                }

                if ( stop_side != -1 )
                {
                    // The fever background changes only when a side was singled out this frame.
                    ScenePuzzle.Instance.SetFeverBg( stop_side );
                }
            }
        }
        else
        {
            // With the centre closed, both sides update every frame.
            enable_update_boardone[ 0 ] = enable_update_boardone[ 1 ] = true;
        }

        // -1 means nobody lost, 0 or 1 names the losing side, and 2 means both lost.
        int is_game_over = -1;
        if ( board_ones[ 0 ].IsGameOver() && board_ones[ 1 ].IsGameOver() )
        {
            is_game_over = 2; //引き分け
        }
        else if ( board_ones[ 0 ].IsGameOver() )
        {
            is_game_over = 0; //P1の敗北
        }
        else if ( board_ones[ 1 ].IsGameOver() )
        {
            is_game_over = 1; //P2の敗北
        }

        if ( is_game_over != -1 )
        {
            if ( is_game_over == 2 )
            {
                //引き分け 今は時間切れか
                if ( ScenePuzzle.Instance.ALL_CPU_MODE )
                {
                    // On a draw, side 0's CPU is settled only in all-CPU mode, and side 1's
                    // whenever the second board is enabled.
                    _puzzleCpu[ 0 ].SetSettlement( is_game_over );
                }
                if ( ScenePuzzle.Instance.ENABLE_P2_BOARD )
                {
                    _puzzleCpu[ 1 ].SetSettlement( is_game_over );
                }
                ScenePuzzle.Instance.SetGameOver( is_game_over, is_game_over );
                return Board.State.GameOverDraw;
            }
            else
            {
                if ( ScenePuzzle.Instance.ALL_CPU_MODE && ( is_game_over == 0 ) )
                {
                    _puzzleCpu[ 0 ].SetSettlement( is_game_over );
                }
                if ( ScenePuzzle.Instance.ENABLE_P2_BOARD && ( is_game_over == 1 ) )
                {
                    _puzzleCpu[ 1 ].SetSettlement( is_game_over );
                }
                // SetGameOver receives the opposite side, from GetSideIndex with reverse_index,
                // first and the loser second; for is_game_over = 0 this is (1, 0). Returning here
                // skips visual ticking and the frame counter.
                int side = GetSideIndex( is_game_over, true );
                ScenePuzzle.Instance.SetGameOver( side, is_game_over );
                return ( ( is_game_over == 0 ) ? Board.State.GameOver1P : Board.State.GameOver2P );
            }
        }
        UpdateObjArray();

        ++frame_count;
        return Board.State.None;
    }

    public void CallFeverEffect( int call_side )
    {
        // Only the side currently kept running during an open centre can trigger the fever effect.
        if ( stop_side == call_side )
        {
            ScenePuzzle.Instance.SetFeverEffrect( stop_side );
        }
    }

    public void UpdateObjArray()
    {
        // Ticks the landing effects, each cell's drop object and the start point effects, checking
        // each array for null first.
        if ( _all_landing_cell_obj_list != null )
        {
            for ( int i = 0; i < _all_landing_cell_obj_list.Length; i++ )
            {
                _all_landing_cell_obj_list[ i ].UpdateSelf();
            }
        }

        if ( _all_cell_obj_list != null )
        {
            for ( int i = 0; i < _all_cell_obj_list.Length; i++ )
            {
                DropObj dobj = _all_cell_obj_list[ i ].drop_obj;
                if ( dobj != null )
                {
                    dobj.UpdateSelf();
                }
            }
        }
        if ( _start_point_effect_array != null )
        {
            for ( int i = 0; i < _start_point_effect_array.Length; i++ )
            {
                if ( _start_point_effect_array[ i ] == null ) continue;
                _start_point_effect_array[ i ].UpdateSelf();
            }
        }
    }

    public int CheckGameOver( int side )
    {
        // Checks the top three rows of the side and returns the side at the first filled cell,
        // otherwise -1; for side 1, row 0, column 0 is 0 * 14 + 0 + 7 = 7.
        for ( int y = 0; y < 3; y++ )
        {
            for ( int x = 0; x < 7; x++ )
            {
                int idx = ( y * 14 ) + x + ( 7 * side );
                if ( !GetCellState( idx ).IsEmptyCell() )
                {
                    return side;
                }
            }
        }
        return -1;
    }

#region

    /// <summary>
    /// 中央が開いている時かどうか
    /// </summary>
    protected int GetSideIndex( int src_side, bool reverse_index = false )
    {
        // reverse_index ignores enable_all_space and returns the other player: 0 gives 1, and
        // anything else gives 0. Otherwise an open centre overrides the side with 2, which the
        // per-cell loops treat as the whole grid.
        if ( reverse_index )
        {
            if ( src_side == 0 )
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        if ( enable_all_space )
        {
            return 2;
        }
        else
        {
            return src_side;
        }
    }

    /// <summary>
    /// 対面のサイドを取得する
    /// </summary>
    /// <param name="src_side"></param>
    /// <returns></returns>
    int GetOpponentSide( int src_side )
    {
        // Any side other than 0 maps to 0, so 2 also gives 0.
        return ( src_side == 0 ) ? 1 : 0;
    }

    public void AllCellStateAction( int side, bool reverse, System.Action< CellStateData, int > act )
    {
        // Visits cells through GetCellState in ascending index order, which runs row 0 to row 13,
        // top to bottom; reverse runs bottom to top.
        for ( int i = 0; i < AllCellStateNum; i++ )
        {
            int index = i;
            if ( reverse ) {
                index = AllCellStateNum - 1 - i;
            }
            // index % 14 is the column: side 0 keeps columns 0–6, side 1 keeps 7–13, and any other
            // side, such as 2, keeps every cell.
            int side_index = index % 14;
            switch ( side )
            {
            case 0:
                if ( side_index >= 7 ) continue;
                break;
            case 1:
                if ( side_index < 7 ) continue;
                break;
            }

            var cell_state = GetCellState( index );
            act( cell_state, index );
        }
    }

    public void AllCellObjAction( int side, System.Action< BoardCellObj, int > act )
    {
        // Same filtering as AllCellStateAction, applied to the cell objects and always ascending;
        // the bound is the object array length, not AllCellStateNum.
        for ( int i = 0; i < _all_cell_obj_list.Length; i++ )
        {
            int side_index = i % 14;
            switch ( side )
            {
            case 0:
                if ( side_index >= 7 ) continue;
                break;
            case 1:
                if ( side_index < 7 ) continue;
                break;
            }

            var cell_obj = GetCellObj( i );
            act( cell_obj, i );
        }
    }

    public void CycleRefresh( int side )
    {
        // Clears the per-cycle fall type and new-drop flags, so blocks placed in earlier cycles no
        // longer start chains on the FallType.None path of OnCheckBreak.
        side = GetSideIndex( side );
        AllCellStateAction( side, false, ( CellStateData cell_state, int all_index ) =>
        {
            cell_state.fall_type = BoardCellObj.FallType.None;
            cell_state.SetNewDropFlag( false );
        } );
    }

    public void RefreshHitCol( int side )
    {
        side = GetSideIndex( side );
        AllCellStateAction( side, false, ( CellStateData cell_state, int all_index ) =>
        {
            // Order matters here. Cells are visited top to bottom, so a filled cell marks its
            // upper neighbour after that neighbour has already been reset. A filled cell clears
            // its own mark, but a filled cell below sets it again. The result marks every cell
            // directly above a filled cell, plus the empty floor cells; for a column filled at
            // rows 12 and 13, rows 11 and 12 are marked and row 13 is not.
            int y_index = Board.GetYIndex( all_index );
            //床
            cell_state.hit_enable = false;
            if ( y_index == 13 )
            {
                cell_state.hit_enable = true;
            }
            if ( !cell_state.IsEmptyCell() && Board.GetUpIndex( all_index ) > -1 )
            {
                cell_state.hit_enable = false;
                GetCellState( Board.GetUpIndex( all_index ) ).hit_enable = true;
            }
        } );
    }
    #endregion

    int GetFallPosY( int src_index, int dest_index )
    {
        var src_obj = GetCellObj( src_index );
        var dest_obj = GetCellObj( dest_index );

        // Anchored y distance between the two cells, positive when dest_index lies higher.
        // ExecAnime passes the landing cell as src and the origin as dest, so a two-row fall gives
        // 2 * 80 = 160.
        return ( int )( src_obj.m_rectTransform.anchoredPosition.y * -1 + dest_obj.m_rectTransform.anchoredPosition.y );
    }

    public int ExecAnime( int side, bool dummy_mode, BoardOne.CState exec_state, int combo_num = 0 )
    {
        int result_value = 0;
        int my_side = side;
        side = GetSideIndex( side );

        //アニメ実効前に最小の消えるブロックと壊れるブロックの位置を見とく
        int mini_y = 999;
        int vanish_mini_x = 7;
        int[] vanish_color_num = new int[]{ 0, 0, 0, 0, 0, 0, 0, 0 };
        if ( dummy_mode == false )
        {
            AllCellStateAction( side, false, ( CellStateData cell_state, int all_index ) =>
            {
                int xy = Board.GetXIndex( all_index );
                if ( cell_state.anime_state == BoardCellObj.State.Vanish )
                {
                    if ( Board.GetYIndex( all_index ) < mini_y )
                    {
                        mini_y = Board.GetYIndex( all_index );
                    }

                    vanish_color_num[ ( int )cell_state.block_color ]++;

                    if ( my_side == 0 )
                    {
                        if ( xy < vanish_mini_x )
                        {
                            vanish_mini_x = xy;
                        }
                    }
                    else
                    {
                        if ( xy > vanish_mini_x )
                        {
                            vanish_mini_x = xy;
                        }
                    }
                }

                if ( cell_state.anime_state == BoardCellObj.State.Open2 ||
                    cell_state.anime_state == BoardCellObj.State.Open1 )
                {
                    if ( my_side == 0 )
                    {
                        if ( xy < vanish_mini_x )
                        {
                            vanish_mini_x = xy;
                            return;
                        }
                    }
                    else
                    {
                        if ( xy > vanish_mini_x )
                        {
                            vanish_mini_x = xy;
                        }
                    }
                }
            } );
        }

        // ネコは条件付きを除いて適当に消える
        if ( vanish_color_num[ 7 ] > 0 )
        {
            // The count in slot 7 moves into the first lower slot that has any vanishing blocks,
            // and slot 7 is zeroed; counts of 3 in slot 1 and 2 in slot 7 become 5 and 0. If no
            // other slot is non-zero, slot 7 keeps its count.
            for ( int i = 0; i < vanish_color_num.Length - 1; i++ )
            {
                if ( vanish_color_num[ i ] > 0 )
                {
                    vanish_color_num[ i ] += vanish_color_num[ 7 ];
                    vanish_color_num[ 7 ] = 0;
                    break;
                }
            }
        }


        // Each of these sounds plays at most once per call, however many cells animate, and
        // combo_set likewise limits the combo effect to one cell.
        bool vanish_se      = false;
        bool my_vanish_se   = false;
        bool break_se       = false;
        bool combo_set      = true;

        // Breaking cells mapped to their animation wait, used after the pass to place start point
        // effects.
        Dictionary< int, int > start_point_dic = new Dictionary< int, int >();
        AllCellStateAction( side, false, ( CellStateData cell_state, int all_index ) =>
        {
            if ( cell_state.IsAnimationState() )
            {
                if ( dummy_mode == false )
                {
                    var bco = GetCellObj( all_index );
                    int fall_y        = 0;
                    bool cell_state_action = false;
                    int anime_wait    = cell_state.anime_wait;
                    // The landing effect flag is consumed here, so only the first animation that
                    // sees it shows it.
                    bool le_flag      = cell_state.LandingEffectFlag;
                    cell_state.LandingEffectFlag = false;
                    if ( cell_state.anime_state == BoardCellObj.State.Fall )
                    {
                        fall_y = GetFallPosY( all_index, cell_state.fall_src_index );
                    }
                    else if ( cell_state.anime_state == BoardCellObj.State.Vanish )
                    {
                        // Vanishing cells are staggered by their distance below the topmost
                        // vanishing row: if that row is 9, a cell in row 11 waits 2.
                        anime_wait = Board.GetYIndex( all_index ) - mini_y;
                        if ( exec_state == BoardOne.CState.EraseWait )
                        {
                            // In the erase phase, each non-cat vanishing cell sends an attack
                            // effect toward the opponent, counting its colour plus whatever
                            // remains in slot 7; slot 7 is zeroed after the first use, so it is
                            // added only once.
                            if ( cell_state.block_color != DropPieceMgr.BlockColor.Cat )
                            {
                                int vanish_num = vanish_color_num[ ( int )cell_state.block_color ] + vanish_color_num[ 7 ];
                                ScenePuzzle.Instance.PlayAttackEffect( GetSideIndex( my_side, true ), cell_state.block_color, all_index, vanish_num, combo_num );
                                vanish_color_num[ 7 ] = 0;
                            }
                            cell_state_action = true;
                        }
                    }
                    else if ( cell_state.anime_state == BoardCellObj.State.Open1 ||
                            cell_state.anime_state == BoardCellObj.State.Open2 )
                    {
                        // Each breaking cell adds 1 to the return value and is recorded as a
                        // possible start point.
                        start_point_dic.Add( all_index, anime_wait );
                        result_value++;
                        cell_state_action = true;
                    }

                    if ( combo_set )
                    {
                        // The combo effect appears at the first acting cell, in visiting order,
                        // whose column equals the edge column from the first pass; it also passes
                        // whether the side holds nothing but vanishing blocks.
                        if ( cell_state_action && ( Board.GetXIndex( all_index ) == vanish_mini_x ) )
                        {
                            combo_set = false;
                            ScenePuzzle.GetInstance().PlayComboEffect( my_side, combo_num, bco.transform.position, IsAllClearArea( my_side ) );
                        }
                    }
                    // fall_y is non-zero only for falls, and anime_wait only differs from the
                    // stored wait for vanishing cells.
                    GetCellObj( all_index ).PlayAnime( cell_state.anime_state, anime_wait, fall_y, le_flag );

                    if ( cell_state.anime_state == BoardCellObj.State.Vanish )
                    {
                        // Own-colour and other-colour vanishes use different sounds, decided by
                        // the side's selected character colour.
                        if ( SingletonMonoBehaviour< StageMgr >.Instance.IsSelectCharaColor( ( StageMgr.Side )my_side, cell_state.block_color ) )
                        {
                            if ( !my_vanish_se )
                            {
                                SingletonMonoBehaviour< SoundMgr >.Instance.PlaySE( "se_all", "Ui_Block_Delete2" );
                                my_vanish_se = true;
                            }
                        }
                        else
                        {
                            if ( !vanish_se )
                            {
                                SingletonMonoBehaviour< SoundMgr >.Instance.PlaySE( "se_all", "Ui_Block_Delete1" );
                                vanish_se = true;
                            }
                        }
                    }
                    else if ( !break_se &&
                            ( ( cell_state.anime_state == BoardCellObj.State.Open1 ) || 
                              ( cell_state.anime_state == BoardCellObj.State.Open2 ) ) )
                    {
                        break_se = true;
                        SingletonMonoBehaviour< SoundMgr >.Instance.PlaySE( "se_all", "Ui_Block_Break" );
                    }
                }
                else
                {
                    // Dummy mode plays nothing, and it counts breaking cells only during the two
                    // break phases.
                    if ( exec_state == BoardOne.CState.BreakWait || exec_state == BoardOne.CState.BreakWaitSecond )
                    {
                        if ( ( cell_state.anime_state == BoardCellObj.State.Open1 ) || 
                             ( cell_state.anime_state == BoardCellObj.State.Open2 ) )
                        {
                            result_value++;
                        }
                    }
                }
                // State advances in both modes, so dummy runs move the grid through the same
                // sequence without any visuals.
                cell_state.SetNextBlockState();

            }
        } );

        if ( exec_state == BoardOne.CState.BreakWait || exec_state == BoardOne.CState.BreakWaitSecond )
        {
            if ( start_point_dic.Count > 0 )
            {
                // Start points are ordered by wait: the smallest wait becomes start_index, and only
                // entries with that wait play, using at most five of the side's effect slots from
                // my_side * 5.
                int start_index = int.MinValue;
                int eno = 0;

                foreach ( var val in start_point_dic.OrderBy( ( a ) => a.Value ) )
                {
                    bool enable = false;
                    if ( start_index == int.MinValue )
                    {
                        start_index = val.Value;
                        enable = true;
                    }
                    else if ( start_index == val.Value )
                    {
                        enable = true;
                    }
                    if ( enable && eno < 5 )
                    {
                        BoardCellObj bco = GetCellObj( val.Key );
                        _start_point_effect_array[ eno + ( my_side * 5 ) ].PlayEffect( bco.transform.position );
                        eno++;
                    }
                }
            }
        }

        return result_value;
    }

    public bool IsAnimeFinish( int side, bool dummy_mode )
    {
        int side_value = side;
        side = GetSideIndex( side );
        // Starts true and returns false if any cell object of the side is still playing its
        // animation, or if the attack effect for the raw side is still playing; dummy mode
        // checks only the attack effect.
        bool result = true;
        
        if ( dummy_mode == false )
        {
            AllCellObjAction( side, ( BoardCellObj bco, int all_index ) =>
            {
                if ( bco.IsAnimePlay() )
                {
                    result = false;
                }
            } );
        }

        //このタイミングでアニメーションチェック
        if ( ScenePuzzle.Instance.IsPlayAttackEffect( side_value ) )
        {
            result = false;
        }
        return result;
    }

    public Board.HitData CheckDropEnd( int side, DropGroup _drop_group )
    {
        // Probes four points of the falling group, offset by half a cell (40) left and right and
        // by one cell (80) down for the lower pair.
        Board.HitData hit_data = new Board.HitData();
        RectTransform drop_rect = ( RectTransform )_drop_group.transform;
        float x = drop_rect.anchoredPosition.x;
        float y = drop_rect.anchoredPosition.y;
        float half = 40f;

        //LO (左上)、RU(右上) LD(左下)  RD(右下)
        Vector2[] cpos = new Vector2[]
{
            new Vector2( x - half, y ), new Vector2( x + half, y ),
            new Vector2( x - half, y - 80f ), new Vector2( x + half, y - 80f )
};
        // Lower probes are tested before upper ones, and the first recorded hit is kept, so a
        // block under the group's lower row wins.
        int[] check_kan = new int[] { 2, 3, 0, 1 }; //下、下、左上、右上の順番でドロップコンポーネントの位置を見たい
        for ( int i = 0; i < 4; i++ )
        {
            int drop_index = check_kan[ i ];
            //ベルトの場合は無視
            if ( _drop_group.IsEmptyIndex( drop_index ) )
            {
                // Only probes for which the group reports IsEmptyIndex are tested.
                var cv = cpos[ drop_index ];
                AllCellObjAction( side, ( BoardCellObj cell_obj, int all_index ) =>
                {
                    // A hit is a filled cell that contains the probe point; it is only recorded
                    // while no hit exists yet, that is, while hit_cell_index is still -1.
                    if ( GetCellState( all_index ).IsEmptyCell() == false && cell_obj.IsInPointHitRect( cv ) && hit_data.hit_cell_index == -1 )
                    {
                        hit_data.hit_cell_index = all_index;
                        hit_data.hit_drop_group_index = drop_index;
                    }
                    // A floor-row cell containing an upper probe counts as a hit even when that
                    // cell is empty.
                    if ( Board.GetYIndex( all_index ) + 1 == 14 && cell_obj.IsInPointHitRect( cv ) ) //床判定
                    {
                        if ( ( drop_index == 0 ) || ( drop_index == 1 ) ) //下の物を判定する
                        {
                            if ( hit_data.hit_cell_index == -1 )
                            {
                                hit_data.hit_cell_index = all_index;
                                hit_data.hit_drop_group_index = drop_index;
                            }
                        }
                    }
                } );
            }
        }
        return hit_data;
    }

    public void RefreshDropGroupPos( DropGroup dropg, Board.HitData hit_data )
    {
        BoardCellObj cell_obj = GetCellObj( hit_data.hit_cell_index );
        CellStateData cell_state = GetCellState( hit_data.hit_cell_index );
        RectTransform drop_rect = dropg.GetComponent< RectTransform >();
        Vector2 poss = drop_rect.anchoredPosition;
        // Snaps the group's y so that it rests on the hit: cell y + 40, plus 80 more when the hit
        // cell is filled and a lower probe found it. For a cell at y = 114 this gives 154 or 234.
        int beltmargin = 80;
        if ( cell_state.IsEmptyCell() || ( hit_data.hit_drop_group_index == 0 ) || ( hit_data.hit_drop_group_index == 1 ) ) //空なら グループインデックスがベルトならマージン0
        {
            beltmargin = 0;
        }
        poss.y = cell_obj.m_rectTransform.anchoredPosition.y + 40f + beltmargin;
        drop_rect.anchoredPosition = poss;
    }


    public void CheckCellInPiont( int side, DropGroup dropg, bool is_dummy )
    {
        // Scans the whole grid whatever the side. For each cell, the first drop object not yet
        // removed whose position lies inside the cell's centre collider is written into the cell
        // and marked removed. Because removed objects are skipped, each object lands in at most
        // one cell and each cell takes at most one object.
        for ( int i = 0; i < _all_cell_state_list.Length; i++ )
        {
            var cell_obj = GetCellObj( i );
            BoxCollider2D _cc = cell_obj.center_collider;
            for ( int n = 0; n < dropg.drop_obj_list.Count; n++ )
            {
                DropObj dropo = dropg.drop_obj_list[ n ];
                if ( dropo.IsRemove == false && _cc.OverlapPoint( dropo.transform.position ) )
                {
                    SetDeproyCellState( cell_obj.all_index, dropo );
                    dropo.SetRemoveState();
                    // Dummy runs place the block but skip the landing effect.
                    if ( is_dummy ) break;
                    PlayLandingEffect( i, dropo.BlockColor );
                    break; //1ブロックずつしか判定しない
                }
            }
        }
    }

    public void TestPutDropGroup( int side, int leftup_index, int rot_val, int[] dummy_dropg_mlparam )
    {
        // The default target is the 2-by-2 square whose top-left is leftup_index, ordered
        // top-left, top-right, bottom-left, bottom-right to match the parameter slots.
        int[] cell_state_indeces = new int[]{
            leftup_index, Board.GetRightIndex( leftup_index, false ), //上LU,RU
            Board.GetDownIndex( leftup_index ), Board.GetDownIndex( Board.GetRightIndex( leftup_index, false ) ) //下LU、RU
        };

        // Rotation works on a copy, so the caller's array is left as it is; the rotated copy
        // decides which slots hold blocks.
        int[] test_dummy_dropg_mlparam = new int[] { dummy_dropg_mlparam[ 0 ], dummy_dropg_mlparam[ 1 ], dummy_dropg_mlparam[ 2 ], dummy_dropg_mlparam[ 3 ] };
        //回転させる ベルトは操作可能だから回転させていいよ
        for ( int i = 0; i < rot_val; i++ )
        {
            DropGroup.RotArrayLeft( ref test_dummy_dropg_mlparam );
        }

        //4マスビルドの場合は特別な計算をする
        int cl_up = leftup_index - ( side * 7 );
        // leftup_index minus side * 7 is used as the column within the side. empty_right is the
        // lowest empty cell of that column, and empty_left is the lowest empty cell of the next
        // column to its right.
        int empty_right	= FindEmptyForColumn( side,     cl_up );
        int empty_left	= FindEmptyForColumn( side, cl_up + 1 );
        // With both bottom slots filled, the square rests on the taller column, the one whose
        // lowest empty cell has the smaller index. If the left column's lowest empty row is 10 and
        // the right's is 12, the bottom row goes to row 10 in both columns and the top row to row
        // 9.
        if ( (test_dummy_dropg_mlparam[ 2 ] != 0) && (test_dummy_dropg_mlparam[ 3 ] != 0) )
        {
            if ( empty_right < empty_left )
            {
                cell_state_indeces = new int[]
                {
                    Board.GetUpIndex( empty_right ), Board.GetRightIndex( Board.GetUpIndex( empty_right ), false ), empty_right, Board.GetRightIndex(empty_right, false),
                };
            }
            else
            {
                cell_state_indeces = new int[]
                {
                    Board.GetUpIndex( Board.GetLeftIndex( empty_left, false ) ), Board.GetUpIndex( empty_left ), Board.GetLeftIndex( empty_left, false ), empty_left,
                };
            }
        }
        else
        {
            // Otherwise, ei1 and ei2 are the landing rows of the two columns, and the square is
            // placed according to which bottom slot holds a block.
            int ei1 = Mathf.FloorToInt( empty_right / 14 );
            int ei2 = Mathf.FloorToInt( empty_left / 14 );
            // With equal rows, the square's bottom row sits on that row, anchored on the left
            // column when slot 2 is filled and on the right otherwise.
            if ( ei1 == ei2 )
            {
                if ( test_dummy_dropg_mlparam[ 2 ] != 0 )
                {
                    cell_state_indeces = new int[]
                    {
                        Board.GetUpIndex( empty_right ), Board.GetRightIndex( Board.GetUpIndex( empty_right ), false ), empty_right, Board.GetRightIndex( empty_right, false ),
                    };
                }
                else if ( test_dummy_dropg_mlparam[ 3 ] != 0 )
                {
                    cell_state_indeces = new int[]
                    {
                        Board.GetUpIndex( Board.GetLeftIndex( empty_left, false ) ), Board.GetUpIndex( empty_left ), Board.GetLeftIndex( empty_left, false ), empty_left,
                    };
                }
            }
            else if ( ei1 < ei2 )
            {
                // Left column taller: with the bottom-left filled, the square rests on the left
                // landing cell. With only the bottom-right filled, the top row moves to the left
                // landing row, so the bottom-right block sits one row lower in the deeper right
                // column.
                if ( test_dummy_dropg_mlparam[ 2 ] != 0 )
                {
                    cell_state_indeces = new int[]
                    {
                        Board.GetUpIndex( empty_right ), Board.GetUpIndex( Board.GetRightIndex( empty_right, false ) ), empty_right, Board.GetRightIndex( empty_right, false ),
                    };
                }
                else if ( test_dummy_dropg_mlparam[ 3 ] != 0 )
                {
                    cell_state_indeces = new int[]
                    {
                        empty_right, Board.GetRightIndex( empty_right, false ), Board.GetDownIndex( empty_right ), Board.GetDownIndex( Board.GetRightIndex( empty_right, false ) ),
                    };
                }
            }
            else
            {
                // Right column taller: this mirrors the case above.
                if ( test_dummy_dropg_mlparam[ 2 ] != 0 )
                {
                    cell_state_indeces = new int[]
                    {
                        Board.GetLeftIndex( empty_left, false ), empty_left, Board.GetDownIndex( Board.GetLeftIndex( empty_left, false ) ), Board.GetDownIndex( empty_left ),
                    };
                }
                else if ( test_dummy_dropg_mlparam[ 3 ] != 0 )
                {
                    cell_state_indeces = new int[]
                    {
                        Board.GetUpIndex( Board.GetLeftIndex( empty_left, false ) ), Board.GetUpIndex( empty_left ), Board.GetLeftIndex( empty_left, false ), empty_left,
                    };
                }
            }
        }

        // Only non-zero slots are written, each decoded into colour and state and flagged as a new
        // drop; if neither bottom slot holds a block, the default square at leftup_index is used.
        for ( int i = 0; i < dummy_dropg_mlparam.Length; i++ )
        {
            if ( test_dummy_dropg_mlparam[ i ] != 0 )
            {
                DropPieceMgr.BlockColor color = ( DropPieceMgr.BlockColor )CellStateData.GetPColor( test_dummy_dropg_mlparam[ i ] );
                DropPieceMgr.BlockState state = ( DropPieceMgr.BlockState )CellStateData.GetPState( test_dummy_dropg_mlparam[ i ] );
                MLSetDeproyCellState( cell_state_indeces[ i ], color, state );
            }
        }
    }


    /// <summary>
    /// 着地エフェクト
    /// </summary>
    /// <param name="dest_cell_index"></param>
    public void PlayLandingEffect( int dest_cell_index, DropPieceMgr.BlockColor block_color )
    {
        // Cat blocks use their own frames, and the sound is the same either way.
        Sprite[] sprite_list = ScenePuzzle.Instance._normal_langin_effect_array;
        if ( block_color == DropPieceMgr.BlockColor.Cat )
        {
            sprite_list = ScenePuzzle.Instance._cat_landing_effect_array;
            SingletonMonoBehaviour< SoundMgr >.Instance.PlaySE( "se_all", "Ui_Block_Put" );
        }
        else
        {
            SingletonMonoBehaviour< SoundMgr >.Instance.PlaySE( "se_all", "Ui_Block_Put" );
        }

        // On the bottom row there is no cell below, so the effect always plays; elsewhere it plays
        // only when the cell below is filled, so a block stopping above a gap shows no effect.
        int down_index = Board.GetDownIndex( dest_cell_index );
        if ( down_index == -1 )
        {
            _all_landing_cell_obj_list[ dest_cell_index ].PlayEffect( sprite_list );
            return;
        }
        var down_cell = GetCellState( down_index );
        //一個下がセル
        if ( down_cell != null && !down_cell.IsEmptyCell() )
        {
            _all_landing_cell_obj_list[ dest_cell_index ].PlayEffect( sprite_list );
        }
    }

	/// <summary>
	/// 移動操作でストップ後、落下処理
	///
	/// E:Fast 瞬間移動
	/// S:Second 二回目の落下
	/// N:None 普通の処理
	/// </summary>
    public Board.State OnCheckBreak( int side_index, BoardCellObj.FallType ftype )
    {
        side_index = GetSideIndex( side_index );
        // With a fall type, lock blocks whose last fall matches it start a chain, and a Second
        // fall lets newly dropped neighbours join; with None, only newly dropped lock blocks start
        // one. The return value is always None.
        if ( ftype != BoardCellObj.FallType.None )
        {
            AllCellStateAction( side_index, false, ( CellStateData cell_state, int all_index ) =>
            {
                if ( cell_state.IsLockBlock() && cell_state.IsLastFall == ftype )
                {
                    CheckBreak( all_index, 1, ( ftype == BoardCellObj.FallType.Second ) );//こっちの動作は固定化処理
                }
            } );
        }
        else
        {
            AllCellStateAction( side_index, false, ( CellStateData cell_state, int all_index ) =>
            {
                if ( cell_state.IsNewDropObj() && cell_state.IsLockBlock() ) //今までずっとnewdropオブジェクトだったら処理
                {
                    CheckBreak( all_index, 1, false );//こっちの動作は固定化処理
                }
            } );
        }
        return Board.State.None;
    }

    public void CheckBreak( int cell_index, int count, bool second )
    {
        // count is the chain depth: 1 for the starting block, which is itself left unchanged, and
        // count + 1 for each neighbour reached.
        if ( count > 1 )
        {
            GetCellState( cell_index ).SetAnimeNextState( count );
        }
        //なにが飛ぶか分からない
        int[] indexs = new int[]
        {
            -1, -1, -1,
            -1, -1,
            -1, -1, -1
        };
        // Neighbours in reading order: three above, then left and right, then three below; the
        // centre-open flag goes to the left/right lookups.
        indexs[ 0 ] = Board.GetUpIndex(cell_index);
        indexs[ 1 ] = Board.GetUpIndex(Board.GetLeftIndex(cell_index, enable_all_space));
        indexs[ 2 ] = Board.GetUpIndex(Board.GetRightIndex(cell_index, enable_all_space));
        indexs[ 3 ] = Board.GetLeftIndex(cell_index, enable_all_space);
        indexs[ 4 ] = Board.GetRightIndex(cell_index, enable_all_space);
        indexs[ 5 ] = Board.GetDownIndex(Board.GetLeftIndex(cell_index, enable_all_space));
        indexs[ 6 ] = Board.GetDownIndex(cell_index);
        indexs[ 7 ] = Board.GetDownIndex(Board.GetRightIndex(cell_index, enable_all_space));


        // The starting block passes the break only straight down, and deeper steps spread to all
        // eight neighbours. For example, a lock block landing on another makes the lower block
        // depth 2, and that block's eight neighbours become depth 3.
        if ( count == 1 )
        {
            for ( int i = 0; i < indexs.Length; i++ )
            {
                if ( i != 6 )
                {
                    indexs[ i ] = -1;
                }
            }
        }

        for ( int i = 0; i < indexs.Length; i++ )
        {
            int now_index = indexs[ i ];
            if ( now_index >= 0 )
            {
                // At depth 1, a newly dropped block below is skipped unless this is the second
                // fall; an empty cell passes this test but fails the lock check.
                CellStateData _csdata = GetCellState(now_index);
                //最初の件だけは２回目の落下では発動しない
                if ( count >= 2 || second || _csdata.IsEmptyCell() || !_csdata.IsNewDropObj() )
                {
                    // Only lock blocks not already animating join, and this check is what stops a
                    // cell from being reached again within a chain.
                    if ( _csdata.IsLockBlock() && !_csdata.IsAnimationState() )
                    {

                        int next_count = count + 1;
                        _csdata.SetAnimeNextState( next_count );
                        CheckBreak( indexs[ i ], next_count, second );
                    }
                }
            }
        }
    }

    public int OnEraseCheck( int side_index )
    {
        int my_side = side_index;
        side_index = GetSideIndex( side_index );
        // The candidate list is cleared per side index, and the colour data per raw side.
        erase_tmp_liset[ side_index ].Clear();
        depry_some_color_list[ my_side ].Clear();

        AllCellStateAction( side_index, false, ( CellStateData cell_state, int all_index ) =>
        {
            if ( cell_state.IsEraseBlock() && !cell_state.IsAnimationState() && !cell_state.IsDisturbBlock() )//色がつながってる時と消えるブロックタイプ
            {
                // Each erasable, non-disturb block that is not animating starts a same-colour
                // search; cells found are marked vanishing during the search, so the rest of a
                // kept group is skipped later as animating.
                List< CellStateData > connect_cell_list = new List< CellStateData >();
                SetBirdFlyOff( all_index, 1, connect_cell_list );
                // Groups under three are reverted: an isolated block gives an empty list and a
                // pair gives two. A group of three or more stays marked and joins the candidate
                // list.
                if ( connect_cell_list.Count < 3 )
                {
                    //繋がってない 相殺取り消し
                    foreach ( var val in connect_cell_list )
                    {
                        val.SetVanishCancel();
                    }
                }
                else
                {
                    //消えることが確定
                    erase_tmp_liset[ side_index ].AddRange( connect_cell_list.ToArray() );
                }
            }
        } );

        //消えるブロックのリストがある時に周りに妨害ブロックがあったらそれを先に消す
        return CheckEraseDisturbBlock( side_index, erase_tmp_liset[ side_index ] ) + erase_tmp_liset[ side_index ].Count;
    }

    /// <summary>
    /// src_indexの値の色に対して横の消える動物をその場で全部消えるように
    /// 設定する移動先の配列を設定する
    /// </summary>
    int SetBirdFlyOff( int src_index, int count, List< CellStateData > erase_index_list )
    {
        // Depth-first search over the four orthogonal neighbours for erasable, non-empty,
        // non-animating blocks of the source's colour. On the top-level call's first match, the
        // source is also added and marked, so the list holds the whole group. For A-B-C in a row
        // starting at A, A and B are added first and the call from B adds C. OnEraseCheck ignores
        // the returned count.
        CellStateData cell_state = GetCellState( src_index );
        int[] check_indexs = new int[]{ -1, -1, -1, -1 };
        check_indexs[ 0 ] = Board.GetUpIndex( src_index );
        check_indexs[ 1 ] = Board.GetLeftIndex( src_index, enable_all_space );
        check_indexs[ 2 ] = Board.GetRightIndex( src_index, enable_all_space );
        check_indexs[ 3 ] = Board.GetDownIndex( src_index );

        for ( int i = 0; i < check_indexs.Length; i++ )
        {
            int new_index = check_indexs[i];
            if ( new_index >= 0 )
            {
                CellStateData _csdata = GetCellState( new_index );
                //同じ色で消えるブロック
                if ( _csdata.IsEraseBlock() && !_csdata.IsEmptyCell() && _csdata.GetColor() == cell_state.GetColor() && !_csdata.IsAnimationState() )
                {
                    if ( count == 1 )
                    {
                        erase_index_list.Add( cell_state );
                        cell_state.SetVanishState();
                    }

                    count++;
                    erase_index_list.Add( _csdata );
                    _csdata.SetVanishState();
                    count = SetBirdFlyOff( new_index, count, erase_index_list );
                }
            }
        }
        return count;
    }

    private int CheckEraseDisturbBlock( int side, List< CellStateData > erase_block_list )
    {
        // Every disturb block orthogonally next to an erased block is set vanishing and counted
        // once per adjacent erased block, so one touching two erased blocks adds 2.
        int rash = 0;
        foreach ( var val in erase_block_list )
        {
            int check_center = val.all_index;
            int[] check_all = new int[ 4 ] { -1, -1, -1, -1 };
            check_all[ 0 ] = Board.GetUpIndex( check_center );
            check_all[ 1 ] = Board.GetLeftIndex( check_center, enable_all_space );
            check_all[ 2 ] = Board.GetRightIndex( check_center, enable_all_space );
            check_all[ 3 ] = Board.GetDownIndex( check_center );
            for ( int i = 0; i < check_all.Length; i++ )
            {
                if ( check_all[ i ] >= 0 )
                {
                    CellStateData _csdata = GetCellState( check_all[ i ] );
                    if ( _csdata.IsDisturbBlock() )
                    {
                        _csdata.SetVanishState();
                        rash++;
                    }
                }
            }
        }
        return rash;
    }

    /// <summary>
    /// 最下段に落とす処理　落下
    /// </summary>
    public Board.State OnFallCheck( int side_index, BoardCellObj.FallType fall_type )
    {
        side_index = GetSideIndex( side_index );
        Board.State result_val = Board.State.None;

        // Compacts each column of the side downward (all 14 columns when the centre is open). Each
        // empty cell from row 13 up to row 1 takes the nearest filled cell above it, which is then
        // emptied. With blocks at rows 5 and 10 and row 13 empty, row 10 moves to 13 and then row
        // 5 moves to 12. The return value is always None.
        int max_count = 14;
        for ( int i = 0, len = max_count; i < len; i++ )
        {
            switch ( side_index )
            {
            case 0:
                if ( i >= 7 ) continue;
                break;
            case 1:
                if ( i < 7 ) continue;
                break;
            case 2:
                break;
            }

            int loop_side_index = i;
            bool enable = true;
            for ( int j = 13; j >= 1; j-- )
            {
                int index1 = 14 * j + loop_side_index;
                var cell1 = GetCellState( index1 );
                if ( cell1.IsEmptyCell() )
                {
                    for ( int k = j; k >= 0; k-- )
                    {
                        int index2 = 14 * k + loop_side_index;
                        var cell2 = GetCellState( index2 );
                        if ( !cell2.IsEmptyCell() )
                        {
                            cell1.CopyAllState( cell2 );
                            // enable is true only for the first block moved in each column.
                            cell1.SetFallAnime( fall_type, index2, enable );
                            cell2.SetEmptyForce();

                            enable = false;
                            break;
                        }
                    }
                }
            }
        }
        return result_val;
    }

    public void ApplyDistub( int side_index, int receive_num,  List< int > first_distub_index_list )
    {
        // Each column gets the fall flag set once per call; later obstructions in the same column
        // pass false.
        bool[] enable_num = new bool[7] { true, true, true, true, true, true, true }; //邪魔ブロックはそれぞれ一つしか降れない
        // The given list is consumed in place by shift, so the caller's list shrinks; with null,
        // the columns come from the attack icons.
        var distub_list = first_distub_index_list;
        if ( distub_list == null )
        {
            DebugLog( side_index, "落下位置がNULLなのですでにある落下アイコンから取得");
            distub_list = SingletonMonoBehaviour< AttackUI >.Instance.GetNormalStateIdxList( side_index );
        }

		// More than 14 incoming blocks play a different sound.
		if ( receive_num > 14 )
		{
			SingletonMonoBehaviour< SoundMgr >.Instance.PlaySE( "se_all", "Ui_Cat2" );
		}
		else
		{
			SingletonMonoBehaviour< SoundMgr >.Instance.PlaySE( "se_all", "Ui_Cat1" );
		}
        for ( int i = 0; i < receive_num; i++ )
        {
            int colmun_side = distub_list.shift();
            // Each obstruction goes to the lowest empty cell of the next listed column; for a full
            // column, FindEmptyForColumn returns the filled top cell, and no obstruction is
            // placed.
            int empty_index = FindEmptyForColumn( side_index, colmun_side ); //その指定位置が空じゃなかったら一つ上に行ってもらう
            var cell_state = GetCellState( empty_index );
            if ( cell_state.IsEmptyCell() )
            {
                cell_state.SetDisturbState();
                // The column number is passed as the fall source index.
                cell_state.SetFallAnime( BoardCellObj.FallType.Second, colmun_side, enable_num[ colmun_side ] );
                enable_num[ colmun_side ] = false;
            }
            else
            {
                Debug.Log("空きじゃないところを指定してきた"); //バグ
            }
            //新しい列になったのでリストを入れ替え
            if ( distub_list.Count == 0 )
            {
                // When the list runs out, a new order of the seven columns is shuffled with the
                // side's own random stream (index side + 2), so the next seven obstructions visit
                // each column once.
                int[] replace_list = new int[] { 0, 1, 2, 3, 4, 5, 6 };
                int rand_val = side_index + 2;
                RandomPick.Shuffle( ref replace_list, PseudoRandom.MersenneTwister.GetSideInstanse( ( PseudoRandom.MersenneTwister.eIndex )rand_val ) );
                distub_list = new List< int >( replace_list );
            }
        }
    }

    public void UpdateAttackUI( int my_side, int add_vanish_num, int combo_num )
    {
        //1Pから受け取った消した数３以上は固定化させたい。＝　アタック数を更新する
        //3とか >> 今の攻撃数
        List< int > update_list = new List< int >();

        int distube_num = 0;
        // AddDistube returns the count shown by SetAttackNum and, through distube_num, how many
        // columns to pull for icons.
        int num = board_ones[ my_side ].AddDistube( add_vanish_num, combo_num, out distube_num ) ;
        ScenePuzzle.Instance.SetAttackNum( my_side, num );
        // On the first attack, columns are ordered by their lowest empty cell index through the
        // SortedDictionary, so taller columns come first; each column has its own index, so keys
        // cannot collide.
        if ( board_ones[ my_side ].first_distube_pos_index_list_copy == null && num > 0 )
        {
            SortedDictionary< int, int > dic = new SortedDictionary< int, int >();
            for ( int i = 0; i < 7; i++ )
            {
                int si = FindEmptyForColumn( my_side, i );
                dic.Add( si, i );
            }
            board_ones[my_side].SetDistubPosList( dic );
        }

        // Pulls up to distube_num columns from the front of the board's list and stops early if
        // the list runs out.
        for ( int i = 0; i < distube_num; i++ )
        {
            if ( board_ones[ my_side ].first_distube_pos_index_list_copy.Count == 0 )
            {
                break;
            }
            update_list.Add( board_ones[ my_side ].first_distube_pos_index_list_copy.shift() ); //先頭を取得し削除する
        }

        //現在の攻撃数はアニメーションをスタートした時点で決まっているので安心してくださいここの塊が落ちていくって感じがよいのかも
        //更新したバーにアタックカウント、落下場所計算、プレイ終了時に攻撃を取る　と分ける
        SingletonMonoBehaviour< AttackUI >.Instance.SetAttackIconColumn( my_side, update_list );
    }

    /// <summary>
    /// 攻撃　相手に情報を送る
    /// </summary>
    /// <param name="call_side"></param>
    /// <param name="cat_vanish_sum"></param>
    public void RequestDistube( int call_side, int cat_vanish_sum, int last_combo_num )
    {
        // Obstructions always go to the other player's board; a call_side of 2 maps to side 0.
        int request_side = GetOpponentSide( call_side );
        board_ones[ request_side ].SetDisturb( cat_vanish_sum, last_combo_num );
    }

    public int FindEmptyForColumn( int side, int colmun )
    {
        // Scans the column from the bottom up and returns the first empty cell; for side 1, column
        // 2, the first index tried is 13 * 14 + 7 + 2 = 191. A full column returns its top cell, 7
        // * side + column, which is filled.
        for ( int i = 13; i >= 0; i-- )
        {
            //高さ　< 0 な = インデックスは　１４の倍数が一つの列
            //左側の　0 * 7 = 0　右側の値　１　* 7 = 7 がMAX 
            //0 = 0,7
            //1 = 14,22
            int index = ( i * 14 ) + ( 7 * side ) + colmun;
            if ( GetCellState( index ).IsEmptyCell() )
            {
                return index;
            }

        }
        return ( 7 * side ) + colmun;
    }

    /// <summary>
    /// 範囲内で一番高い位置を返す（割合の計算に使用する)
    /// </summary>
    /// <param name="side"></param>
    /// <returns></returns>
    public int GetHeightIndex( int side )
    {
        // Returns the topmost filled row (all_index / 14, with 0 at the top) of the side, or 999
        // when the side is empty.
        int mini_y = 999; //初期値は一番下かな
        AllCellStateAction( side, false, ( CellStateData cell_state, int all_index ) =>
        {
            if ( !cell_state.IsEmptyCell() )
            {
                int yy = Mathf.FloorToInt( all_index / 14 );
                if ( yy < mini_y )
                {
                    mini_y = yy;
                }
            }
        } );

        return mini_y;
    }

    /// <summary>
    /// この場所にドロップグループを配置可能かどうだけファーストフォールをしてから置けるかどうかを調べる
    /// </summary>
    public bool IsCanPutDropGroup( int side, int left_up_index, int rot_idx, float[] drop_data )
    {
        int[] drop = new int[ drop_data.Length ];
        for ( int pass_count = 0; pass_count < drop_data.Length; pass_count++ )
        {
            drop[ pass_count ] = ( int )drop_data[ pass_count ];
        }
        // Each step rotates the four slots (top-left, top-right, bottom-left, bottom-right): {a,
        // b, c, d} becomes {b, d, a, c}.
        for ( int n = 0; n < rot_idx; n++ )
        {
            int tmp = drop[ 0 ];
            drop[ 0 ] = drop[ 1 ];
            drop[ 1 ] = drop[ 3 ];
            drop[ 3 ] = drop[ 2 ];
            drop[ 2 ] = tmp;
        }

        int[] cell_state_indeces = new int[]{
            left_up_index, Board.GetRightIndex( left_up_index, false ), //上LU,RU
            Board.GetDownIndex( left_up_index ), Board.GetRightIndex( Board.GetDownIndex( left_up_index ), false ) //下LU、RU
        };
        // Fails only when a slot holding a block maps to a filled cell, skipping negative indices;
        // no falling is simulated.
        for ( int i = 0; i < cell_state_indeces.Length; i++ )
        {
            if ( cell_state_indeces[ i ] >= 0 )
            {
                if ( ( drop[ i ] > 0 ) && !GetCellState(cell_state_indeces[i]).IsEmptyCell() )
                {
                    return false;
                }
            }
        }
        return true;
    }

    public bool IsAllClearArea( int side )
    {
        // True when every filled cell of the side is vanishing, and also when the side is empty.
        bool result = true;
        AllCellStateAction( side, false, ( CellStateData cell_state, int all_index ) =>
        {
            if ( !cell_state.IsEmptyCell() && cell_state.anime_state != BoardCellObj.State.Vanish )
            {
                result = false;
            }
        } );
        return result;
    }

    /// <summary>
    /// 起点と終点の列が供　3つ以上かつ終点がまだ調べてないリストに無い時
    /// </summary>
    /// <param name="src_index"></param>
    /// <param name="top_index"></param>
    public void CheckDeproySomeColor( int src_index, int top_index, ref SomeColorData some_color_data )
    {
        // Walks same-coloured neighbours from src_index and records visited cells in the shared
        // data; cat sources stop at once. top_index 0 means no group yet, so the first matched
        // pair creates a group keyed by the starting cell with count 2, and each further match
        // adds 1. For A-B-C in a row from A, A-B creates group A, then the call from B adds C,
        // giving 3.
        var cell_state = GetCellState( src_index ); //起点のカラー
        if ( cell_state.block_color == DropPieceMgr.BlockColor.Cat )
        {
            return; //ネコだったら返却
        }

        int[] check_indexs = new int[ 4 ] { -1, -1, -1, -1 };
        check_indexs[ 0 ] = Board.GetUpIndex( src_index );
        check_indexs[ 1 ] = Board.GetLeftIndex( src_index, enable_all_space );
        check_indexs[ 2 ] = Board.GetRightIndex( src_index, enable_all_space );
        check_indexs[ 3 ] = Board.GetDownIndex( src_index );

        for ( int i = 0; i < check_indexs.Length; i++ )
        {
            int now_index = check_indexs[ i ];
            if ( now_index >= 0 )
            {
                CellStateData _csdata = GetCellState( now_index );
                //同じ色の動物だったら
                if ( !_csdata.IsEmptyCell() &&
                    !some_color_data.check_cell_index_list.Contains( now_index ) &&
                    _csdata.GetColor() == cell_state.GetColor() )
                {
                    // A neighbour already in the visited list is never matched again, which ends
                    // the recursion.
                    if ( !some_color_data.check_cell_index_list.Contains( src_index ) )
                    {
                        some_color_data.check_cell_index_list.Add( src_index );
                    }
                    if ( !some_color_data.check_cell_index_list.Contains( now_index ) )
                    {
                        some_color_data.check_cell_index_list.Add( now_index );
                    }

                    //最初の判定を行う
                    if ( top_index == 0 )
                    {
                        SomeColorDataOne ss = new SomeColorDataOne();
                        //存在しない場合は追加する
                        some_color_data.group_dic_list.Add( src_index, ss );
                        top_index = src_index;
                    }
                    else
                    {
                        some_color_data.group_dic_list[ top_index ].count++; //消していいリストに入れられてかつすでに発光を決めている場合は＋１
                    }
                    CheckDeproySomeColor( now_index, top_index, ref some_color_data );
                }
            }
        }
    }
    /// 消していいリストに入れられていた時点で発光色決め確定
    public class SomeColorData
    {
        /// <summary>
        /// The visited cells are shared across a whole search, and groups are keyed by the cell
        /// where they started.
        /// </summary>
        public List< int > check_cell_index_list;
        public Dictionary< int, SomeColorDataOne > group_dic_list;

        public SomeColorData()
        {
            check_cell_index_list = new List< int >();
            group_dic_list = new Dictionary< int, SomeColorDataOne >();
        }

        public void Clear()
        {
            check_cell_index_list.Clear();
            group_dic_list.Clear();
        }
    }

    public class SomeColorDataOne
    {
        public int count;
        public SomeColorDataOne()
        {
            // Starts at 2 because a group is only created once a matching pair is found.
            count = 2;
        }
    }

    public void SetEnablePiceColor( int side, int cflag, int bflag )
    {
        board_ones[ side ].enable_color_flag = cflag;
        board_ones[ side ].enable_block_flag = bflag;
    }

    public int CalcWallSomeBlockNum( int side )
    {
        // Counts filled cells in the two columns beside the centre: columns 5 and 6 for side 0,
        // and the right half's columns 0 and 1 (grid columns 7 and 8) for side 1, at most 28 in
        // all.
        int[ , ] wall_check_data = new int[ , ] { { 5, 6 }, { 0, 1 } };
        int result = 0;
        for ( int n = 0; n < 2; n++ )
        {
            int xi = wall_check_data[ side, n ];
            for ( int i = 13; i >= 0; i-- )
            {
                //高さ　< 0 な = インデックスは　１４の倍数が一つの列
                //左側の　0 * 7 = 0　右側の値　１　* 7 = 7 がMAX 
                //0 = 0,7
                //1 = 14,22
                int index = ( i * 14 ) + ( 7 * side ) + xi;
                if ( !GetCellState( index ).IsEmptyCell() )
                {
                    result++;
                }
            }
        }
        return result;
    }

    public int CheckBgmMode()
    {
        if ( SingletonMonoBehaviour< StageMgr >.Instance.PlayMode == StageMgr.ePlayMode.Tokoton )
        {
            // Indices below 84 are the top six rows (6 * 14). In Tokoton mode, only cells passing
            // Board.IsLeftIndex are checked; otherwise both halves are. It returns 1 at the first
            // filled cell and 0 otherwise, reading the owned grid directly rather than the
            // reference array.
            for ( int i = 0; i < 84; i++ )
            {
                if ( Board.IsLeftIndex( i ) && !_all_cell_state_list[i].IsEmptyCell() )
                {
                    return 1;
                }
            }
            return 0;
        }
        else
        {
            for ( int i = 0; i < 84; i++ )
            {
                if ( !_all_cell_state_list[ i ].IsEmptyCell() )
                {
                    return 1;
                }
            }
        }
        return 0;
    }
}
