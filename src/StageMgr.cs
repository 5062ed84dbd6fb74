using UnityEngine;
using System.Collections;
using System.Collections.Generic ;
using System;
using System.Linq;
#if UNITY_ANDROID
using System.Runtime.InteropServices;
#endif

using Unity.Barracuda ;

using PseudoRandom;

public class StageMgr : SingletonMonoBehaviour<StageMgr>
{

    public enum Side : int
    {
        P1,
        P2,
        Max
    }

    /// <summary>
    /// Character indexes that the puzzle screen lays out differently.
    /// </summary>
    public enum eChara : int
    {
        Toko = 0,
    }


    public enum ePlayMode : int
    {
        Normal,
        Versus,

        Tokoton,
        OnlineVersus ,
    };
    
    [SerializeField][Custom.Disable]private int playerNum = 1;
    [SerializeField][Custom.Disable]private DramaData.AllData _stage_all_data ;

    readonly public float[] Difficulty_Speed = { 0.5f, 1f, 1.5f, 2f } ;
    readonly public float[] AttackDistubeCoefficient = { 0.5f, 1f, 1.5f, 2f } ;

    public void LoadXcelData()
    {
        string a = SingletonMonoBehaviour<JsonFileMgr>.Instance.GetJsonString("stage_list") ;

        _stage_all_data = JsonUtility.FromJson<DramaData.AllData>(a) ;
        InitVSStage() ;
       
    }
    
    protected override void OnCreate()
    {
        Debug.Log("乱数シード通常初期化");
        MersenneTwister.Create((ulong) (UnityEngine.Random.value * uint.MaxValue)) ;
        InitCottonColorWork();
    }

    public void SetMTSeed( uint seed_1, uint seed_2 )
    {
        Apm3Debug.AddLog(string.Format("ランダム初期化:{0}/{1}", seed_1, seed_2)) ;
        MersenneTwister.SetSeed(MersenneTwister.eIndex.P1Drop, seed_1 );
        MersenneTwister.SetSeed(MersenneTwister.eIndex.P2Drop, seed_2 );

        MersenneTwister.SetSeed( MersenneTwister.eIndex.P1Distube , seed_1 ) ;
        MersenneTwister.SetSeed( MersenneTwister.eIndex.P2Distube , seed_2 ) ;
    }
    public int PlayerNum{ get { return playerNum; }}
    void SetPlayerNum( int n ){ playerNum = n; }
    [SerializeField][Custom.Disable]private ePlayMode now_play_mode;
    public ePlayMode PlayMode{ get { return now_play_mode; }}

    public void SetPlayMode( ePlayMode pm ){

        switch( pm )
        {
            case ePlayMode.Normal:
            case ePlayMode.Tokoton:
                case ePlayMode.OnlineVersus:
                SingletonMonoBehaviour<StageMgr>.Instance.SetPlayerNum( 1 );
                break;
            case ePlayMode.Versus:
                SingletonMonoBehaviour<StageMgr>.Instance.SetPlayerNum( 2 );
                break;
        }
        

        now_play_mode = pm ;
    }
    
	public float GetDifficltySpeed( int now_difficulty ) 
	{
        if ( 0 <= now_difficulty && now_difficulty < Difficulty_Speed.Length )
        {
            return Difficulty_Speed[ now_difficulty ] ;
        }
        Debug.Log( "<color=red>難易度が範囲外</color>") ;
        return 1.0f ;
    }
    public float GetDifficltyAttack(int now_difficulty)
    {
        if ( 0 <= now_difficulty && now_difficulty < AttackDistubeCoefficient.Length )
        {
            return AttackDistubeCoefficient[ now_difficulty ] ;
        }
        Debug.Log( "<color=red>攻撃係数設定が範囲外</color>") ;
        return 1.0f ;
    }

    /// <summary> 今のステージ（０オリジン）</summary>
    [SerializeField][Custom.Disable][Tooltip("今のステージ（０オリジン）")]private int now_stage;

    public int NowStageNum{ get { return now_stage ; }}


    void ReestStage()
    {
        now_stage = 0 ;
    }

    void NestStage()
    {
        now_stage ++ ;
    }

