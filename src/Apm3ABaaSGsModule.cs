/*
 * Wraps an ABaaSGs client library in a Unity singleton that turns each library call into a queued
 * status object and polls it to completion from FixedUpdate. Each public request method builds an
 * ABAASGS_STATUS holding a request id, a callback and the method's own name, starts the library
 * call, and hands the status to AddQueue, which either fails it at once or appends it to
 * _request_que. FixedUpdate pumps gsUpdate, asks gsGetResult about the head of the queue and, once
 * it stops reporting busy, marks it complete and runs the callback. On success the callback gets
 * the received JSON through returnResult; on failure it gets an empty string. The same loop reruns
 * Init while setup is not Complete, checks server liveness on a timer, and refreshes two rankings
 * in RankingModule while no game is in play.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using static ABaaSGs;
using UnityEngine;

public class Apm3ABaaSGsModule : SingletonMonoBehaviour<Apm3ABaaSGsModule>
{
    public enum eRequextID
    {
        None = -1,

        UserData,
        KeepPlay,

        DownloadRanking,
        UploadRanking,

        AliveServer,
        ConvertID,
        CreateAccessCode,

        DownloadAppData,
        UploadAppData,
    }

    enum eSetupState
    {
        None,
        Error,
        Complete
    }

    /// <summary>
    /// Starts at None, so the first alive tick calls Init; Init sets Complete and drops to Error if
    /// either config call fails, which makes the next alive tick retry Init.
    /// </summary>
    [SerializeField, Custom.Disable] eSetupState _setup_state;
    /// <summary>
    /// Written only by the CheckServer callback; it gates the periodic ranking download and,
    /// through NotAliveServerProc, DownloadUserData.
    /// </summary>
    [SerializeField, Custom.Disable] bool ALIVE_SERVER;
    /// <summary>
    /// Seconds until the next alive check; it starts at 0, so the first FixedUpdate issues a check.
    /// </summary>
    [SerializeField, Custom.Disable] float alive_check_time;
    /// <summary>
    /// 5 * 60 = 300 seconds between liveness checks while the server answers.
    /// </summary>
    const float ALIVE_CHECK_TIME = 5 * 60;

    /// <summary>
    /// Starts at 0, so the first download fires on the first fixed step where the server is alive
    /// and no game is in play.
    /// </summary>
    float ranking_data_download_time;
    /// <summary>
    /// 60 * 30 = 1800 seconds, so rankings refresh every 30 minutes outside play.
    /// </summary>
    const float RANKING_DATA_DOWNLOAD_DISTANCE = 60 * 30;

    /// <summary>
    /// Controls only the colour-tagged Debug.Log output in AddQueue, PutErroeLog and returnResult;
    /// Apm3Debug.AddLog calls ignore it.
    /// </summary>
    static bool PUT_LOG = true;

    /// <summary>
    /// Requests in submission order, both pending and just finished; finished entries are removed
    /// at the end of the same FixedUpdate pass.
    /// </summary>
    [SerializeField] List<ABAASGS_STATUS> _request_que;
    void Start()
    {
        _request_que = new List<ABAASGS_STATUS>();
    }
    void FixedUpdate()
    {
        // ALIVE CHECK
        alive_check_time -= Time.deltaTime;
        if (alive_check_time < 0)
        {
            if (_setup_state == eSetupState.None || _setup_state == eSetupState.Error)
            {
                Init();
            }

            // The timer is reset before the request is sent so that a check still in flight does
            // not trigger a new one every step. When Init runs just above, this reset also
            // overrides Init's zero.
            alive_check_time = ALIVE_CHECK_TIME;
            CheckServer((status, json) =>
            {
                // Starts from false, so any non-OK lib status, a non-200 HTTP status or a nonzero
                // server status leaves the server marked dead.
                ALIVE_SERVER = false;
                if (status.libStatus == LIBAPI_STATUS.STATUS_OK)
                {
                    if (status.serverStatus.httpStatus == 200)
                    {
                        if (status.serverStatus.abaasGsStatus == 0)
                        {
                            ALIVE_SERVER = true;
                        }
                    }
                }

                if (ALIVE_SERVER == false)
                {
                    Apm3Debug.AddLog("ABAASGSサーバーが死んでる");
                    // Halving shortens the retry. If the callback arrives 2 s after the reset, 298
                    // becomes 149. If AddQueue fails the request synchronously, 300 becomes 150,
                    // so a dead server is rechecked about every 150 s.
                    alive_check_time *= 0.5f;
                }
            });
        }

        // RankingDataDownLoad
        if (ALIVE_SERVER)
        {
            // The countdown freezes during PlayGame and resumes from the same value afterwards.
            if (SingletonMonoBehaviour<Apm3Module>.Instance.ModuleState != Apm3Module.eState.PlayGame)
            {
                ranking_data_download_time -= Time.deltaTime;
                if (ranking_data_download_time < 0)
                {
                    // The reset happens before the request, so a failed download still waits the
                    // full 1800 s unless SetRankingDownloadTime shortens it.
                    ranking_data_download_time = RANKING_DATA_DOWNLOAD_DISTANCE;
                    // Asks for ranking ids 1 and 2, each with the same type, filter and count
                    // values.
                    var param = new ABaaSGs.SendRankingAll
                    {
                        rankings = new ABaaSGs.SendRankingAll_Ranking[]
                        {
                            new ABaaSGs.SendRankingAll_Ranking
                            {
                                ranking_id=1,
                                type=0,
                                filter1=0,
                                filter2=0,
                                filter3=0,
                                count=100,
                                user_filter=null,
                            },
                            new ABaaSGs.SendRankingAll_Ranking
                            {
                                ranking_id=2,
                                type=0,
                                filter1=0,
                                filter2=0,
                                filter3=0,
                                count=100,
                                user_filter=null,
                            }
                        }
                    };
                    DownloadRankingData(param, (status, result_json) =>
                    {
                        var disp_rank_info = new ABaaSGs.ResponceRankingAll();
                        // ISApiSuccess covers HTTP and server status, the libStatus test catches a
                        // failed gsGetRecvJson in returnResult, and the length test catches the
                        // empty JSON sent on failure paths.
                        if(!ISApiSuccess(status) || status.libStatus != LIBAPI_STATUS.STATUS_OK || result_json.Length == 0)
                        {
                            Apm3Debug.AddLog("ランキング取得に失敗");
                            return;
                        }

                        disp_rank_info = JsonUtility.FromJson<ABaaSGs.ResponceRankingAll>(result_json);
                        // The response index i is also the cache slot, and entries with null
                        // records leave that slot's previous cache untouched.
                        for (int i = 0; i < disp_rank_info.rankings.Length; i++)
                        {
                            if (disp_rank_info.rankings[i].records != null)
                            {
                                var convline = SingletonMonoBehaviour<RankingModule>.Instance.ConvNexToDispData(disp_rank_info, i);
                                SingletonMonoBehaviour<RankingModule>.Instance.SetRankingCache(convline, i);
                            }
                        }
                    });
                }
            }
        }

        // The library is pumped only while something is queued.
        if(_request_que.Count > 0)
        {
            // ABaaSGs定期処理
            ABaaSGs.gsUpdate();

            // キューは1度に1件処理
            for(int proc_num = 1, loop = 0; loop < proc_num; loop++)
            {
                var request = _request_que[loop];
                if (request.is_complete == false)
                {
                    // 結果要求.
                    var lib_result = (LIBAPI_STATUS)ABaaSGs.gsGetResult((byte)request.request_id, ref request.serverStatus);

                    // Any result other than busy is final. Success is then judged by ISApiSuccess
                    // from serverStatus alone, while lib_result is only stored and logged.
                    if (lib_result != LIBAPI_STATUS.STATUS_BUSY)
                    {
                        request.libStatus = lib_result;
                        request.is_complete = true;

                        if (!ISApiSuccess(request))
                        {
                            PutErroeLog(request);
                            // The callback gets the queued object itself, already marked complete,
                            // so WaitComplete loops on it end; the JSON is empty.
                            request.result_callback(request, "");

                            eABaaSGsState gs_result = (eABaaSGsState)request.serverStatus.abaasGsStatus;
                            Apm3Debug.AddLog(string.Format("ABaaSGs FAILED:{0} /HS:{1} AGS:{2}({3}) LS:{4}",
                                request.api_name,
                                request.serverStatus.httpStatus,
                                request.serverStatus.abaasGsStatus, gs_result.ToString(),
                                lib_result.ToString())
                                );
                        }
                        else
                        {
                            // 通信成功時のみ正常終了とする
                            Apm3Debug.AddLog("ABaaSGs SUCCESS:" + request.api_name);
                            // On success the callback gets a new status object built by
                            // returnResult, not the queued one. The queued object is still marked
                            // complete above.
                            returnResult(request.api_name, request.request_id, request.result_callback);
                        }
                    }
                }
            }

            // Removal waits until after the indexed loop so the list does not change while it is
            // being read.
            _request_que.RemoveAll((_) => _.is_complete);
        }
    }

    /// <summary>
    /// Ignores libStatus. For example, HTTP 200 with server status 0 gives true, while 200 with 3,
    /// or 500 with 0, gives false.
    /// </summary>
    public static bool ISApiSuccess(ABAASGS_STATUS status)
    {
        // httpStatus != 200 AbaasGsStatus != 0 で通信エラー
        if (status.serverStatus.httpStatus != 200 || status.serverStatus.abaasGsStatus != 0)
        {
            return false;
        }

        return true;
    }

    static AbaasGsDebugOutputFuncDelegate debugFunc = null;
    static List<string> dbg_mes = new List<string>();
    /// <summary>
    /// Echoes library debug text to the Unity log and keeps a copy in dbg_mes.
    /// </summary>
    static void AbaasGsDebugDelegate(string msg)
    {
        Debug.Log(msg);
        dbg_mes.Add(msg);
    }

    /// <summary>
    /// ABaasGsサーバーリクエスト
    /// </summary>
    public void Init()
    {
        // Forces an immediate alive check when Init is called from outside FixedUpdate.
        alive_check_time = 0.0f;
        // Set to Complete first; a failure of either config call below moves it to Error.
        _setup_state = eSetupState.Complete;

        // ABaasGs:DebugLevel設定
        ABaaSGs.gsSetDebugLevel(0);

        // Board情報.
        CLIENT_CONFIG client_config = new CLIENT_CONFIG()
        {
            keychipId = ApmDll.ApmSystem.GetKychipID(),
            locationId = (ushort)ApmDll.Auth.GetLocationId(),
        };

        // SetClientConfig config
        var lib_result = ABaaSGs.setClientConfig(client_config);
        Apm3Debug.AddLog(string.Format("setClientConfig:{0} KEYID:{1} LCID:{2}\n", lib_result, client_config.keychipId, client_config.locationId));
        // A client config failure does not stop the title server config from being applied.
        if (lib_result != LIBAPI_STATUS.STATUS_OK)
        {
            _setup_state = eSetupState.Error;
        }

        TITLESERVER_CONFIG sv_config =new TITLESERVER_CONFIG();
        // SetTitleServer config
        sv_config.strGameId = Apm3Util.GetIntptrString(ApmDll.ApmSystem.GetGameId());
        // The server address and game id come from the Apm system and Auth APIs; the protocol
        // version is fixed at 1.0.
        sv_config.strServerURI = ApmDll.Auth.GetAbaasGsServerName();
        sv_config.majorVersion = 1;
        sv_config.minorVersion = 0;
        sv_config.titleKey = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        };
        lib_result = ABaaSGs.setTitleServerConfig(sv_config);
        Debug.Log("setTitleServerConfig:" + lib_result + "\n");
        if (lib_result != LIBAPI_STATUS.STATUS_OK)
        {
            _setup_state = eSetupState.Error;
        }


        CONNECTION_CONFIG connection_config = new CONNECTION_CONFIG()
        {
            connectionTimeoutSec = 5,
            bandLimitted = 128,
            strDefaultUserAgent = "ABaaSGs",
            bCompress = true,
            bEncrypt = true,
        };
    }

    /// <summary>
    /// Returns the result of the last completed alive check, not a live probe.
    /// </summary>
    public bool IaAliveServer() { return ALIVE_SERVER; }

    /// <summary>
    /// Requests that AddQueue fails at once never enter the queue, so they never make this true.
    /// </summary>
    public bool IsRuning() { return _request_que.Count > 0; }

    /// <summary>
    /// ランキングデータダウンロード時間START
    /// 残り時間が0秒未満になったら一か数秒でダウンロードします
    /// 呼んだらリセットしたい時間
    /// </summary>
    public void SetRankingDownloadTime(float time) { ranking_data_download_time = time; }

    /// <summary>
    /// Prints the API name, HTTP status, lib status and server status (as enum name and number) as
    /// one red rich-text message.
    /// </summary>
    private void PutErroeLog(ABAASGS_STATUS status)
    {
        if (PUT_LOG)
        {
            string msg = "";
            msg += "<color=red>API:" + status.api_name + "</color>\n";
            msg += string.Format("<color=red>HTTPSTATUS:{0}</color>\n", status.serverStatus.httpStatus);
            msg += "<color=red>LIBSTATUS:"+ status.libStatus.ToString() + "</color>\n";
            eABaaSGsState gs_result = (eABaaSGsState)status.serverStatus.abaasGsStatus;
            msg += string.Format("<color=red>ABAASGSSTATUS:{0}({1})</color>", gs_result.ToString(), status.serverStatus.abaasGsStatus);
            Debug.Log(msg);
        }
    }

    /// <summary>
    /// A non-OK libStatus means the library refused to start the call. The callback then runs
    /// synchronously, before the request method returns, so callers must handle that.
    /// </summary>
    private void AddQueue(ABAASGS_STATUS tmp, string json)
    {
        if (PUT_LOG)
        {
            Debug.Log("<color=cyan>ADDQ</color> API:" + tmp.api_name + " <color=yellow>JSON:" + json + "</color>");
        }

        if (tmp.libStatus != LIBAPI_STATUS.STATUS_OK)
        {
            PutErroeLog(tmp);
            tmp.is_complete = true;
            tmp.result_callback(tmp, "");
        }
        else
        {
            _request_que.Add(tmp);
        }
    }

    /// <summary>
    /// Builds a fresh status with HTTP 200 and server status 0, then reads the received JSON for
    /// requestNo. The read result goes into libStatus so the callback can tell a failed read.
    /// </summary>
    public void returnResult(string api_name,byte requestNo, Action<ABAASGS_STATUS, string> callback)
    {
        var status = new ABAASGS_STATUS();
        status.serverStatus.httpStatus = 200;
        status.serverStatus.abaasGsStatus = 0;

        if (status.libStatus == LIBAPI_STATUS.STATUS_OK)
        {
            // Responce JSONの終端はヌル文字だが、gsGetRecvJsonSizeの戻り値に終端文字サイズが含まれていないため +1 して取得する
            StringBuilder sb = new StringBuilder(ABaaSGs.gsGetRecvJsonSize(requestNo) + 1);
            // For example, a reported size of 120 gives a capacity of 121, leaving room for the
            // terminating null.
            status.libStatus = (LIBAPI_STATUS)ABaaSGs.gsGetRecvJson(requestNo, sb, sb.Capacity);
            if (PUT_LOG)
            {
                Debug.Log("<color=cyan>SUCCESS</color>" + api_name + ":<color=yellow>" + sb + "</color>");
            }
            callback(status, sb.ToString());
        }
        else
        {
            callback(status, "");
        }
    }

    /// <summary>
    /// For use as yield return WaitComplete(status) in a coroutine. The do-while yields at least
    /// one frame even if the status is already complete.
    /// </summary>
    public static IEnumerator WaitComplete(ABAASGS_STATUS status)
    {
        do
        {
            yield return null;
        } while (status.is_complete == false);
        yield break;
    }

    /// <summary>
    /// Marks the status as a communication error and sends it through AddQueue, which runs the
    /// callback at once with empty JSON. Returning true tells the caller to skip the library call.
    /// </summary>
    public bool NotAliveServerProc(ref ABAASGS_STATUS src)
    {
        if (!IaAliveServer())
        {
            src.libStatus = LIBAPI_STATUS.STATUS_ERR_COMMUNICATION;
            AddQueue(src,"");
            return true;
        }

        return false;
    }

    /// <summary>
    /// サーバ疎通確認
    /// </summary>
    /// <returns>リクエストID</returns>
    public ABAASGS_STATUS CheckServer(Action<ABAASGS_STATUS, string> callback)
    {
        // The reflected method name becomes api_name, which the logs use.
        var ret = new ABAASGS_STATUS((byte)eRequextID.AliveServer, callback, System.Reflection.MethodBase.GetCurrentMethod().Name);
        ret.libStatus = ABaaSGs.checkServer(ret.request_id);

        AddQueue(ret,"");
        return ret;
    }

    /// <summary>
    /// ユーザデータダウンロード要求(プレイ開始時)
    /// </summary>
    /// <returns>リクエストID</returns>
    public ABAASGS_STATUS DownloadUserData(SendDownloadUserData send_data,bool start, Action<ABAASGS_STATUS, string> callback)
    {
        var ret = new ABAASGS_STATUS((byte)eRequextID.UserData, callback, System.Reflection.MethodBase.GetCurrentMethod().Name);
        // Among these request methods, only the user data download short-circuits when the last
        // alive check failed.
        if (NotAliveServerProc(ref ret)) { return ret; }

        var requestJson = JsonUtility.ToJson(send_data);
        ret.libStatus = ABaaSGs.downloadUserData(ret.request_id, start, requestJson);

        AddQueue(ret,requestJson);
        return ret;
    }

    /// <summary>
    /// プレイ開始
    /// </summary>
    public ABAASGS_STATUS StartPlay(SendDownloadUserData send_data, Action<ABAASGS_STATUS, string> callback)
    {
        // start = true marks the download as the beginning of a play.
        return DownloadUserData(send_data,true, callback);
    }

    /// <summary>
    /// userDataアップロード要求
    /// </summary>
    /// <returns>0以上:リクエストID</returns>
    public ABAASGS_STATUS UploadUserData(SendUploadUserData send_data, bool endplay, Action<ABAASGS_STATUS, string> callback)
    {
        var requestJson = JsonUtility.ToJson(send_data);
        var ret = new ABAASGS_STATUS((byte)eRequextID.UserData, callback, System.Reflection.MethodBase.GetCurrentMethod().Name);
        // Unlike DownloadUserData, an upload is attempted even when the server was last seen dead.
        ret.libStatus = ABaaSGs.uploadUserData(ret.request_id, endplay, requestJson);

        AddQueue(ret, requestJson);
        return ret;

    }
    /// <summary>
    /// ゲーム継続
    /// </summary>
    public ABAASGS_STATUS ContinuePlay(SendUploadUserData send_data, Action<ABAASGS_STATUS, string> callback)
    {
        // endplay = false uploads the data while keeping the play going.
        return UploadUserData(send_data,false, callback);
    }

    /// <summary>
    /// ゲーム終了
    /// </summary>
    public ABAASGS_STATUS EndPlay(SendUploadUserData send_data, Action<ABAASGS_STATUS, string> callback)
    {
        // endplay = true uploads the data and ends the play.
        return UploadUserData(send_data, true, callback);
    }

    /// <summary>
    /// 通信ガード要求
    /// </summary>
    /// <returns>リクエストID</returns>
    public ABAASGS_STATUS KeepPlay(string requestjson, System.Action<ABAASGS_STATUS, string> callback)
    {
        // Takes prebuilt JSON and shares the UserData request id.
        var ret = new ABAASGS_STATUS((byte)eRequextID.UserData, callback, System.Reflection.MethodBase.GetCurrentMethod().Name);
        ret.libStatus = ABaaSGs.keepPlay(ret.request_id, requestjson);

        AddQueue(ret,requestjson);
        return ret;
    }

    /// <summary>
    /// ランキングデータダウンロード要求
    /// </summary>
    /// <returns>リクエストID</returns>
    public ABAASGS_STATUS DownloadRankingData(SendRankingAll send_data, Action<ABAASGS_STATUS, string> callback)
    {
        var requestjson = JsonUtility.ToJson(send_data);
        var ret = new ABAASGS_STATUS((byte)eRequextID.DownloadRanking, callback, System.Reflection.MethodBase.GetCurrentMethod().Name);
        ret.libStatus = ABaaSGs.downloadRankingData(ret.request_id, requestjson);

        AddQueue(ret, requestjson);
        return ret;
    }

    /// <summary>
    /// Takes prebuilt JSON and shares the DownloadRanking request id with DownloadRankingData.
    /// </summary>
    public ABAASGS_STATUS DownloadRankingArchive(string requestJson, System.Action<ABAASGS_STATUS, string> callback)
    {
        var ret = new ABAASGS_STATUS((byte)eRequextID.DownloadRanking, callback, System.Reflection.MethodBase.GetCurrentMethod().Name);
        ret.libStatus = ABaaSGs.downloadRankingArchive(ret.request_id, requestJson);

        AddQueue(ret,requestJson);
        return ret;
    }

    /// <summary>
    /// アプリケーションデータダウンロード
    /// </summary>
    /// <param name="requestJson"></param>
    public ABAASGS_STATUS DownloadAppData(string requestJson, System.Action<ABAASGS_STATUS, string> callback)
    {
        var ret = new ABAASGS_STATUS((byte)eRequextID.DownloadAppData, callback, System.Reflection.MethodBase.GetCurrentMethod().Name);
        ret.libStatus = ABaaSGs.downloadAppData(ret.request_id, requestJson);

        AddQueue(ret, requestJson);
        return ret;
    }

    /// <summary>
    /// アプリケーションデータアップロード
    /// </summary>
    /// <param name="requestJson"></param>
    public ABAASGS_STATUS UploadAppData(string requestJson, System.Action<ABAASGS_STATUS, string> callback)
    {
        var ret = new ABAASGS_STATUS((byte)eRequextID.UploadAppData, callback, System.Reflection.MethodBase.GetCurrentMethod().Name);
        ret.libStatus = ABaaSGs.uploadAppData(ret.request_id, requestJson);

        AddQueue(ret, requestJson);
        return ret;
    }

    /// <summary>
    /// リクエストキャンセル
    /// </summary>
    /// <param name="requestNo"></param>
    public LIBAPI_STATUS cancel(byte requestNo)
    {
        // Returns the library status directly and leaves _request_que alone; the queued entry
        // leaves only after FixedUpdate sees a non-busy result.
        return (LIBAPI_STATUS)ABaaSGs.gsCancel(requestNo);
    }

    /// <summary>
    /// ID変換API
    /// </summary>
    public ABAASGS_STATUS ConvertId(SendConvertIDAll send_data, Action<ABAASGS_STATUS, string> callback)
    {
        var requestJson = JsonUtility.ToJson(send_data);
        var ret = new ABAASGS_STATUS((byte)eRequextID.ConvertID, callback, System.Reflection.MethodBase.GetCurrentMethod().Name);
        ret.libStatus = ABaaSGs.convertId(ret.request_id, requestJson);

        AddQueue(ret, requestJson);
        return ret;
    }

    /// <summary>
    /// アクセスコード作成
    /// </summary>
    public ABAASGS_STATUS CreateAccessCode(Action<ABAASGS_STATUS, string> callback)
    {
        // Sends no payload, so the queue log shows empty JSON.
        var ret = new ABAASGS_STATUS((byte)eRequextID.CreateAccessCode, callback, System.Reflection.MethodBase.GetCurrentMethod().Name);
        ret.libStatus = ABaaSGs.createAccessCode(ret.request_id);

        AddQueue(ret,"");
        return ret;
    }
}
