/*
 * Loads Spine assets from asset bundles by name, one bundle at a time, and keeps each instantiated
 * result as a SpineData looked up by file name. Load puts names in a queue together with their
 * callbacks, Update hands one entry at a time to the LoadCore coroutine, and _now_loading_que is
 * the shared state that keeps those loads in sequence. At startup LoadXcelData runs first: it
 * reads the character list and queues every character and in-game asset. IsInitLoadEnd is then
 * polled until it returns true. Once the queue drains it runs CharaDefrostProc, which builds every
 * skeleton's data ahead of play.
 */
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using System.Text.RegularExpressions;

public class SpineDataMgr : SingletonMonoBehaviour<SpineDataMgr> {
    [SerializeField] GameObject                 _spg_prefab;
    [SerializeField] List<Material>             _spine_default_material;
    [SerializeField] List<SpineData>            _spine_file_list ;
    /// <summary>
    /// Pending loads. Load appends one entry per name not yet loaded or queued, and Update takes
    /// entries off with pop only while nothing is loading.
    /// </summary>
    [SerializeField] List<LoadQue>              _loadque_list ;
    /// <summary>
    /// The entry LoadCore is working on. It is null between loads, which is what lets Update start
    /// the next one, so at most one bundle loads at a time.
    /// </summary>
    [SerializeField] LoadQue                    _now_loading_que ;

    [SerializeField] SpineCharaData.CharaListData _chara_list_data;

    public GameObject SpgPrefab {         get {             return _spg_prefab;         }     }

    public static readonly float SPINE_FRAME = 30;
    public static readonly int SPINE_ANIME_LOOP_FRAME = -1;

    /// <summary>
    /// Spineのアニメ名
    /// </summary>
    public class Anime {
        public const string ADV_ANGER = "adv_anger";
        public const string ADV_CONSENT = "adv_consent";
        public const string ADV_HAPPY = "adv_happy";
        public const string ADV_SAD = "adv_sad";
        public const string ADV_SHY = "adv_shy";
        public const string ADV_SURPRISED = "adv_surprised";
        public const string ADV_WAIT = "adv_wait";

        public const string GAME_WAIT = "game_wait";
        public const string GAME_PINCH = "game_pinch";//やばい


        public const string GAME_COMBO_1 = "game_1";
        public const string GAME_COMBO_2 = "game_2";
        public const string GAME_COMBO_3 = "game_3";
        public const string GAME_COMBO_4 = "game_4";
        public const string GAME_COMBO_5 = "game_5";
        public const string GAME_COMBO_6 = "game_6";
        public const string GAME_COMBO_7 = "game_7";
        public const string GAME_COMBO_8 = "game_8";

        public const string CHARASELECT_OK = "charasele_ok"; //キャラ選択演出の時 0～23通りあるらしい


    }

    /// <summary>
    /// Skin indexes for GetSkinName; Max is the number of skins.
    /// </summary>
    public enum eSkinName {
        Normal,
        Blotty,
        Max = 3,
    }

    /// <summary>
    /// Maps a skin index to its name: 0, 1 and 2 give clothes_1, clothes_2 and clothes_3, and any
    /// other index, such as -1 or 5, falls back to clothes_1.
    /// </summary>
    public string GetSkinName( int idx ) {
        string[] skin_txt = new string[3];
        skin_txt[0] = "clothes_1";
        skin_txt[1] = "clothes_2";
        skin_txt[2] = "clothes_3";
        if( 0 <= idx && idx < skin_txt.Length ){
            return skin_txt[ idx ];
        }
        return skin_txt[ 0 ];
    }

    // ロードじゃないときもマテリアルを利用する事もあるので enumに
    public enum MaterialType {
        Default, TintBlack,
    }

    /// <summary>
    /// The enum value is used as the list index, so Default reads element 0 and TintBlack element
    /// 1; the serialized list has to keep that order.
    /// </summary>
    public Material GetSpineUIMaterial(MaterialType type ) {
        return _spine_default_material[(int)type];
    }


    #region エクセル読み込み
    public bool IsCharaDefrostComplete {
        get {
            return _all_chara_defrost_skeleton_data;
        }
    }

    [SerializeField] [Custom.Disable] eState now_state;