    public void SetAdvertiseStage()
    {
        now_stage = 8 ;
        puzzle_stage_id = UnityEngine.Random.Range( 1, 9 ) ;
    }

    /// <summary>ゲームシーンの背景No参照用(1~8)</summary>
    [Tooltip("ステージ背景ID(1~8)")][SerializeField][Custom.Disable]private int puzzle_stage_id;
    public int StageBgID{
        get {
                    return puzzle_stage_id ;
        }
    }

    public DramaData.CharaData GetStageCharaData( int my_chara_id )
    {
        string chara_str = "chara_" + my_chara_id ;
        foreach ( DramaData.CharaData stage_data in _stage_all_data.data_list )
        {
            if ( stage_data.name.Equals( chara_str))
            {
                return stage_data ;
            }
        }
        Debug.LogError( "キャラのステージデータが無いよ" + chara_str ) ;
        return null ;
    }

    public DramaData.StageData GetStageData( int my_chara_id, int stage_num )
    {
        DramaData.CharaData chara = GetStageCharaData( my_chara_id ) ;
        if ( chara == null ) return null ;
        if ( stage_num >= chara.stage_list.Count ) return null ;
        return chara.stage_list[ stage_num ] ;
    }

    public int OpponentCharaID( int my_chara_id, List<int> chara_list, out int index )
    {
        int opponent_id = GetStageData( my_chara_id, NowStageNum ).opponent ;
        index = 0 ;
        if( ( chara_list != null ) && ( chara_list.Count > 0 ))
        {
            for( int loop=0; loop<chara_list.Count; loop++ )
            {
                if( opponent_id == chara_list[ loop ] ) index = loop ;
            }
        }
        return opponent_id ;
    }

    public bool SetDbgDrama( int chara_id, int stage_num ){
        return true;
    }

    void SetNextDrama( string drama_file  )
    {
        SceneDrama.load_drama_file = string.Copy( drama_file )  ;
    }

    public int Init1PStage( int player_1_chara, List<int> chara_list )
    {

        ReestStage() ;

        int index = -1 ;
        OpponentCharaID( player_1_chara, chara_list, out index ) ;

        DramaData.StageData stage_data = GetStageData( player_1_chara, NowStageNum ) ;

        SetNextDrama( stage_data.drama_file ) ;
        Set2PChara( stage_data.opponent ) ;

        puzzle_stage_id = stage_data.stage_bg_id ;


        return index ;
    }

    // 初期化とは切り離す
    public void SetNextStage(  )
    {
        NestStage();   
        DramaData.StageData stage_data = GetStageData( Get1PChara(), NowStageNum ) ;
        SetNextDrama( stage_data.drama_file ) ;
        Set2PChara( stage_data.opponent ) ;

        puzzle_stage_id = stage_data.stage_bg_id ;
    }

    public bool IsEndStory(){
        return Get2PChara() == -1 ;
    }

    //PlayerPrefで保存する時に1始まりになっていることに注意して。
    static int[] selectCharIndex = { 1,1 };
    

    public Sprite GetStageBgSprite()
    {
        return SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite( string.Format("adv_BG_{0}_1",puzzle_stage_id) );
    }

    public void InitVSStage()
    {
        puzzle_stage_id = UnityEngine.Random.Range(1,9) ;

        var pad = SingletonMonoBehaviour<PadMgr>.instance.GetPad(0) ;
        if( pad.GetKeyPress( PadData.eBtn.ALeft ) )
        {
            puzzle_stage_id = 3 ;
        }
        else if( pad.GetKeyPress( PadData.eBtn.ARight ) )
        {
            int[] bg_list = new int[] { 1, 3, 5, 7 } ;
            int rand_pos = UnityEngine.Random.Range( 0, bg_list.Length ) ;
            puzzle_stage_id = bg_list[ rand_pos ] + 1 ;
        }
    }

    public void InitDbgFlag()
    {
        
    }

    // ONNX ロード処理━━━━---
    bool is_onnx_load_end ;
    public bool IsOnnxLoadEnd{ get { return is_onnx_load_end ; }}

