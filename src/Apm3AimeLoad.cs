/*
 * Drives a card-login screen as a state machine that advances once per physics step and keeps its
 * position in the phase field. It checks the card database, starts the reader, polls, and may ask
 * a yes/no question about the card. It then builds a result and either runs a server download and
 * upload or shows the access code. Init must run first: it finds the two countdown digit images
 * and loads the 99-second limit that FixedUpdate counts down, and a limit that runs out pushes the
 * screen towards OutUI. Outside code watches IsOutOfLoad to learn when the screen is finished.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Spine;
using DG.Tweening;
using static ABaaSGs;

public class Apm3AimeLoad : SingletonMonoBehaviour<Apm3AimeLoad>
{
    /// <summary>
    /// Indexed by casting an eMainText value, so the entries must stay in the same order as that
    /// enum; both have 13 members.
    /// </summary>
    private readonly string[] main_message = {
        "",
        "ボタン１でカードの読み込み。ボタン２でアクセスコード確認。\nスタートボタンを押すとモード選択へ戻ります。",
        "Aime対応カードまたは、おサイフケータイに対応した携帯電話を\nカードリーダーにかざしてください。\nスタートボタンを押すと読み込みをキャンセルします。",
        "こちらのAimeを使用しますか？",
        "プレイデータが使用できません\nこのAimeは前回のプレイが正常に終了されていない可能性があります。\n15分程度時間をおいてから使用してください。\nスタートボタンを押すとモード選択へ戻ります。",
        "Aimeの読み込みに失敗しました。",
        "電子マネー決済ウィンドウ表示時は、Aimeカードを利用できません",
        "Aimeデータベースが使用できません。\nスタートボタンを押すとモード選択へ戻ります。",
        "読み込みはキャンセルされました。\nスタートボタンを押すとモード選択へ戻ります。",
        "ネットワークエラーが起こりました\nスタートボタンを押すとモード選択へ戻ります。",
        "ボタン1を押している間だけ、アクセスコードが表示されます。\nスタートボタンを押すとタイトル画面に戻ります。",
        "Aimeを正常に読み取ることができませんでした。\nAime対応カードまたは、おサイフケータイに対応した携帯電話を\nもう一度カードリーダーにかざしてください。\nスタートボタンを押すとタイトル画面に戻ります。",
        "Aimeリーダー が非接続のため使用できません。\nカードを読み取ることができませんでした。"
    };

    /// <summary>
    /// One value per main_message entry; SetMainText keeps the last one it showed in
    /// _main_text_state.
    /// </summary>
    private enum eMainText
    {
        None,
        SelectMode,
        Poling,
        UseConfirm,
        DoubleLogin,
        LoadFailed,
        EmonyError,
        AimeDBNotAlive,
        UserLoadCancel,
        NetworkError,
        CardIDConfirm,
        LoadError,
        CardReaderNone,
    }

    private eMainText _main_text_state;
    [SerializeField] private GameObject ConfirmFeliCaDBObj = null;
    [SerializeField] private GameObject ConfirmAimeDBObj = null;
    [SerializeField] private CanvasGroup yesno_select_obj = null;
    [SerializeField] private Image[] yesno_cursor_img = null;
    [SerializeField] private Button[] yesno_btn = null;
    [SerializeField] private Text main_text = null;
    [SerializeField] private Text title_text = null;
    [SerializeField] private Text body_text = null;
    /// <summary>
    /// Filled in the Result phase from the reader, and replaced by a fresh empty instance when the
    /// player declines or the timeout hits during SuccessExit.
    /// </summary>
    [SerializeField, Custom.Disable] private Apm3Const.AimeResult _aime_result = null;

    /// <summary>
    /// Two digit images, ones at index 0 and tens at index 1, set up by InitReference.
    /// </summary>
    [SerializeField, Custom.Disable] private Image[] count_down_num = null;
    [SerializeField] private Sprite[] count_down_num_sprite = null;

    [SerializeField]
    private Image _touche_icon_img;

    /// <summary>
    /// True when the reader is used only to show the card's access code instead of loading user
    /// data; set by Init or by the Idle phase buttons.
    /// </summary>
    private bool is_acode_confirm = false;
    /// <summary>
    /// Seconds left before the screen cancels itself; reduced each FixedUpdate and reset to 99 by
    /// Init and when a card confirmation prompt appears.
    /// </summary>
    private float load_limit_time = 0.0f;
    /// <summary>
    /// Whole-second value last drawn, so the digits are redrawn only when it changes.
    /// </summary>
    private int disp_limit_time = 0;


    /// <summary>
    /// Makes the timeout handling in FixedUpdate run only once.
    /// </summary>
    private bool auto_cancel = false;
    /// <summary>
    /// Holds -1 until UpdateYesNoCursor(true) sets it to 0, and 0 or 1 after that; 0 is the
    /// accepting choice in Confirm and SuccessExit.
    /// </summary>
    private int yesno_cursor_pos = -1;

    /// <summary>
    /// Index 0 gets the Num_1 object and index 1 gets Num_0, and UpdateCountDownTime writes the
    /// ones digit into index 0.
    /// </summary>
    protected void InitReference() {
        count_down_num = new Image[2];
        count_down_num[0] = this.transform.Find("Panel/CountDownGroup/Num_1").gameObject.GetComponent<Image>();
        count_down_num[1] = this.transform.Find("Panel/CountDownGroup/Num_0").gameObject.GetComponent<Image>();
    }

    protected enum MainLoopPhase {
        First = 0,
        Idle,
        DBAlive,
        Start,
        Polling,
        Confirm,
        Result,
        Cancel,
        Cancelling,
        ABaaSGsWait,
        CardIDConrifm,
        SuccessExit,
        ErrorExit,
        Exit,
        //アナザーから使用
        RetryConfirm,
        OutUI,
    }
    /// <summary>
    /// Becomes true once phase reaches OutUI; FixedUpdate's switch has no OutUI case, so nothing
    /// more happens there.
    /// </summary>
    public bool IsOutOfLoad {
        get { return phase == MainLoopPhase.OutUI; }
    }
    [SerializeField, Custom.Disable]
    private MainLoopPhase phase = MainLoopPhase.First;

    const ApmDll.Input.InputSwitch CancelInputBtn = ApmDll.Input.InputSwitch.Start;


    /// <summary>
    /// Starts directly at DBAlive, skipping First and Idle. Must run before the first FixedUpdate:
    /// while load_limit_time is still 0, the first step drives it below zero and the next step's
    /// timeout sends the screen to OutUI.
    /// </summary>
    public void Init(bool card_coard_check, Sprite[] num_array) {
        InitReference();
        phase = MainLoopPhase.DBAlive;
        is_acode_confirm = card_coard_check;
        load_limit_time = Apm3Const.AIME_LOAD_LIMIT_TIME;
    }

    private bool one_send = false;
    /// <summary>
    /// Rewrites the text only when the state changes, and never replaces LoadError with Poling.
    /// After a Warning read error the reader restarts and Polling calls SetMainText(Poling) every
    /// step, so without that rule the retry message would vanish at once. The touch icon is set on
    /// every call and is shown for both Poling and LoadError.
    /// </summary>
    private void SetMainText(eMainText state) {
        if (_main_text_state != state) {
            if((_main_text_state != eMainText.LoadError || state != eMainText.Poling)) {
                main_text.text = main_message[(int)state];
                _main_text_state = state;
            }
        }
        _touche_icon_img.enabled = ((state == eMainText.Poling)||(state == eMainText.LoadError));
    }

    /// <summary>
    /// With is_init the cursor goes to 0 unconditionally. Otherwise Left, checked first, picks 0
    /// and Right picks 1. Images, highlight reset and the move sound change only when the pick
    /// differs from the current position, so holding a direction does nothing more.
    /// </summary>
    private void UpdateYesNoCursor(bool is_init) {
        if (is_init) {
            yesno_cursor_pos = 0;
            yesno_cursor_img[0].enabled = (yesno_cursor_pos == 0);
            yesno_cursor_img[1].enabled = (yesno_cursor_pos == 1);
            return;
        }
        int temp_new_pos = -1;

        if (ApmDll.Input.IsOnNow(ApmDll.Input.InputSwitch.Left)) {
            temp_new_pos = 0;
        }
        else if (ApmDll.Input.IsOnNow(ApmDll.Input.InputSwitch.Right)) {
            temp_new_pos = 1;
        }
        if (yesno_cursor_pos != temp_new_pos && temp_new_pos != -1) {
            yesno_cursor_pos = temp_new_pos;
            yesno_cursor_img[0].enabled = (yesno_cursor_pos == 0);
            yesno_cursor_img[1].enabled = (yesno_cursor_pos == 1);
            yesno_cursor_img[temp_new_pos].gameObject.GetComponent<HVSImage>().ResetLuminus();
            SoundMgr.Instance.PlaySE("se_all", "Ui_Move");
        }
    }

    private void FixedUpdate() {
        // While that window is open the whole step returns here, so the countdown stops and no
        // phase advances.
        if (ApmDll.Emoney.IsOpenMainWindow()) {
            SetMainText(eMainText.EmonyError);
            return;
        }

        // On timeout, SuccessExit drops the read result so nothing is handed on. Polling and
        // Confirm go through Cancel so the reader request is stopped before exit, and every other
        // phase jumps straight to OutUI.
        if(load_limit_time < 0 && auto_cancel == false) {
            auto_cancel = true;
            switch (phase) {
                case MainLoopPhase.SuccessExit:
                    _aime_result = new Apm3Const.AimeResult();//読み直し必須
                    phase = MainLoopPhase.OutUI;
                    break;
                case MainLoopPhase.Polling:
                case MainLoopPhase.Confirm:
                    phase = MainLoopPhase.Cancel;
                    break;
                case MainLoopPhase.ErrorExit:
                    phase = MainLoopPhase.OutUI;
                    break;
                default:
                    phase = MainLoopPhase.OutUI;
                    break;
            }
        }

        // Time.deltaTime inside FixedUpdate is the fixed step length, so a limit of 99 lasts 99
        // seconds of game time.
        load_limit_time -= Time.deltaTime;


        UpdateCountDownTime();
        switch (phase) {
            case MainLoopPhase.First:
            {
                phase = MainLoopPhase.Idle;
                SetMainText(eMainText.SelectMode);
                break;
            }
            case MainLoopPhase.Idle:
            {
                // Button 1 reads a card for login, button 2 only shows the access code, and Start
                // leaves.
                if (ApmDll.Input.IsOnNow(ApmDll.Input.InputSwitch.Push01)) {
                    is_acode_confirm = false;
                    phase = MainLoopPhase.DBAlive;
                    break;
                }
                if (ApmDll.Input.IsOnNow(ApmDll.Input.InputSwitch.Push02)) {
                    is_acode_confirm = true;
                    phase = MainLoopPhase.DBAlive;
                    break;
                }
                if (ApmDll.Input.IsOnNow(ApmDll.Input.InputSwitch.Start)) {
                    is_acode_confirm = false;
                    SetMainText(eMainText.UserLoadCancel);
                    phase = MainLoopPhase.Exit;
                    break;
                }

                break;
            }
            case MainLoopPhase.DBAlive:
            {
                // If the database is not alive, polling never starts.
                if (ApmDll.Aime.IsDBAlive()) {
                    phase = MainLoopPhase.Start;
                }
                else {
                    SetMainText(eMainText.AimeDBNotAlive);
                    phase = MainLoopPhase.ErrorExit;
                    //フォールバック
                }
                break;
            }
            case MainLoopPhase.Start:
            {
                // A failed reader start is reported as a network error, with error LED and sound.
                if (ApmDll.Aime.Start()) {
                    phase = MainLoopPhase.Polling;
                }
                else {
                    Debug.Log("Aimeポーリングのスタートに失敗");
                    ApmDll.Aime.SetLedError();
                    SoundMgr.Instance.PlaySE("se_all", "aime_error", false, 0f, true);
                    SetMainText(eMainText.NetworkError);
                    phase = MainLoopPhase.ErrorExit;
                }
                break;
            }
            case MainLoopPhase.Polling:
            {
                // Called every step; the cached state in SetMainText stops repeated rewrites and
                // keeps a LoadError message visible.
                SetMainText(eMainText.Poling);

                if (ApmDll.Aime.IsBusy()) {
                    //ポーリング中
                    if (ApmDll.Aime.HasConfirm()) {//Result.Resultだったら処理する
                        //アクセスコードの確認処理へ移行
                        Debug.Log(string.Format("[Aime] 確認が必要:{0}", ApmDll.Aime.GetConfirm()));

                        // The reader wants a yes/no answer. The matching panel is shown; any other
                        // confirm type leaves the step without changing phase, so the check
                        // repeats next step.
                        var confirm_type = ApmDll.Aime.GetConfirm();
                        switch (confirm_type) {
                            case ApmDll.Aime.AimeConfirm.FeliCaDB: ConfirmFeliCaDBObj.SetActive(true); break;
                            case ApmDll.Aime.AimeConfirm.AimeDB: ConfirmAimeDBObj.SetActive(true); break;
                            default: return;
                        }

                        yesno_select_obj.alpha = 1.0f;
                        UpdateYesNoCursor(true);
                        phase = MainLoopPhase.Confirm;
                        // In access-code mode an AimeDB confirmation is refused at once: the panel
                        // is hidden again, the reader request is cancelled and the phase stays
                        // Polling without resetting the limit. Otherwise the limit goes back to 99
                        // for the prompt.
                        if (is_acode_confirm && confirm_type == ApmDll.Aime.AimeConfirm.AimeDB) {
                            ConfirmAimeDBObj.SetActive(false);
                            yesno_select_obj.alpha = 0.0f;
                            ApmDll.Aime.Cancel();
                            phase = MainLoopPhase.Polling;
                        }
                        else {
                            load_limit_time = Apm3Const.AIME_LOAD_LIMIT_TIME;
                        }
                    }

                    //カンセンケンチ
                    if (ApmDll.Input.IsOnNow(ApmDll.Input.InputSwitch.Start)) {
                        // This check runs after the confirmation block in the same step, so a
                        // Start press there overrides Confirm with Cancel.
                        SoundMgr.Instance.PlaySE("se_all", "Ui_Cancel", false, 0f, true);
                        SetMainText(eMainText.UserLoadCancel);
                        phase = MainLoopPhase.Cancel;
                        break;
                    }
                }
                else {
                    //本来はIsSuccessだが、Cancel通しての取得打切りをEmptyとして区別しているがシームレスにするため敢えて同じ処理を通す
                    phase = MainLoopPhase.Result;
                }

                break;
            }
            case MainLoopPhase.Confirm:
            {
                // Hides the main text and the touch icon while the yes/no panel is up.
                SetMainText(eMainText.None);
                UpdateYesNoCursor(false);
                if (ApmDll.Input.IsOnNow(ApmDll.Input.InputSwitch.Push01) && yesno_cursor_pos != -1) {//取り敢えず、ボタンだけにしている
                    SoundMgr.Instance.PlaySE("se_all", "Ui_Ok");
                    ConfirmFeliCaDBObj.SetActive(false);
                    ConfirmAimeDBObj.SetActive(false);
                    yesno_select_obj.alpha = 0.0f;
                    // Position 0 accepts: a failed AcceptConfirm cancels the read, and a
                    // successful one returns to Polling to wait for the result. Position 1
                    // cancels.
                    if (yesno_cursor_pos == 0) {
                        if (!ApmDll.Aime.AcceptConfirm()) {
                            phase = MainLoopPhase.Cancel;
                            break;
                        }
                        phase = MainLoopPhase.Polling;
                        break;
                    }else {
                        //Aime読み込みはキャンセルされました
                        SetMainText(eMainText.UserLoadCancel);
                        phase = MainLoopPhase.Cancel;
                        break;
                    }
                }
                break;
            }
            case MainLoopPhase.Result:
            {
                // Warning goes back to DBAlive to restart reading. Network, Fatal and any other
                // category end in ErrorExit, and Fatal shows the no-reader message instead when no
                // reader is detected.
                if (ApmDll.Aime.HasError()) {//中身のあるError
                    var error = ApmDll.Aime.GetErrorCategory();
                    //アクセスコードの再読み出し処理移行のエラーメッセージ表示（Warning）
                    switch (error) {
                        case ApmDll.Aime.AimeErrorCategory.Warning:
                        {//ポーリング失敗　ポーリング（結果取得処理）に移行;
                            SoundMgr.Instance.PlaySE("se_all", "aime_error", false, 0f, true);
                            SetMainText(eMainText.LoadError);
                            phase = MainLoopPhase.DBAlive; 
                            break;
                        }
                        case ApmDll.Aime.AimeErrorCategory.Network:
                        {//ネットワークエラーの表示として処理;
                            ApmDll.Aime.SetLedError();
                            SoundMgr.Instance.PlaySE("se_all", "aime_error", false, 0f, true);
                            SetMainText(eMainText.NetworkError); 
                            phase = MainLoopPhase.ErrorExit; 
                            break;
                        }
                        default:
                        case ApmDll.Aime.AimeErrorCategory.Fatal:
                        {//エラー終了　タイトルに戻るを表示して終了するように;
                            SetMainText(eMainText.NetworkError);
                            //エラー時に追加で蓋開き連絡してもらいたいとの要望
                            if (!ApmDll.Aime.IsReaderDetected()) {
                                SetMainText(eMainText.CardReaderNone);
                            }
                            phase = MainLoopPhase.ErrorExit;
                            break;
                        }
                    }
                    Debug.Log("Aimeでロードエラー:" + error);
                }
                else {//Response残らないからここでLEDオンが良さそう。
                    ApmDll.Aime.SetLedSuccess();
                }

                // Skips building a result when the error handling above chose ErrorExit or
                // DBAlive.
                if (ApmDll.Aime.HasResult() && phase != MainLoopPhase.ErrorExit && phase != MainLoopPhase.DBAlive) {
                    _aime_result = new Apm3Const.AimeResult();

                    _aime_result.reader_connected = ApmDll.Aime.IsReaderDetected();
                    _aime_result.is_mobile = ApmDll.Aime.IsMobile();
                    var access_code = new ApmDll.Aime.AccessCode();
                    if (ApmDll.Aime.GetAccessCode(ref access_code)) {
                        _aime_result.access_code = string.Copy(access_code.ValuesStr());
                        Apm3Debug.AddLog("AC:" + _aime_result.access_code);
                    }

                    uint aime_id = 0;
                    if (ApmDll.Aime.GetAimeId(ref aime_id)) {
                        // Stored as a decimal string, so 1234 becomes "1234".
                        _aime_result.aimeID = "" + aime_id;
                        Apm3Debug.AddLog("ID:" + _aime_result.aimeID);
                    }
                    Debug.Log(_aime_result.ToString());
                    // In access-code mode the split code is put in body_text but kept hidden until
                    // CardIDConrifm shows it.
                    if (is_acode_confirm) {
                        phase = MainLoopPhase.CardIDConrifm;
                        SetMainText(eMainText.CardIDConfirm);
                        body_text.text = Apm3Util.GetSplitAimeCode(_aime_result.access_code);
                        body_text.enabled = false;
                        SoundMgr.Instance.PlaySE("se_all", "aime_access_code", false, 0f, true);
                        ApmDll.Aime.SetLedSuccess();

                    } else {
                        // A valid result downloads user data for its numeric id, asking for two
                        // rankings. The phase waits in ABaaSGsWait while the callbacks choose
                        // between ErrorExit and SuccessExit.
                        if (_aime_result.IsValid()) {
                            LoadingText.Instance.LoadingImgVisible(true);
                            uint temp_user_id = _aime_result.UserIDNum();
                            SendDownloadUserData send_data = new SendDownloadUserData();
                            send_data.user.user_id = temp_user_id;
                            send_data.user.rankings = new SendDownloadUserData_User_Ranking[] { new SendDownloadUserData_User_Ranking() { ranking_id = 1, type = 0 , teid = 0 } ,  new SendDownloadUserData_User_Ranking() { ranking_id = 2, type = 0 , teid = 0 } };
                            Apm3ABaaSGsModule.Instance.DownloadUserData(send_data,true,(ABAASGS_STATUS status, string json) =>{
                                if (phase == MainLoopPhase.OutUI) {
                                    return;
                                }
                                // A non-unique user id or any library failure is shown as the
                                // double-login message.
                                if(status.serverStatus.abaasGsStatus == (int)ABaaSGs.ABAASGS_SERVER_CODE.USERID_NOT_UNIQUE ||status.libStatus != ABAASGS_LIB_CODE.SUCCESS) {
                                    SoundMgr.Instance.PlaySE("se_all", "aime_error", false, 0f, true);
                                    ApmDll.Aime.SetLedError();
                                    SetMainText(eMainText.DoubleLogin);
                                    phase = MainLoopPhase.ErrorExit;
                                } else {
                                        ResponseUserAll data = JsonUtility.FromJson<ResponseUserAll>(json);
                                        data.user.name  = RankingData.DispRankData.GetName(data.user.name);
                                        // The summary holds the name, the high score and two
                                        // ranking lines, and a rank of 0 or a missing entry shows
                                        // a dash. For example, rankings with ranks 0 and 3 give a
                                        // dash on the first line and 3 with the rank suffix on the
                                        // second, while a one-element array gives a dash on the
                                        // second line.
                                        string body_mes = "ユーザー名 "+data.user.name+" \n "+ string.Format("ハイスコア {0}\n",data.user.savedata.high_score);
                                        if(data.user.rankings != null&&data.user.rankings.Length > 0) {
                                            if(data.user.rankings[0].rank == 0) {
                                                body_mes += "とことんランキング -";
                                            }else {
                                                body_mes += string.Format("とことんランキング {0}位",data.user.rankings[0].rank);
                                            }
                                        }else {
                                            body_mes += "とことんランキング -";
                                        }
                                        body_mes += "\n";
                                        if(data.user.rankings != null&&data.user.rankings.Length > 1) {
                                            if(data.user.rankings[1].rank == 0) {
                                                body_mes += "連勝数ランキング -";
                                            }else {
                                                body_mes += string.Format("連勝数ランキング {0}位",data.user.rankings[1].rank);
                                            }
                                        }else {
                                            body_mes += "連勝数ランキング -";
                                        }

                                    // Sends back the same id, name and save data with rankings
                                    // left null; the summary and yes/no choice appear only when
                                    // this upload succeeds.
                                    SendUploadUserData upload_data = new SendUploadUserData();//リセット処理
                                    upload_data.user.user_id = send_data.user.user_id;
                                    upload_data.user.name = data.user.name;
                                    upload_data.user.savedata = data.user.savedata;
                                    upload_data.rankings = null;//未指定
                                    Apm3ABaaSGsModule.Instance.UploadUserData(upload_data,true,(ABAASGS_STATUS status2, string recvJson)=> {
                                        if (phase == MainLoopPhase.OutUI) {
                                            return;
                                        }
                                        if(Apm3ABaaSGsModule.ISApiSuccess(status2) == false) {
                                            // The loading image stays on here and is hidden by the
                                            // ErrorExit phase on the next step.
                                            SetMainText(eMainText.NetworkError);
                                            phase = MainLoopPhase.ErrorExit;
                                        } else {
                                            LoadingText.Instance.LoadingImgVisible(false);
                                            phase = MainLoopPhase.SuccessExit;
                                            SetMainText(eMainText.UseConfirm);
                                            // Appended after SetMainText so the summary follows
                                            // the use-confirm question; SuccessExit never calls
                                            // SetMainText, so the appended text stays.
                                            main_text.text += "\n\n" + body_mes;
                                            UpdateYesNoCursor(true);
                                            yesno_select_obj.alpha = 1.0f;
                                            SoundMgr.Instance.PlaySE("se_all", "aime_success", false, 0f, true);
                                            ApmDll.Aime.SetLedSuccess();
                                        }
                                    });
                                }
                            });
                            phase = MainLoopPhase.ABaaSGsWait;
                        }else {
                            // An invalid result skips the server and shows the question without a
                            // summary.
                            LoadingText.Instance.LoadingImgVisible(false);
                            phase = MainLoopPhase.SuccessExit;
                            SetMainText(eMainText.UseConfirm);
                            UpdateYesNoCursor(true);
                            yesno_select_obj.alpha = 1.0f;
                        }
                    }
                }
                break;
            }
            case MainLoopPhase.Cancel:
            {
                // A successful cancel request waits in Cancelling until the reader is no longer
                // busy; a failed one goes back to Polling.
                if (ApmDll.Aime.Cancel()) {
                    phase = MainLoopPhase.Cancelling;
                }
                else {
                    //取消成功がわけわからんから一旦ポーリングに戻す
                    phase = MainLoopPhase.Polling;
                    Debug.Log("Aimeのポーリングキャンセルに失敗");
                }
                break;
            }
            case MainLoopPhase.Cancelling:
            {
                if (!ApmDll.Aime.IsBusy()) {
                    phase = MainLoopPhase.Exit;
                    //穏便脱出
                }
                break;
            }
            case MainLoopPhase.CardIDConrifm: {
                // Checked every step, so the code is visible only while button 1 is held. Start
                // leaves without passing the result to Apm3Module.
                if (ApmDll.Input.IsOn(ApmDll.Input.InputSwitch.Push01)) {
                    body_text.enabled = true;
                } else {
                    body_text.enabled = false;
                }

                if (ApmDll.Input.IsOnNow(ApmDll.Input.InputSwitch.Start)) {
                    phase = MainLoopPhase.OutUI;
                }
                break;
            }
            case MainLoopPhase.SuccessExit:
            {
                // Yes passes the read result to Apm3Module. No passes a fresh empty result, so the
                // card must be read again.
                UpdateYesNoCursor(false);
                if (ApmDll.Input.IsOnNow(ApmDll.Input.InputSwitch.Push01) && yesno_cursor_pos != -1) {//取り敢えず、ボタンだけにしている
                    SoundMgr.Instance.PlaySE("se_all", "Ui_Ok");
                    yesno_select_obj.alpha = 0.0f;
                    if (yesno_cursor_pos != 0) {
                        //Cancelの場合はもう一回読み込みに飛ばす
                        _aime_result = new Apm3Const.AimeResult();//読み直し必須
                    }
                    Apm3Module.Instance.SetAimeData(_aime_result);
                    phase = MainLoopPhase.OutUI;
                }
                break;
            }
            case MainLoopPhase.ErrorExit:
            {
                // Runs every step, so a loading image left on by a failed server call is hidden.
                LoadingText.Instance.LoadingImgVisible(false);
                if (ApmDll.Input.IsOnNow(ApmDll.Input.InputSwitch.Start)) {
                    phase = MainLoopPhase.Exit;
                }
                break;
            }
            case MainLoopPhase.Exit:
            {
                // Exit lasts one step before OutUI.
                phase = MainLoopPhase.OutUI;
                break;
            }
            case MainLoopPhase.ABaaSGsWait:
            {//do_nothing
                break;
            }
        }
    }
    private void UpdateCountDownTime() {
        // The cast truncates toward zero, so 0.4 and -0.4 both give 0. From -1 down the value is
        // clamped to 0 for display.
        int state = (int)load_limit_time;
        if (disp_limit_time != state) {
            if (state < 0) {
                state = 0; //最小0
            }
            disp_limit_time = state;

            count_down_num[0].enabled = false;
            count_down_num[1].enabled = false;;
            // Writes the ones digit to index 0 and the tens digit to index 1, stopping once no
            // higher digits remain. For example, 42 sets index 0 to sprite 2 and index 1 to sprite
            // 4. A value of 7 sets only index 0 and leaves index 1 hidden, and 0 shows a single 0.
            // Only two digits fit, and num runs from 0 to 9, so count_down_num_sprite needs at
            // least ten entries.
            for (int i = 0; i < 2; ++i) {
                count_down_num[i].enabled = true;
                int num = state % 10;
                count_down_num[i].sprite = count_down_num_sprite[num];
                state /= 10;
                if (state == 0) {
                    break;
                }
            }
        }
    }
}