    [SerializeField] [Custom.Disable][Tooltip("キャラスケルトンデータの解凍が完了した")]  bool _all_chara_defrost_skeleton_data;

    /// <summary>
    /// Fills _chara_list_data, which GetCharaIDList and GetCharaAnimeData iterate directly, so this
    /// has to run before either of them; it then queues every asset.
    /// </summary>
    public void LoadXcelData() {
        string json = SingletonMonoBehaviour<JsonFileMgr>.Instance.GetJsonString( "spine_chara_list" );
        _chara_list_data = JsonUtility.FromJson<SpineCharaData.CharaListData>(json);
        LoadAllSpineChara();
    }

    public void LoadAllSpineChara() {
        // No ids are skipped here, because GetCharaIDList is called without a skip list, so every
        // character in the data is queued; for example, id 12 queues chara_12.
        var chara_ids = SingletonMonoBehaviour<SpineDataMgr>.Instance.GetCharaIDList();
        foreach( int id in chara_ids) {

            string spine_name = string.Format( "chara_{0}",id) ;

            // The empty callbacks only fill the parameter; the loaded data is looked up later by
            // name through Find.
            SingletonMonoBehaviour<SpineDataMgr>.Instance.Load( spine_name ,  (SpineData spine_data) => {
            } );

        }

        SingletonMonoBehaviour<SpineDataMgr>.Instance.Load( "combo" ,  (SpineData spine_data) => {
 
        } );
        SingletonMonoBehaviour<SpineDataMgr>.Instance.Load( "result_draw" ,  (SpineData spine_data) => {
 
        } );
        SingletonMonoBehaviour<SpineDataMgr>.Instance.Load( "result_win" ,  (SpineData spine_data) => {
 
        } );
        SingletonMonoBehaviour<SpineDataMgr>.Instance.Load( "result_lose" ,  (SpineData spine_data) => {
 
        } );
        SingletonMonoBehaviour<SpineDataMgr>.Instance.Load( "gamestart_bg" ,  (SpineData spine_data) => {
 
        } );
        SingletonMonoBehaviour<SpineDataMgr>.Instance.Load( "gamestart_bg_header" ,  (SpineData spine_data) => {
 
        } );
        SingletonMonoBehaviour<SpineDataMgr>.Instance.Load( "effect_continue" ,  (SpineData spine_data) => {
        } );
        // Init is the state IsInitLoadEnd waits for before it starts unpacking skeletons.
        now_state = eState.Init;
    }

    enum eState {
        None,
        Init,//キャラスキン解凍中
        Defrost,
        Idle,
    }

    /// <summary>
    /// Meant to be polled each frame. When the queue is empty, nothing is loading and the state is
    /// Init, it switches to Defrost and starts CharaDefrostProc; that state change keeps later
    /// calls from starting it twice. Idle is set by the coroutine at least a frame later, so the
    /// call that starts it still returns false. Until LoadAllSpineChara has set Init, this returns
    /// false.
    /// </summary>
    public bool IsInitLoadEnd(){
        if( now_state == eState.Idle ){
            return true;
        }
        if( (_loadque_list.Count == 0) && ( _now_loading_que == null) && ( now_state == eState.Init ) ) {
            //すべてのスキンの解凍をやっておく
            now_state = eState.Defrost;
            StartCoroutine( CharaDefrostProc() );
        }

        if( now_state == eState.Idle ){
            return true;
        }


        return false;
    }
    /// <summary>
    /// Linear search, first by file name and then by animation name. It returns the first match, or
    /// logs and returns null when either name is missing.
    /// </summary>
    public SpineCharaData.AnimeData GetCharaAnimeData( string chara_name , string anime_name ) {

        foreach( var chara in _chara_list_data.chara_data_list ) {
            if( chara.file_name == chara_name ) {
                foreach( var a_data in chara.anime_data_list ) {
                    if( a_data.anime_name == anime_name ) {
                        return a_data;
                    }
                }
            }
        }

        Debug.Log("GetCharaAnimeData でデータが見つからない:"+chara_name+" anime:"+anime_name);
        return null;
    }
    /// <summary>
    /// Each file name is reduced to its digits and parsed: "chara_12" gives 12, and "chara_1_a2"
    /// gives 12 as well. Ids listed in skip_id are left out. A name with no digits leaves an empty
    /// string, which int.Parse rejects with a FormatException.
    /// </summary>
    public List<int> GetCharaIDList( List<int> skip_id = null ) {
        List<int> ret = new List<int>();
        foreach( var cd in _chara_list_data.chara_data_list ) {

            string chara_id = Regex.Replace(cd.file_name, @"[^0-9]", "");//文字列から数字だけを取り出す
            bool skip = false;
            int id = int.Parse( chara_id );
            if(skip_id!=null) {
                foreach( int i in skip_id ) {
                    if( i == id) {
                        skip = true;
                        break;
                    }
                }
            }
            if( ! skip) {
                ret.Add( id );
            }
        }
        return ret;
    }
    #endregion