    CpuOnnxData cpu_onnx_model ;
    public CpuOnnxData GetLoadCpuOnnxData { get { return cpu_onnx_model ; }}
    public CpuOnnxData[] _cpu_onnx_data_array ;

    public IEnumerator LoadOnnx()
    {
        DateTime start_time = DateTime.Now ;

        is_onnx_load_end = false ;

        _cpu_onnx_data_array = new CpuOnnxData[ 3 ] ;

        for( int loop = 0; loop <= 2; loop ++ )
        {
            int onnx_level = 3 + loop ;
            string asset_name = string.Format( "cpu_onnx_level_{0}", onnx_level ) ;
            FileLoader asset_onnx = FileLoader.LoadAssetBundle( asset_name + ".asb" ) ;
            yield return new WaitWhile( () => asset_onnx.assetBundle == null ) ;
            yield return null ;
            yield return StartCoroutine( asset_onnx.LoadObjectCore( asset_name ) ) ;

            GameObject onnx_obj = Instantiate( asset_onnx.GetObject<GameObject>( asset_name ) ) ;
            onnx_obj.transform.SetParent( this.transform ) ;
            asset_onnx.UnloadAseetBundle() ;
            
            _cpu_onnx_data_array[ loop ] = onnx_obj.GetComponent<CpuOnnxData>() ;
        }
        is_onnx_load_end = true ;

    }

    public CpuOnnxData GetONNXData( int stage_num )
    {
        if ( stage_num == 2 || stage_num == 3 || stage_num == 4 )
        {
            return _cpu_onnx_data_array[ stage_num - 2 ] ;
        }
        else{
            Debug.Log( "ONNXデータなし" ) ;
            return null ;
        }
    }


    //---
    public int Get1PChara(){
        return selectCharIndex[ 0 ];
    }

    public int Get2PChara(){
        return selectCharIndex[ 1 ];
    }

    public bool IsSelectCotton( Side player_idx )
    {
        return selectCharIndex[ (int)player_idx ] == Board.COTTON_CHARA_IDX ;
    }

    void Set2PChara( int chara_id  ){
        selectCharIndex[ 1 ] = chara_id ;
    }

    [SerializeField]private int[] selectSkinIndex = new int[ 2 ] ;
    public void SetSelectData( Side s, int cid, int skin = 0 ){
        selectCharIndex[ (int)s ] = cid ;
        selectSkinIndex[ (int)s ] = skin ;
    }
    
    public static int GetSelectCharaIndex(Side s){
        return selectCharIndex[ (int)s ] ;
    }
    public string GetSelectCharaSpineName( Side s ){

        int index = selectCharIndex[ (int)s ] ;

        if ( index == 0 ) index = 1 ; // ガルーダ 

        return "chara_" + index.ToString() ;
    }

    public int getSelectSkinID( Side s )
    {
        //ゲストキャラだけはBGに依存せず、スキン２で決め打ち。
        if( PlayMode == ePlayMode.Normal && GetSelectCharaIndex( s ) == Board.COTTON_CHARA_IDX )
        {
            return 1 ;
        }
        int skin_id = GetSkinIDbyStageID( puzzle_stage_id ) ;
        return skin_id ;
    }

    public int GetSkinIDbyStageID( int stage_id )
    {
        if ( stage_id - 1 < 0 ) stage_id = 1 ;

        return Board.STAGE_SKIN_IDX_ARRAY[ stage_id - 1 ]  ;
    }

    /// <summary>
    /// 本来必要なキャラ以外に追加でロードする奴。キャラ指定用
    /// </summary>
    public int GetLoadExtraChara( Side s ){
        if ( GetSelectCharaIndex( s ) == Board.COTTON_CHARA_IDX ) return 10 ;

        return -1 ;
    }

    

    // uusage Versusマッチ時に自身が使っているキャラ
    [SerializeField][Custom.Disable]int select_online_use_chara_index = 1 ; 

    public bool IsSelectCharaColor( Side side , DropPieceMgr.BlockColor src_color )
    {
        if( Board.CHARA_MY_COLOR_ARRAY[ GetSelectCharaIndex( side ) ] == src_color ) return true ;
        
        return false ;
    }
    

