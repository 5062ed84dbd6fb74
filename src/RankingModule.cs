/*
 * Sends play scores and fetches online ranking lists, caching the converted rows per category.
 * OnCreate runs Init, which creates four cache slots and adds the Apm3ABaaSGsModule that does the
 * downloads, so Init must run before GetRanking. GetRanking either answers from a filled cache
 * slot one frame later, or requests records and passes the reply through OnGetRanking and
 * ConvNexToDispData to the stored callback. SendRanking checks IsUploadLimit before handing score,
 * time, combo and the P1 character to Apm3Module. Only the most recent callback of each kind is
 * kept.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;
using System.Security.Policy;

using NexPlugin;
using NexPlugin.Ranking2;

using static ABaaSGs;

/// <summary>
/// プレイスコア送信を管理。
/// </summary>
public class RankingModule : SingletonMonoBehaviour<RankingModule>
{
    /// <summary>
    /// 列挙　状態
    /// </summary>
    public enum eState
    {
        None,
        Init,
        Idole
    }

    /// <summary>
    /// 列挙　NEX結果定数
    /// </summary>
    public enum eNexRet
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success,
        /// <summary>
        /// NEx内部エラー
        /// </summary>
        NexError,
        /// <summary>
        /// リミットエラー
        /// </summary>
        Limit,
    }

    /// <summary>
    /// Each value serves as the server ranking id in GetRanking and, minus one, as a cache slot
    /// index. Total maps to slot 0, Score to 1, Time to 2 and Combo to 3, matching the four slots
    /// Init creates.
    /// </summary>
    public enum eCategory
    {
        None = 0, 
        Total = 1, 
        Score = 2, 
        Time, 
        Combo, 
        Eat, 
        Max,
        Debug = 10, 
    }

    public const int DISP_ITEM_NUM = 10;
	public const int DOWNLOAD_LIMIT_SECOND = 60;
	public const int DOWNLOAD_LIMIT_COUNT = 20;
	/// <summary>
	/// Upload throttle: once 10 sends have been counted, further sends are refused until 60 seconds
	/// have passed since the last recorded send.
	/// </summary>
	public const int UPLOAD_LIMIT_SECOND = 60;
	public const int UPLOAD_LIMIT_COUNT = 10;
	public const int RANKING_DATA_RECYCLE_TIME = 20;

    private Apm3ABaaSGsModule _abaasgs_modue;

    /// <summary>
    /// DateTime(0) is the earliest possible time, so the first elapsed-time check always sees a
    /// very large gap.
    /// </summary>
    private System.DateTime _download_time = new DateTime( 0 );
    private int _download_count = 0;
    private System.DateTime _upload_time = new DateTime( 0 );
    private int _upload_count = 0;

    /// <summary>
    /// One cache slot, holding the converted rows and the time they were stored; a null list marks
    /// an empty slot.
    /// </summary>
    [Serializable]
    public class CatchData
    {
        public List<RankingData.DispRankData> disp_data_list ;
        public System.DateTime last_time ;
    }
    [SerializeField][Custom.Disable]private CatchData[] _catch_data_list;

    private void DBGLOG(string func, string mes)
    {
    }

    protected override void OnCreate()
    {
        Init();
    }

    public void Init()
    {
        _download_time = new DateTime( 0 );
        _download_count = 0;
        _download_time = new DateTime( 0 );
        _upload_count = 0;

        // Four slots, indexed by eCategory value minus one. Each starts with a null list and
        // last_time set to DateTime(0).
        _catch_data_list = new CatchData[ 4 ] ;
        for( int loop = 0; loop < _catch_data_list.Length; loop ++ )
        {
            CatchData data = new CatchData() ;
            data.last_time = new DateTime( 0 ) ;
            data.disp_data_list = null ;
            _catch_data_list[ loop ] = data ;
        }

        // The download module is added to this same GameObject and initialised at once; GetRanking
        // calls it directly.
        _abaasgs_modue = base.gameObject.AddComponent<Apm3ABaaSGsModule>();
        _abaasgs_modue.Init();
    }

    public bool IsRunning()
    {
        // Queries the module's singleton instance rather than the _abaasgs_modue field.
        if (SingletonMonoBehaviour<Apm3ABaaSGsModule>.Instance.IsRuning())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true only when two conditions both hold: fewer than 60 seconds have passed since
    /// _upload_time, and _upload_count is 10 or more. For example, 30 s after a send with a count
    /// of 10 the send is limited, but 61 s after it is not.
    /// </summary>
    public bool IsUploadLimit()
    {
        // 数値を送信していないし、前回送信した時間より 再チャレンジ許容値より大きい場合は健常とみなす。
        if( ( DateTime.Now - _upload_time ).TotalSeconds < UPLOAD_LIMIT_SECOND && this._upload_count >= UPLOAD_LIMIT_COUNT )
        {
            return true ;
        }

        return false;
    }
    public bool EnableAdvertiseData( int idx = 0 )
    {
        // Uses the same test as IsCacheEnable: a slot counts as filled when it holds any list,
        // even an empty one, and last_time is not consulted.
        if( _catch_data_list[ idx ] != null 
            && _catch_data_list[ idx ].disp_data_list != null 
            )
        {
            return true ;
        }
        return false ;
    }
    bool IsCacheEnable( int idx = 0 )
    {
        if( _catch_data_list[ idx ] != null 
            && _catch_data_list[ idx ].disp_data_list != null 
            )
        {
            return true ;
        }
        return false ;
        
    }

    /// <summary>
    /// Returns the slot's list reference itself, so callers share the cached rows.
    /// </summary>
    List<RankingData.DispRankData> GetRankingCach( int idx = 0 )
    {
        return _catch_data_list[ idx ].disp_data_list ;
    }

    /// <summary>
    /// Stamps last_time with the moment of storing. The default is slot 0; OnGetRanking stores
    /// download results in the requested category's slot.
    /// </summary>
    public void SetRankingCache( List<RankingData.DispRankData> src_data, int idx = 0 )
    {
        var cach_data = _catch_data_list[ idx ] ;
        cach_data.disp_data_list = src_data ;
        cach_data.last_time = DateTime.Now ;
    }

    public void SetRankingGetParam( uint get_offset, uint get_num, Ranking2Mode need_mode )
    {
    }

    public eNexRet GetRanking( eCategory need_category , System.Action<eNexRet, List<RankingData.DispRankData>> comp_act )
    {
        DBGLOG( MethodBase.GetCurrentMethod().Name, "ランキング取得開始:" + need_category.ToString() ) ;

        this.ranking_get_action = comp_act;

        // Total (1) maps to slot 0, and Score (2) maps to slot 1.
        int cache_idx = (int)need_category -1 ;
        this.ranking_get_cache_idx = cache_idx ;
        // A filled slot skips the network entirely. The callback still runs one frame later, so
        // callers get the same deferred timing as a download.
        if( IsCacheEnable( cache_idx ) )
        {
            this.StartCoroutine( this.LastSuccessRankingCallback( cache_idx ) );
            return eNexRet.Success;
        }
        ABaaSGs.SendRankingAll ranking = new ABaaSGs.SendRankingAll() ;
        ranking.rankings = new SendRankingAll_Ranking[ 1 ] ;
        
        ranking.rankings[ 0 ] = new SendRankingAll_Ranking() ;
        ranking.rankings[ 0 ].ranking_id = (int)need_category ; // コードとカウント別。確認してから渡す。
        ranking.rankings[ 0 ].type = 0 ;  // 倍率
        ranking.rankings[ 0 ].filter1 = 0 ;  // 事前にsdkの実装を見直したら、不要な値。
        ranking.rankings[ 0 ].filter2 = 0 ;  // 事前にsdkの実装を見直したら、不要な値。
        ranking.rankings[ 0 ].filter3 = 0 ;  // 非表示のデバック値の予定。
        // Asks for up to 100 records for the single ranking in this request; ConvNexToDispData
        // reads that ranking at index 0.
        ranking.rankings[ 0 ].count = 100 ;
        ranking.rankings[ 0 ].user_filter = null ;

        // The JSON is parsed only on success. On failure an empty response object is passed on, so
        // OnGetRanking can still report the status.
        _abaasgs_modue.DownloadRankingData( ranking, (ABAASGS_STATUS status, string result_json ) => {
            ResponceRankingAll data = new ResponceRankingAll() ;
            if ( status.libStatus == LIBAPI_STATUS.STATUS_SUCCESS )
            {
                data = JsonUtility.FromJson<ResponceRankingAll>( result_json ) ;
            }
            
            OnGetRanking( status.libStatus, data ) ;
        }) ;

        // Success here only means the request was started or the cache was used; the actual rows
        // arrive through comp_act.
        return eNexRet.Success;
    }
    System.Action<eNexRet, List<RankingData.DispRankData>> ranking_get_action;
    int ranking_get_cache_idx;

    bool dummy_connect;
    IEnumerator LastSuccessRankingCallback( int cache_idx = 0 )
    {
        // dummy_connect stays true during the one frame before the cached rows are handed over.
        dummy_connect = true ;
        DBGLOG( MethodBase.GetCurrentMethod().Name, "ランキングは既にあるやつで完了" ) ;

        yield return null;
        if ( ranking_get_action != null )
        {
            ranking_get_action( eNexRet.Success, GetRankingCach( cache_idx ) );
        }
        dummy_connect = false;
    }

    void OnGetRanking( LIBAPI_STATUS lib_result, ResponceRankingAll ranking_data )
    {
        DBGLOG( MethodBase.GetCurrentMethod().Name, "ランキング取得完了" ) ;
        // Hides the loading indicator whether or not the download succeeded.
        LoadingText.Instance.LoadingImgVisible( false ) ;

        List<RankingData.DispRankData> src_data = ConvNexToDispData( ranking_data ) ;
        
        eNexRet result = eNexRet.Success ;

        // Any library status other than STATUS_SUCCESS becomes NexError, but the converted list is
        // still passed to the callback.
        result = lib_result == LIBAPI_STATUS.STATUS_SUCCESS ? eNexRet.Success : eNexRet.NexError ;

        if ( result == RankingModule.eNexRet.Success )
        {
            // Stores the rows in the slot of the most recently requested category.
            SetRankingCache( src_data, ranking_get_cache_idx ) ;
        }
        
        if (ranking_get_action != null)
        {
            ranking_get_action(result, src_data);
        }
    }

    System.Action<int> ranking_send_action;
    public eNexRet SendRanking( int score, double total_millisec, int max_combo, int eat_num, System.Action<int> comp_act )
    {
        var elapse_sec = DateTime.Now - _upload_time ;
        // A refused send returns Limit without calling comp_act or contacting the server.
        if ( IsUploadLimit() )
        {
            Debug.Log( "<color=red>送信リミット</color>" ) ;
            return eNexRet.Limit ;
        }

        // 時間経過による昨日が必要なら、送信した時間を、ちゃんとしてください。
        _upload_time = DateTime.Now ;
        if ( elapse_sec.TotalSeconds >= UPLOAD_LIMIT_SECOND ) _upload_count = 0 ;
        _upload_count ++;

        DBGLOG( MethodBase.GetCurrentMethod().Name, string.Format( "ランキング送信:{0}:{1}:{2}:{3}", score, total_millisec, max_combo, eat_num)) ;

        this.ranking_send_action = comp_act ;

        ulong misc_val = RankingData.CalcDetailScore( score, total_millisec, max_combo, eat_num) ;

        // The server send receives the raw score, time and combo, plus the character index
        // currently selected for P1.
        SingletonMonoBehaviour<Apm3Module>.Instance.SendRanking( score, total_millisec, max_combo, StageMgr.GetSelectCharaIndex( StageMgr.Side.P1 ) ) ;

        return RankingModule.eNexRet.Success;
    }

    /// <summary>
    /// Builds display rows from the ranking at ranking_idx, then sorts them and renumbers their
    /// ranks. A null or empty rankings array, or null records, yields an empty list.
    /// </summary>
    public List<RankingData.DispRankData> ConvNexToDispData( ResponceRankingAll abaasgs_rankingall, int ranking_idx = 0 )
    {
        List<RankingData.DispRankData> src_data = new List<RankingData.DispRankData> ();

        var rec_num = 0 ;
        if ( abaasgs_rankingall.rankings != null && abaasgs_rankingall.rankings.Length > 0 )
        {
            // ランキングが無い時はnull
            if ( abaasgs_rankingall.rankings[ ranking_idx ].records != null )
            {
                rec_num = abaasgs_rankingall.rankings[ ranking_idx ].records.Length ;
            }
        }
        
        // 個数分ループ
        if ( rec_num > 0 )
        {
            // あるだけ追加する
            for( int loop = 0; loop < rec_num; loop ++ )
            {
                // Initial ranks follow server order starting at 1, so top_rank below is always 1.
                RankingData.DispRankData data = new RankingData.DispRankData( abaasgs_rankingall.rankings[ ranking_idx ].records[ loop ], (uint)( loop + 1 ) ) ;
                src_data.Add(data);
            }

            uint top_rank = src_data[ 0 ].Rank ;

            // ソートする
			src_data.Sort(new Comparison<RankingData.DispRankData>((RankingData.DispRankData a, RankingData.DispRankData b) =>
			{
				if( a.Score != b.Score )
				{
					return ( b.Score - a.Score );
				}
				
				if( a.MilliSec != b.MilliSec )
				{
					// Times decode from whole milliseconds, so the difference is an integer and
					// flooring keeps its sign.
					return Mathf.FloorToInt( (float)( a.MilliSec - b.MilliSec ) );
				}
				
				return ( b.Combo - a.Combo );
			}));

            // Ranks are reassigned consecutively from top_rank, so tied rows still receive
            // distinct ranks.
            for( int loop = 0; loop < src_data.Count; loop ++ )
            {
                src_data[ loop ].SetRank( top_rank + (uint)loop ) ;
            }
	    }

        return src_data ;
    }
}