    public string GetCharaSpineName( int chara_idx ) {
        return string.Format( "chara_{0}",chara_idx);
    }
    public SpineData FindChara( int chara_idx ) {
        return this.Find( GetCharaSpineName(chara_idx) );
    }

    /// <summary>
    /// Exact, case-sensitive match on file name, returning null when nothing matches. Names that
    /// are still queued or loading are not in this list yet.
    /// </summary>
    public SpineData Find( string fname ){
        foreach( var sd in _spine_file_list ) {
            if( sd.file_name.Equals( fname ) ) {
                return sd;
            }
        }
        return null;
    }
    public SkeletonDataAsset FindSkeletonData(string fname) {
        var sd = this.Find( fname );
        if( sd != null ) {
            return sd.skele_data;
        }
        return null;
    }
    /// <summary>
    /// There are three outcomes. If the name is already loaded, the callback runs at once. If it is
    /// already queued, the callback joins that entry. Otherwise a new queue entry is created.
    /// Callbacks for queued names run from LoadCore after the object exists.
    /// </summary>
    public void Load(string fname ,Action<SpineData> _comp_action) {
        if(_spine_file_list == null) {
            _spine_file_list = new List<SpineData>();
        }
        if(_loadque_list == null) {
            _loadque_list = new List<LoadQue>();
        }

        if( string.IsNullOrEmpty( fname ) ) {
            Debug.LogWarning("SPINEの読み込みでファイル名が空");
            return;
        }

        var sd = this.Find( fname );
        if( sd != null ) {
            if( _comp_action != null ) {
                _comp_action( sd );
                return;
            }
        } else {
            //ロードキュー待ち
            var lq = FindLoadQ( fname );
            if( lq != null ) {
                //すでにロード待ちの場合はactionを足して終わる
                lq._conpelte.Add( _comp_action );
                return;
            } else {
                //ロードキューに追加
                var new_lq = new LoadQue(fname);
                new_lq._conpelte.Add( _comp_action );
                _loadque_list.Add( new_lq );
            }
        }
    }

    /// <summary>
    /// Starts the next queued load only when no entry is in progress. LoadCore clears
    /// _now_loading_que at its end, so loads run one after another.
    /// </summary>
    public void Update() {

        if(_loadque_list != null && _loadque_list.Count > 0) {
            if( _now_loading_que == null || string.IsNullOrEmpty( _now_loading_que.file_name ) ) {
                _now_loading_que = _loadque_list.pop();
                StartCoroutine( LoadCore(_now_loading_que) );
            }
        }

    }

	/// <summary>
	/// Loads "&lt;name&gt;.asb", waits until its assetBundle is non-null, loads the object of the
	/// same name and instantiates it under this manager, then unloads the bundle. It registers a
	/// SpineData with use_count 1 and runs the waiting callbacks in the order they were added.
	/// _now_loading_que is cleared one frame after the callbacks, which is what lets Update start
	/// the next entry.
	/// </summary>
	public IEnumerator LoadCore( LoadQue lq ) {
		yield return null ;

        string load_path = lq.file_name + ".asb";

		Debug.Log("SpineDataMgr:" + (load_path) + " loading");

        var floder = FileLoader.LoadAssetBundle( load_path );
		yield return new WaitWhile(() =>{return (floder.assetBundle == null); });
		yield return null ;

		yield return StartCoroutine( floder.LoadObjectCore(lq.file_name) );

		GameObject spine_obj = GameObject.Instantiate( floder.GetObject<GameObject>(lq.file_name) );
        spine_obj.transform.SetParent(transform);

		floder.UnloadAseetBundle();

        SpineData spd = new SpineData(){
            spine_obj = spine_obj,
        };
        spd.use_count += 1;
        spd.file_name = lq.file_name;
        _spine_file_list.Add( spd );

        if( lq._conpelte.Count > 0 ) {
            for(int i = 0;i< lq._conpelte.Count;i +=1) {
                if( lq._conpelte[ i ] != null ) lq._conpelte[ i ].Invoke( spd );
            }
        }
        
        yield return null ;
        _now_loading_que = null;//ロード完了
    }