    public int OnlineVSUseChara
    {
        get{ return select_online_use_chara_index ; }
        set{ select_online_use_chara_index = value ; }
    }

    // 綿ブロックの出現ブロック色の管理
    [SerializeField][Custom.Disable]private GameDataXcelObj.BlockArrivalSheet cotton_color_arrival_data ;
    public const int MY_COTTON_ARRIVAL_COLOR_INDEX = 2 ;

    private void InitCottonColorWorkSide( int side )
    {
        cotton_color_arrival_data.data_list[ side ].arrival_val_array = new int[ 7 ] { 1,1,1,1,1,1,1 } ;
    }

    private void InitCottonColorWork()
    {
        cotton_color_arrival_data = new GameDataXcelObj.BlockArrivalSheet() ;
        cotton_color_arrival_data.data_list = new List<GameDataXcelObj.BlockArrivalData>() ;
        for( int loop = 0; loop < 3; loop ++ )
        {
            GameDataXcelObj.BlockArrivalData data = new GameDataXcelObj.BlockArrivalData() ;
            data.arrival_val_array = new int[ 7 ]{ 1,1,1,1,1,1,1 } ;
            cotton_color_arrival_data.data_list.Add( data ) ;
        }
    }

    public void RandomCottonBlockColor( Side side )
    {
        List<int> work_list = new List<int>( new int[7]{ 0,1,2,3,4,5,6 }) ;
        work_list = work_list.OrderBy(a => Guid.NewGuid()).ToList();

        cotton_color_arrival_data.data_list[ (int)side ].arrival_val_array = new int[ 7 ] ;
        for( int loop = 0; loop < 4; loop ++ ) // 新ルールの色数で決め打つ ※4色
        {
            cotton_color_arrival_data.data_list[ (int)side ].arrival_val_array[ work_list[ loop ] ] = 1 ; 
        }
    }

    public void CopyMyCottonArrivalColor()
    {
        for( int loop = 0; loop < 7; loop ++ )
        {
            cotton_color_arrival_data.data_list[ MY_COTTON_ARRIVAL_COLOR_INDEX ].arrival_val_array[ loop ] = cotton_color_arrival_data.data_list[ 0 ].arrival_val_array[ loop ] ;
        }
    }

    public void RestorMyCottonArrivalColor()
    {
         for( int loop = 0; loop < 7; loop ++ )
        {
            cotton_color_arrival_data.data_list[ 0 ].arrival_val_array[ loop ] = cotton_color_arrival_data.data_list[ MY_COTTON_ARRIVAL_COLOR_INDEX ].arrival_val_array[ loop ] ;
        }
    }

    public bool IsEnableCottonRandomArrivalColor( int side )
    {
        GameDataXcelObj.BlockArrivalData data = GetCottonColorArrivalData( side ) ;

        for( int loop = 0; loop < data.arrival_val_array.Length; loop ++ )
        {
            if ( data.arrival_val_array[ loop ] == 0 )
            {
                return false ;
            }
        }
        
        return true ;
    }

    public void ResetCottonBlockColor( int side )
    {
        InitCottonColorWorkSide( side ) ;
    }
    
    public GameDataXcelObj.BlockArrivalData GetCottonColorArrivalData( int side )
    {
        return  cotton_color_arrival_data.data_list[ side ];
    }
    
    public void SetCottonArrivalColorFlag( Side side , bool[] flags )
    {
        string[] color_str = new string[]{ "赤", "黃", "青", "桃", "緑", "黒", "白" }; 

        string mes = "" ;
        InitCottonColorWorkSide( (int)side ) ;
        for( int loop = 0; loop < flags.Length; loop ++ )
        {
            cotton_color_arrival_data.data_list[ (int)side ].arrival_val_array[ loop ] = flags[ loop ] == true ? 1 : 0 ;
            
            if( cotton_color_arrival_data.data_list[ (int)side ].arrival_val_array[ loop ] != 0 )
            {
                mes += color_str[loop] + " " ;

            }
        }
        
        Apm3Debug.AddLog( "出現色:" + side.ToString() + " " + mes ) ;
    }
}
