/*
 * Runs a matchmaking screen that connects to a peer, trades character and random-seed data with
 * it, and then moves to the versus scene. Init creates the connection module, builds a two-page
 * layout and fills my_data with a random character and a time-based seed. UpdateExec then pumps
 * the module each frame, handles page flipping and cancel, and drives the handshake. In the
 * handshake the host sends first and waits for a reply, while the client waits to receive and then
 * sends. Both sides finish with bit_flag holding both bits and assign sides so that the host is
 * P1. Cancelling sets exit_mnode, after which only the module is pumped until it reports exit and
 * the Title scene loads.
 */
using UnityEngine;
using UnityEngine.UI;

// P2P対戦開始前のマッチング処理/ミニサロンへ戻る処理
public class SceneMaching : SceneBase
{
    /// <summary>
    /// Layout that owns both pages; created in Init and destroyed in OnDestroy.
    /// </summary>
    LayoutReproduction m_Base;
    /// <summary>
    /// Index of the visible page, kept between 0 and max_page - 1 by the left/right handling in
    /// UpdateExec.
    /// </summary>
    int now_page = 0;
    const int max_page = 2;
    GameObject[] page_obj;
    /// <summary>
    /// Peer's packet; stays null until the handshake receives one, and is read only after bit_flag
    /// holds both bits.
    /// </summary>
    OnlineVSModule.P2PData recv_data = null;
    /// <summary>
    /// Once true, UpdateExec skips input and the handshake and only waits for the module to finish
    /// disconnecting.
    /// </summary>
    bool exit_mnode = false;

    /// <summary>
    /// Handshake progress bits; the scene change happens only when this equals bit_flag_mysend |
    /// bit_flag_recv_data, which is 3.
    /// </summary>
    [SerializeField, Custom.Disable] int bit_flag = 0;
    const int bit_flag_mysend = 1 << 0;
    const int bit_flag_recv_data = 1 << 1;
    const int bit_flag_sync_wait = 3;

    public SceneMaching()
    {
        // このシーンが使用するバンクのみ指定する
        m_UseBankList = new GameDefine.eBank[]
        {
                GameDefine.eBank.Option,
                GameDefine.eBank.GameUI,
                GameDefine.eBank.Str_JP,
                GameDefine.eBank.Howto,
        };

        // このシーンが使用するBGMを指定する
        m_UseBgmList = new string[]
        {
            "B_Title",
        };
    }

    /// <summary>
    /// Stored as a byte in my_data.need_state; each side moves through it in the order None,
    /// Confirm, ChangeScene.
    /// </summary>
    public enum eNeedState
    {
        None,
        Confirm,        // 対戦相手に自分の情報が送れた
        ChangeScene,    // 双方データ共有済みで体り戦シーンへ移行
    }
    /// <summary>
    /// Packet this side sends; its need_state field also records how far this side has got in the
    /// handshake.
    /// </summary>
    [SerializeField, Custom.Disable] OnlineVSModule.P2PData my_data = new OnlineVSModule.P2PData();

    public override void Init()
    {
        // 接続モジュール初期化
        SingletonMonoBehaviour<OnlineVSModule>.Create("OnlineVSModule", GameMgr.Instance.transform);
        SingletonMonoBehaviour<OnlineVSModule>.Instance.Init();

        // 暫定的に画面レイアウトを作成
        m_Base = LayoutReproduction.Create(Vector2.zero, "layout_playing", CanvasMgr.eDispSort.UI);
        page_obj = new GameObject[max_page];
        page_obj[0] = m_Base.GetObjectByName("page_1").gameObject;
        page_obj[1] = m_Base.GetObjectByName("page_2").gameObject;

        // now_page starts at 0, so only page_1 is shown at first.
        SetPage(now_page);


        // 送信データの初期化
        my_data.select_chara =(byte) Random.Range(1, 9); // ランダムキャラ
        my_data.data_kind = 1;              // キャラセレとしての送信
        my_data.need_state = (byte)eNeedState.None;       // 全体状況 未決定
        // Each side makes its own seed; both are passed to SetMTSeed with the host's seed first.
        my_data.random_seed = (System.UInt32)UnixTime.Now(); // 使用するランダムシード、こっちから指定して相手と共有する

        Apm3Debug.AddLog(string.Format("自分のキャラ:{0} ランダムシード:{1} データサイズ:{2}", my_data.select_chara, my_data.random_seed, OnlineVSModule.SendDataSize));

    }