    /// <summary>
    /// Destroys the instantiated object and drops the entry, returning false when the name isn't
    /// loaded; use_count is not read here.
    /// </summary>
    public bool RemoveData( string fname ) {
        var sd = this.Find( fname );
        if( sd != null ) {
            GameObject.Destroy( sd.spine_obj );
            _spine_file_list.Remove( sd );
            return true;
        }
        return false;
    }


    LoadQue FindLoadQ( string name ) {
        if( _now_loading_que != null && name.Equals( _now_loading_que.file_name ) ) {
            return _now_loading_que;
        }
        if(_loadque_list != null) {
            for(int i=0;i<_loadque_list.Count;i+=1) {
                if(_loadque_list[ i ].file_name.Equals( name ) ) {
                    return _loadque_list[ i ];
                }
            }
        }
        return null;
    }

    [Serializable]public class SpineData {
        public int  use_count;
        public string   file_name;
        public SkeletonDataAsset   skele_data;
        public GameObject   spine_obj;

        /// <summary>
        /// Fetches the SkeletonDataAsset from the SpineSkeletonObj component on the instantiated
        /// object on first read and caches it in skele_data. FindSkeletonData returns skele_data
        /// directly, so it sees that cached value.
        /// </summary>
        public SkeletonDataAsset skeleton_data { get {
            if( skele_data == null ) {
                skele_data = spine_obj.GetComponent<SpineSkeletonObj>().skeleton_data;
            }
            return skele_data;
        }}
    }

    [Serializable]
    public class LoadQue {
        public string   file_name;
        public List<Action<SpineData>>  _conpelte;
        public LoadQue(string name) {
            file_name = name;
            _conpelte = new List<Action<SpineData>>();
        }
    };

	public static readonly int SKIN_MAX = 3 ;

    /// <summary>
    /// Calls GetSkeletonData for each character so its skeleton data is built now, and logs ids
    /// that have no loaded data. It then does the same for the in-game assets. Only after that does
    /// it set Idle and the completion flag, and log the elapsed milliseconds. The character loop
    /// runs within a single frame.
    /// </summary>
    public IEnumerator CharaDefrostProc() {

        DateTime st = DateTime.Now;
        foreach( int id in SingletonMonoBehaviour<SpineDataMgr>.Instance.GetCharaIDList() ) {
            SpineData d = this.FindChara( id );
            if( d != null ) {
                Debug.Log(string.Format("キャラスパイン展開開始:{0}", id));
                d.skeleton_data.GetSkeletonData( false );

            } else {
                Debug.Log(string.Format("キャラスパインが無い{0}", id));
            }

        }
        yield return OpenInGameSpine();

        now_state = eState.Idle;
        _all_chara_defrost_skeleton_data = true;
            Debug.Log( string.Format("全キャラのスパイン展開完了:{0}",(DateTime.Now - st).TotalMilliseconds) );
        yield return null;
    }

    /// <summary>
    /// These names match the non-character assets queued by LoadAllSpineChara; any name not found
    /// in the loaded list is skipped.
    /// </summary>
    IEnumerator OpenInGameSpine() {
        string[] game_spines = new string[] {
            "combo",
            "result_draw",
            "result_win",
            "result_lose",
            "gamestart_bg",
            "gamestart_bg_header",
            "effect_continue"
        };
        foreach( string gs in game_spines ) {
                SpineData d = Find( gs );
                if( d != null ) {
                    d.skeleton_data.GetSkeletonData( false );
                }
        }
        yield return null;
    }
}

/// <summary>
/// Read from each instantiated bundle object by SpineData.skeleton_data, which takes its
/// skeleton_data field.
/// </summary>
public class SpineSkeletonObj : MonoBehaviour {
    public string   file_name;
    public SkeletonDataAsset skeleton_data;
}