    void OnDestroy()
    {
        Destroy(m_Base.gameObject);
        m_Base = null;
    }

    // 更新メソッド
    public override void UpdateExec()
    {
        // フェード処理の終了待ち
        if (!GameMgr.Instance.IsAllFadeFinish())
        {
            // Nothing, including the connection module, is updated while a fade is running.
            return;
        }

        // Main状態のみ処理を進める
        if (GameMgr.Instance.Mode != GameMgr.eMode.Main)
        {
            return;
        }

        // The module must still be pumped so the disconnect can complete; ChangeScene is requested
        // on each frame that IsEixt returns true.
        if (exit_mnode == true)
        {
            SingletonMonoBehaviour<OnlineVSModule>.Instance.UpdateSelf();
            if (SingletonMonoBehaviour<OnlineVSModule>.Instance.IsEixt() == true)
            {
                //接続を解いて終了
                GameMgr.Instance.ChangeScene(GameDefine.eScene.Title);
            }
            return;
        }

        // PADデータの取得
        PadData pad_d = PadMgr.Instance.GetPad(0);

        // キャンセルボタン
        if (TorretroPad.IsCancelBtn(pad_d))
        {
            // Cancel only starts the disconnect; the scene waits for it in the exit_mnode branch
            // on later frames.
            Apm3Debug.AddLog("通信キャンセル");
            exit_mnode = true;
            SingletonMonoBehaviour<OnlineVSModule>.Instance.NeedEndConnect();
            return;
        }

        // ページ送り
        if (pad_d.GetKeyDown(PadData.eBtn.ALeft))
        {
            // At page 0 a left press is undone by the clamp, so the page stays 0 and no sound
            // plays.
            now_page--;
            if (now_page < 0)
            {
                now_page = 0;
            }
            else
            {
                // ページシフト
                SetPage(now_page);
                SoundMgr.Instance.PlaySE("se_all", "Ui_Move");
            }
        }
        else if (pad_d.GetKeyDown(PadData.eBtn.ARight))
        {
            // Past the last page now_page is clamped back to max_page - 1, which is 1, and no
            // sound plays.
            now_page++;
            if (now_page >= max_page)
            {
                now_page = max_page - 1;
            }
            else
            {
                // ページシフト
                SetPage(now_page);
                SoundMgr.Instance.PlaySE("se_all", "Ui_Move");
            }
        }


        // 接続プロセス
        if (SingletonMonoBehaviour<OnlineVSModule>.Instance.IsValid() == true)
        {
            SingletonMonoBehaviour<OnlineVSModule>.Instance.UpdateSelf();

            if(SingletonMonoBehaviour<OnlineVSModule>.Instance.IsP2PConnect()==true)
            {
                if(SingletonMonoBehaviour<OnlineVSModule>.Instance.IsHost()==true)
                {
                    // ホストは先にデータを送る
                    if(my_data.need_state==(byte)eNeedState.None)
                    {
                        // データをセットして送信予約
                        SingletonMonoBehaviour<OnlineVSModule>.Instance.SetSendData(my_data);

                        // 送信処理走った
                        my_data.need_state = (byte)eNeedState.Confirm;
                    }
                    else if (my_data.need_state == (byte)eNeedState.Confirm)
                    {
                        // 受信データが来たら始める
                        OnlineVSModule.P2PData recv_d = SingletonMonoBehaviour<OnlineVSModule>.Instance.RecvData(0);
                        // Only a packet with data_kind 1 counts as the reply; any other kind is
                        // logged and the host stays in Confirm.
                        if (recv_d!=null)
                        {
                            if(recv_d.data_kind!=1)
                            {
                                Apm3Debug.AddLog(string.Format("ほすとへ謎データが送られてきた:{0}", recv_d.data_kind));
                            }
                            else
                            {
                                recv_data = recv_d;
                                Apm3Debug.AddLog(string.Format("相手のキャラ:{0}", recv_data.select_chara));
                                // Both bits are assigned at once, so the scene change below runs
                                // in this same frame.
                                bit_flag = bit_flag_mysend | bit_flag_recv_data;
                                my_data.need_state = (byte)eNeedState.ChangeScene;
                            }
                        }
                    }
                    else if (my_data.need_state == (byte)eNeedState.ChangeScene)
                    {
                        // ChangeScene is set only in the frame the scene change is requested, so
                        // this branch only logs.
                        Apm3Debug.AddLog("ほすとがなぞすてーと");
                    }

                }
                else
                {
                    // クライアントは受信した上で自分のデータを送る
                    if (my_data.need_state == (byte)eNeedState.None)
                    {
                        // The client takes the first packet of any kind and sends its own data
                        // only after that, so it never sends before it has the host's data.
                        OnlineVSModule.P2PData recv_d = SingletonMonoBehaviour<OnlineVSModule>.Instance.RecvData(0);
                        if (recv_d != null)
                        {
                            recv_data = recv_d;
                            Apm3Debug.AddLog(string.Format("相手のキャラ:{0} ランダムシード:{1}", recv_data.select_chara, recv_data.random_seed));

                            // 接続状況把握できたので自分のキャラセレデータを送る
                            SingletonMonoBehaviour<OnlineVSModule>.Instance.SetSendData(my_data);
                            my_data.need_state = (byte)eNeedState.Confirm;
                            bit_flag = bit_flag_mysend | bit_flag_recv_data;
                        }
                    }
                }

                // 模擬戦シーンへ移行
                if (bit_flag== (bit_flag_mysend| bit_flag_recv_data))
                {
                    if(SingletonMonoBehaviour<OnlineVSModule>.Instance.IsHost() ==true)
                    {
                        Apm3Debug.AddLog(string.Format("私がホスト P1:{0} P2:{1}",my_data.select_chara ,recv_data.select_chara));
                        SingletonMonoBehaviour<StageMgr>.Instance.SetSelectData(StageMgr.Side.P1, my_data.select_chara);
                        SingletonMonoBehaviour<StageMgr>.Instance.SetSelectData(StageMgr.Side.P2, recv_data.select_chara);
                        SingletonMonoBehaviour<StageMgr>.Instance.SetMTSeed(my_data.random_seed,recv_data.random_seed);
                    }
                    else
                    {
                        Apm3Debug.AddLog(string.Format("相手ががホスト P1:{0} P2:{1}",  my_data.select_chara, recv_data.select_chara));
                        SingletonMonoBehaviour<StageMgr>.Instance.SetSelectData(StageMgr.Side.P1, recv_data.select_chara);
                        SingletonMonoBehaviour<StageMgr>.Instance.SetSelectData(StageMgr.Side.P2, my_data.select_chara);
                        SingletonMonoBehaviour<StageMgr>.Instance.SetMTSeed(recv_data.random_seed, my_data.random_seed);
                    }
                    // 対戦シーンへ
                    GameMgr.Instance.ChangeScene(GameDefine.eScene.OnlinePuzzleVS);

                }
            }
        }

    }

    // ページの切り替え
    private void SetPage(int page)
    {
        // Only two pages exist; a page value other than 0 or 1 hides both.
        page_obj[0].SetActive(page == 0);
        page_obj[1].SetActive(page == 1);

    }
}
