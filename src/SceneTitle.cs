/*
 * Runs the arcade title screen as a two-level state machine. now_state waits for the start button.
 * now_select_mode then moves from the member-card choice to the game-mode menu, and falls back to
 * attract mode (None with FirstPad) on cancel or timeout. Init builds the layout, buttons and
 * texts, registers CreditHock, and loads the logo; the logo's load callback sets m_isInitDone,
 * which gates UpdateExec. While idle, UpdateExec cycles through next_scene using the static
 * advertise_scene_index. A play mode is entered only after CreditHock marks play as affordable and
 * BeginPlay spends one credit.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Custom;

public class SceneTitle : SceneBase
{
    /// <summary>
    /// First-level state: FirstPad waits for the start button, and SelectMenu covers everything
    /// after it, with the detail held in now_select_mode.
    /// </summary>
    enum eState
    {
        FirstPad = 0,
        SelectMenu,
    }

    /// <summary>
    /// Second-level state: None is attract mode, where advertise scenes may run; Aime is the
    /// use-card or no-card choice; GameMode is the mode menu.
    /// </summary>
    enum eSelect
    {
        None = 0,
        Aime,
        AimeIDWait,
        GameMode
    }

    /// <summary>
    /// These values double as indices into menu_btns, mode_desc_mes and the rows of the direction
    /// table in SelectMenuBtn, so their order must match the path array in Init.
    /// </summary>
    enum eBtn
    {
        None = -1,
        Hitori = 0,     // ひとり
        Hutari = 1,     // ふたり
        Tokoton = 2,    // とことん
        Option,         // optiongroup
        Asobikata,      // asobikatagroup
    }

    LayoutReproduction m_Base;
    LayoutSpine title_spine;

    float m_Timer;
    LayoutImage m_LR;
    /// <summary>
    /// Static, so it survives scene reloads: the full title call plays only on the first title
    /// entry of the process, and later entries play a random title voice.
    /// </summary>
    static bool first_voice_flag = false;

    [SerializeField, Disable]
    eState now_state;

    [SerializeField, Disable]
    eSelect now_select_mode;

    /// <summary>
    /// Init replaces this with an array sized from its path list, and the indices follow eBtn.
    /// </summary>
    MenuButton[] menu_btns = new MenuButton[5];
    /// <summary>
    /// Index 0 is the use-card button and index 1 the no-card button; aime_use_state holds which
    /// one is selected.
    /// </summary>
    MenuButton[] aime_menu_btns = new MenuButton[2];
    /// <summary>
    /// Only SelectMenuBtn's direction table moves this, and that table reaches only Hitori, Hutari
    /// and Tokoton, so the value stays within 0 to 2.
    /// </summary>
    int		cursor_pos;
    /// <summary>
    /// 0 means use the card and 1 means continue without it; starts at 0.
    /// </summary>
    int     aime_use_state = 0;

    /// <summary>
    /// Attract rotation, advanced one entry per advertise change by advertise_scene_index and
    /// wrapped at the end. The second Ranking entry (index 3) shows the score category instead of
    /// the total.
    /// </summary>
    GameDefine.eScene[] next_scene = {
        GameDefine.eScene.Howto,
        GameDefine.eScene.Ranking,
        GameDefine.eScene.Howto,
        GameDefine.eScene.Ranking,
        GameDefine.eScene.Howto,
        GameDefine.eScene.Advertise,
    };

    /// <summary>
    /// Set to 1 once CreditHock finds at least one credit or free play; it gates cursor movement
    /// and the decide button in the mode menu. Init resets it to 0.
    /// </summary>
    [SerializeField, Disable] int _apm3_enable_play = 0;
    /// <summary>
    /// Seconds spent in the current selection step. The card step and the mode step share it, and
    /// each resets it when it begins; passing APM3_SELECT_GAMEMODE_TIME_LIMIT returns to attract
    /// mode.
    /// </summary>
    [SerializeField, Disable] float select_gamemode_time = 0f;

    const float APM3_SELECT_GAMEMODE_TIME_LIMIT = 60f;

    Text _credit_use_text = null;
    Text _select_playmode_time_text = null;
    Text _select_aime_use_time_text = null;

    /// <summary>
    /// One description per playable mode, indexed by cursor_pos and appended under the credit-use
    /// prompt.
    /// </summary>
    string[] mode_desc_mes = new string[3] {
        "\nCPUと対戦するモードです\nお菓子が上まで積みあがるとゲームオーバーになります",
        "\n店内のプレイヤーと対戦するモードです\nLIFEが0になる、またはMATCHING TIME LEFTが0になるとゲームオーバー",
        "\n1人プレイでハイスコアを目指すモードです\nお菓子が上まで積みあがるとゲームオーバーになります"
    };

    float apm_modeselect_time = 60f;

    public SceneTitle()
    {
        // Fills the base class's use lists with the banks, BGM and SE names for this scene; Init
        // also gives B_Battle_Pinch a copy cache.
        m_UseBankList = new GameDefine.eBank[]
        {
            GameDefine.eBank.Title,
            GameDefine.eBank.GameUI,
            GameDefine.eBank.Str_JP,
            GameDefine.eBank.ApmGame,
        };

        m_UseBgmList = new string[]
        {
            "B_Title",
            "B_Battle_Pinch",
        };

        m_UseSeList = new string[]
        {
            "chara_voice_common",
        };
    }

    static int advertise_scene_index = 0;

    /// <summary>
    /// Builds the whole screen once: layout, mode and card buttons, helper texts, version info and
    /// the title logo. Input is not handled until the logo's load callback sets m_isInitDone.
    /// </summary>
    public override void Init()
    {
        PadMgr.Instance.SetPlayerNum(1);
        SoundMgr.Instance.PlayBGM("B_Title", 1.0f, 0.0f, 0.0f);
        OffScreenSpineMgr.Instance.SetEnableRoom(new bool[]{ true, true, false, false });
        SoundMgr.Instance.CreateBGMCopyAudioClipCache("B_Battle_Pinch");

        m_Base = LayoutReproduction.Create(Vector2.zero, "layout_title", CanvasMgr.eDispSort.UI, null);

        // btnスケール
        m_Base.GetObjectByName("btnscalegroup").transform.localScale = new Vector3(0.6f, 0.6f, 1f);

        // GroupBtn
        m_Base.GetObjectByName("TokotonGroup").rectTransform.anchoredPosition = new Vector2(5, -146);
        // Places the three mode groups left to right as Tokoton, Hitori, Hutari; the direction
        // table in SelectMenuBtn follows this order.
        m_Base.GetObjectByName("HutariGroup").rectTransform.anchoredPosition = new Vector2(1685f, -146f);
        m_Base.GetObjectByName("HitoriGroup").rectTransform.anchoredPosition = new Vector2(853f, -146f);

        // 特定のボタンだけ画像が違うパターン対策
        m_Base.GetObjectByName("btn_moji_title_2_1").image.sprite = SpriteBankMgr.Instance.GetSprite("btn_moji_title_22_1");
        m_Base.GetObjectByName("btn_moji_title_2_2").image.sprite = SpriteBankMgr.Instance.GetSprite("btn_moji_title_22_2");

        // -----

        string[] path =
        {
            "HitoriGroup",
            "HutariGroup",
            "TokotonGroup",
            "optiongroup",
            "asobikatagroup"
        };

        // Sized from path so that menu_btns indices match eBtn.
        menu_btns = new MenuButton[path.Length];

        for (int i = 0; i < path.Length; i++)
        {
            MenuButton mb = m_Base.GetObjectByName(path[i]).gameObject.AddComponent<MenuButton>();

            // The three mode buttons use the large button art with title sprite numbers 1 to 3;
            // options and how-to use the small art with numbers 4 and 5 (i + 1).
            if (i < 3)
            {
                mb.InitForChiled("btn_1", "btn_2", "btn_2_light", string.Format("btn_moji_title_{0}_2", i + 1), string.Format("btn_moji_title_{0}_1", i + 1));
            }
            else
            {
                mb.InitForChiled("btn_s_1", "btn_s_2", "btn_s_2_light", string.Format("btn_s_moji_title_{0}_2", i + 1), string.Format("btn_s_moji_title_{0}_1", i + 1));
            }

            mb.SetState(MenuButton.eState.UnSelect);
            mb.AddCGroup();
            menu_btns[i] = mb;
        }

        // PRESS START
        m_LR = m_Base.GetObjectByName("title_press");
        // The mode menu starts hidden; only OnAimeLoadEnd shows it, after the card step.
        m_Base.GetObjectByName("btngroup").gameObject.SetActive(false);
        m_LR.gameObject.SetActive(false);

        // AIMEカード選択ボタン
        InitAimeMenuBtn();
        m_Base.GetObjectByName("aimebtngroup").gameObject.SetActive(false);
        // Together with the line above, this leaves the press-start object active with its image
        // hidden; PcWaitProc later deactivates it.
        m_LR.gameObject.SetActive(true);
        m_LR.image.enabled = false;

        // The options and how-to buttons stay hidden, and no entry in the direction table leads to
        // them either.
        menu_btns[3].gameObject.SetActive(false);
        menu_btns[4].gameObject.SetActive(false);

        // All three modes start dimmed, and CreditHock brightens them when a credit is available.
        menu_btns[0].SetCGroupAlpha(0.5f);
        menu_btns[1].SetCGroupAlpha(0.5f);
        menu_btns[2].SetCGroupAlpha(0.5f);

        // AIMEカードを使いますかテキスト
        Text text_select_sirial = FpsDisplay.CreatText("aime_sirial_confirm_text", Vector2.zero, m_Base.GetObjectByName("aimebtngroup").transform);
        text_select_sirial.text = "ボタン２を押すとアクセスコード確認できます";
        text_select_sirial.fontSize = 40;
        text_select_sirial.alignment = TextAnchor.MiddleCenter;
        text_select_sirial.rectTransform.anchoredPosition = new Vector2(0, -154);
        text_select_sirial.color = new Color(0.3f, 0.3f, 0.3f, 0.6f);
        text_select_sirial.gameObject.GetComponent<Outline>().effectColor = new Color(1.0f, 0.701885f, 0.3160377f, 1.0f);

        // The credit-use prompt; SelectMenuBtn rewrites it with the selected mode's description,
        // and here it starts with mode 0.
        Text text_credit = FpsDisplay.CreatText("credit_use_text", Vector2.zero, m_Base.GetObjectByName("btngroup").transform);
        text_credit.text = "ボタン１で遊ぶゲームモードを決定するとクレジットを消費します\n" + mode_desc_mes[ 0 ];
        text_credit.alignment = TextAnchor.MiddleCenter;
        text_credit.rectTransform.anchoredPosition = new Vector2(0, -105);
        text_credit.color = new Color(0.3f, 0.3f, 0.3f, 0.6f);
        text_credit.lineSpacing = 0.65f;
        text_credit.gameObject.GetComponent<Outline>().effectColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        _credit_use_text = text_credit;

        // Hidden until CreditHock finds credit.
        _credit_use_text.enabled = false;
        // The mode countdown is a clone of the credit text, so it inherits the font, color,
        // alignment and outline, and it is positioned relative to that prompt.
        GameObject select_playmode_time_text_gameobject = Object.Instantiate(text_credit.gameObject);
        select_playmode_time_text_gameobject.name = "select_mode_time_left_text";
        select_playmode_time_text_gameobject.transform.SetParent(_credit_use_text.transform, false);
        _select_playmode_time_text = select_playmode_time_text_gameobject.GetComponent<Text>();
        _select_playmode_time_text.enabled = true;
        _select_playmode_time_text.text = "";
        _select_playmode_time_text.fontSize = 40;
        _select_playmode_time_text.rectTransform.anchoredPosition = new Vector2(0, 240);

        // Cloned from the mode countdown after its settings are applied, and parented to the card
        // prompt, so it sits inside aimebtngroup and shows only during the card step.
        GameObject select_use_aime_time_text_gameobject = Object.Instantiate(select_playmode_time_text_gameobject);
        select_use_aime_time_text_gameobject.name = "select_use_aime_time_left_text";
        select_use_aime_time_text_gameobject.transform.SetParent(text_select_sirial.transform, false);
        _select_aime_use_time_text = select_use_aime_time_text_gameobject.GetComponent<Text>();
        _select_aime_use_time_text.enabled = true;
        _select_aime_use_time_text.text = "";
        _select_aime_use_time_text.fontSize = 40;
        _select_aime_use_time_text.rectTransform.anchoredPosition = new Vector2(0, 250);

        // バージョンテキスト（MatchingGroup, Version, Date）
        string scopeStr = "";

        ApmDll.ApmSystemSetting.MatchingGroup matchindGroup = default(ApmDll.ApmSystemSetting.MatchingGroup);
        // The matching line is added only when the group query succeeds. Scope SAME shows the
        // group letter and number; any other scope shows the scope name instead.
        if( ApmDll.ApmSystemSetting.GetMatchingGroup( ref matchindGroup ) )
        {
            am.abaas.Link.LocationScope scope =
            (am.abaas.Link.LocationScope)SaveDataMgr.Instance.MatchingScope;

            if( scope == am.abaas.Link.LocationScope.SAME )
            {
                scopeStr += string.Format( "対戦グループ {0}{1}\n",
                    matchindGroup.Alphabet,
                    matchindGroup.Number );
            }
            else
            {
                scopeStr += "マッチング設定 (" + scope.ToString() + ")\n";
            }
        }

        // The version struct is read through a native pointer, and the line shows its major and
        // minor numbers next to the application version.
        ApmDll.ApmSystem.GameVersion gameVersion = Apm3Util.GetIntptrStrct<ApmDll.ApmSystem.GameVersion>(ApmDll.ApmSystem.GetGameVersion());
        scopeStr += string.Format( "Ver. {0}.{1} ({2}/{3})", gameVersion.major, gameVersion.minor, Application.version, "211101_1720" );
        LayoutTextData data = new LayoutTextData( scopeStr, 30, Color.black, true, LayoutImage.eTextArigen.Left, "" );
        Text text_version_info = LayoutImage.CreateText( "VersionInfo", data, 10, 1010f, CanvasMgr.eDispSort.None, m_Base ).GetUITextObj();
        text_version_info.alignment = TextAnchor.LowerLeft;
        text_version_info.fontStyle = FontStyle.Normal;
        text_version_info.fontSize = 20;
        text_version_info.color = new Color( 0.3f, 0.3f, 0.3f );
        text_version_info.lineSpacing = 1.0f;
        text_version_info.gameObject.AddComponent<Outline>().effectColor = Color.white;

        // タイトルロゴ
        SpineDataMgr.Instance.Load( SaveDataMgr.Instance.GetLangSpineName( "title" ),
            ( spine_data ) =>
            {
                // Everything in this callback runs only after the logo data has loaded, so the
                // scene stays idle until then.
                title_spine = LayoutSpine.CreateSkeletonGraphic(
                "title",
                m_Base.GetObjectByName( "spinegroup" ).transform,
                spine_data,
                null );
                title_spine.rectTransform.anchoredPosition = new Vector2Int( 0, 0 );

                // When the intro animation ends, the loop animation starts and a voice plays.
                title_spine.OneShowtAnimation( "title", 0, ( te ) =>
                {
                    title_spine.SetAnimation( "title_loop", true );

                    if( first_voice_flag == false )
                    {
                        first_voice_flag = true;
                        SoundMgr.Instance.PlayVoiceCore(
                            0,
                            "chara_voice_common",
                            "titlecall_mix",
                            0 );
                    }
                    else
                    {
                        // With int arguments Random.Range excludes the upper bound, so the voice
                        // number is 1 to 8.
                        SoundMgr.Instance.PlayVoice( 0, SoundMgr.eVoice.Title, Random.Range( 1, 9 ), 0 );
                    }
                } );

                // Unblocks UpdateExec.
                m_isInitDone = true;

                // Switches the pad to title mode only if it is still in its default mode or
                // already in Title; any other mode is left as it is.
                if( PadMgr.Instance.mode == default( PadMgr.eMode ) ||
                    PadMgr.Instance.mode == PadMgr.eMode.Title )
                {
                    PadMgr.Instance.SetTitleMode();
                }
            } );

        // Cleared before the hook is registered, so only CreditHock's check below can enable play.
        _apm3_enable_play = 0;
        Apm3Module.Instance.AddCreditCallback( CreditHock );
        Apm3Module.Instance.SetCreditTextVisible( true, false );
        Apm3Module.Instance.SetCreditTextPos( new Vector2( 0, -360f ) );
        // Calls the hook once directly, so credit inserted before the scene opened lights the
        // buttons at once.
        CreditHock( ApmDll.Credit.CreditSound.Credit );

        // DebugLog
        Apm3Debug.AddLog( $"速度難易度:{ SaveDataMgr.Instance.SpeedDifficuly.ToString() } 攻撃難易度:{ SaveDataMgr.Instance.AttackDiffculty.ToString() } ボリューム:{ SaveDataMgr.Instance.GameMasterVolume }" );
        Apm3Debug.AddLog( $"店舗名{ ApmDll.Auth.GetLocationName() } 店舗ID:{ ApmDll.Auth.GetLocationId() } カントリー:{ ApmDll.Auth.GetCountryCode() }" );
        Apm3Debug.AddLog( $"キーチップ:{ ApmDll.ApmSystem.GetKychipID() } メインボード:{ ApmDll.ApmSystem.GetBoardID() } DLL:{ Apm3Util.GetSDKFolderPath() } LOAD:{ Apm3Module.Instance.ApmDllValid() }" );

        Apm3Debug.AddLog( $"GS:{ ApmDll.Auth.GetAbaasGsServerName() } Link:{ ApmDll.Auth.GetAbaasLinkServerName() } GID:{ Apm3Util.GetIntptrString( ApmDll.ApmSystem.GetGameId() ) }" );
        Apm3Debug.AddLog( $"パケットサイズ:{ OnlineVSModule.SendDataSize }" );
    }

    /// <summary>
    /// Builds the two text-only card-choice buttons in aime_path order, so index 0 is use-card and
    /// index 1 is no-card, matching aime_use_state.
    /// </summary>
    protected void InitAimeMenuBtn()
    {
        string[] aime_path =
        {
            "UseAimeGroup",
            "NotUseAimeGroup"
        };

        string[] use_text_path =
        {
            "UseAimeText",
            "NotUseAimeText",
        };

        aime_menu_btns = new MenuButton[aime_path.Length];

        for( int i = 0; i < aime_path.Length; i++ )
        {
            MenuButton mb = m_Base.GetObjectByName( aime_path[ i ] ).gameObject.AddComponent<MenuButton>();
            mb.InitForChiledByTextMode( "btn_1", "btn_2", "btn_2_light", use_text_path[ i ] );
            mb.SetState( MenuButton.eState.UnSelect );
            aime_menu_btns[ i ] = mb;
            aime_menu_btns[ i ].AddCGroup();
        }
    }

    /// <summary>
    /// Credit hook, called by Apm3Module and once from Init. It can only raise _apm3_enable_play to
    /// 1, never lower it, and it returns true in every case.
    /// </summary>
    protected bool CreditHock( ApmDll.Credit.CreditSound sound )
    {
        Debug.Log( "コインイベント" );

        // Only sounds other than the enum's default value trigger the credit check.
        if( sound != default( ApmDll.Credit.CreditSound ) )
        {
            // 1クレジット分あるか、フリープレイか
            if( Apm3Module.Instance.IsGameCostEnough( 1u ) ||
                Apm3Module.Instance.IsFreePlay() )
            {
                _apm3_enable_play = 1;
                menu_btns[ 0 ].SetCGroupAlpha( 1.0f );
                menu_btns[ 2 ].SetCGroupAlpha( 1.0f );

                // Online versus is brightened only when that UI instance exists and reports it
                // enabled; UpdateExec keeps refreshing it in GameMode.
                if( Apm3AllDotNetUI.IsValidInstance && Apm3AllDotNetUI.Instance.IsEnableOnlineVS() )
                {
                    menu_btns[ 1 ].SetCGroupAlpha( 1.0f );
                }

                _credit_use_text.enabled = true;
                _select_playmode_time_text.enabled = true;

                // If credit arrives while the mode menu is already open, this hides the credit
                // text and disables home exit, the same as OnAimeLoadEnd does when play is already
                // enabled.
                if( now_select_mode == eSelect.GameMode )
                {
                    Apm3Module.Instance.SetCreditTextVisible( false, false );
                    Apm3Module.Instance.SetEnableHomeExit( false );
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Left empty; the logo load callback and PcWaitProc set m_isInitDone instead.
    /// </summary>
    public override void SetInitDone()
    {
    }

    /// <summary>
    /// Destroys the layout root created in Init.
    /// </summary>
    private void OnDestroy()
    {
        Object.Destroy( m_Base.gameObject );
        m_Base = null;
        menu_btns = null;
    }

    /// <summary>
    /// Removes the credit hook registered in Init so it is not called after the scene leaves.
    /// </summary>
    public override void Exit()
    {
        base.Exit();
        Apm3Module.Instance.ClearCreditCallback();
    }

    /// <summary>
    /// Coroutine started by the start button. It opens the card step with the use-card option
    /// requested, resets the shared timer and shows the full countdown. It then holds UpdateExec
    /// off for 0.3 s through m_isInitDone.
    /// </summary>
    IEnumerator PcWaitProc()
    {
        m_isInitDone = false;
        m_LR.gameObject.SetActive( false );
        now_select_mode = eSelect.Aime;
        Apm3Module.Instance.InitAimiAndABaaSGsData();
        SelectUseAimeCard( true, false );
        m_Base.GetObjectByName( "aimebtngroup" ).gameObject.SetActive( true );
        select_gamemode_time = 0f;
        // Countdown text is the limit minus whole seconds elapsed, e.g. 60 − floor(12.7) = 48.
        _select_aime_use_time_text.text = $"{ (int)( APM3_SELECT_GAMEMODE_TIME_LIMIT - Mathf.FloorToInt( select_gamemode_time ) ) }";

        yield return new WaitForSeconds( 0.3f );
        m_isInitDone = true;
    }

    /// <summary>
    /// Result of the card step, called by the card-load UI and directly from UpdateExec. true moves
    /// on to the mode menu; false returns to attract mode with home exit enabled.
    /// </summary>
    protected void OnAimeLoadEnd( bool aime_load_select_compelte )
    {
        if( aime_load_select_compelte )
        {
            now_select_mode = eSelect.GameMode;
            m_Base.GetObjectByName( "btngroup" ).gameObject.SetActive( true );
            // With first set, this only redraws the highlights at the current cursor_pos without
            // moving it.
            SelectMenuBtn( false, false, false, false, true );
            m_Base.GetObjectByName( "aimebtngroup" ).gameObject.SetActive( false );

            // With credit already present, the credit text hidden by the start press stays hidden;
            // otherwise it is shown.
            if( _apm3_enable_play == 1 )
            {
                Apm3Module.Instance.SetEnableHomeExit( false );
            }
            else
            {
                Apm3Module.Instance.SetCreditTextVisible( true, false );
            }

            Apm3Module.Instance.SetCreditTextMode( Apm3UI.eTitleMode.PlayGame );
            // Restarts the shared countdown for the mode step.
            select_gamemode_time = 0f;
            _select_playmode_time_text.enabled = true;
        }
        else
        {
            // Back to attract mode: None with FirstPad lets the advertise timer run again and the
            // start button be read.
            now_select_mode = eSelect.None;
            now_state = eState.FirstPad;
            m_Base.GetObjectByName( "aimebtngroup" ).gameObject.SetActive( false );
            m_Base.GetObjectByName( "btngroup" ).gameObject.SetActive( false );
            Apm3Module.Instance.SetCreditTextVisible( true, false );
            Apm3Module.Instance.SetEnableHomeExit( true );
            Apm3Module.Instance.SetCreditTextMode( Apm3UI.eTitleMode.Advertise );
        }
    }

    /// <summary>
    /// Per-frame logic, and the order matters. It waits for init and for any running card-load UI,
    /// runs the attract rotation only in None with FirstPad, and handles the start button in
    /// FirstPad. Only after fades and any extended UI finish does it read the card or mode step.
    /// </summary>
    public override void UpdateExec()
    {
        if( m_isInitDone == false ) { return; }
        // While the card-load UI is running it owns the input, and its result arrives through
        // OnAimeLoadEnd.
        if( Apm3Module.Instance.IsRuningAimeLoadUI( OnAimeLoadEnd ) ) { return; }
        PadData pad_0 = PadMgr.Instance.GetPad( 0 );

        if( now_select_mode == eSelect.None )
        {
            Apm3Module.Instance.UpdateAdvertiseSceneTimer();

            if( Apm3Module.Instance.IsChangeAdvertiseScene() && now_state == eState.FirstPad )
            {
                // Example: index 3 picks Ranking with the score category and then becomes 4; after
                // index 5 (Advertise) it wraps to 0.
                GameDefine.eScene change_scene = next_scene[ advertise_scene_index ];
                SceneRanking.DispCategory = RankingModule.eCategory.Total;

                if( change_scene == GameDefine.eScene.Ranking && advertise_scene_index >= 3 )
                {
                    SceneRanking.DispCategory = RankingModule.eCategory.Score;
                }

                StageMgr.Instance.SetPlayMode( StageMgr.ePlayMode.Normal );

                advertise_scene_index++;

                if( advertise_scene_index >= next_scene.Length )
                {
                    advertise_scene_index = 0;
                }

                GameMgr.Instance.ChangeScene( change_scene, GameMgr.eFade.ImageFade );

                return;
            }
        }

        if( now_state == eState.FirstPad )
        {
            // FirstPad always returns below, so nothing after this block runs before start is
            // pressed.
            if( pad_0.GetKeyDown( PadData.eBtn.Plus ) )
            {
                now_state = eState.SelectMenu;
                StartCoroutine( PcWaitProc() );
                Apm3Module.Instance.SetCreditTextVisible( false, false );
                SoundMgr.Instance.PlaySE( "se_all", "Ui_Ok", false, 0f, false );
            }

            return;
        }

        if( GameMgr.Instance.IsAllFadeFinish() == false )
        {
            return;
        }

        if( Apm3Module.Instance.IsExtendUIEnable() )
        {
            return;
        }

        PadData pad = PadMgr.Instance.GetPad( 0 );

        if( now_select_mode == eSelect.Aime )
        {
            // Push02 opens the card-load UI in its true mode straight away, before the normal
            // choice is read.
            if( ApmDll.Input.IsOnNow( ApmDll.Input.InputSwitch.Push02 ) )
            {
                Apm3Module.Instance.CreateAimeLoadUI(
                    true,
                    SingletonMonoBehaviour< CanvasMgr > .Instance.GetDispCanvas( CanvasMgr.eDispSort.Front ) );

                return;
            }

            // Left selects use-card and right selects no-card; SelectUseAimeCard forces no-card
            // when the card is unavailable.
            SelectUseAimeCard( pad.GetKeyDown( PadData.eBtn.ALeft ), pad.GetKeyDown( PadData.eBtn.ARight ) );

            // Deciding with use-card opens the card-load UI and waits for its result; with no-card
            // it goes straight to the mode menu.
            if( TorretroPad.IsDecideBtn( pad ) == true && aime_use_state != -1 )
            {
                SoundMgr.Instance.PlaySE( "se_all", "Ui_Ok", false, 0f, false );

                if( aime_use_state == 0 )
                {
                    Apm3Module.Instance.CreateAimeLoadUI(
                        false,
                        SingletonMonoBehaviour< CanvasMgr > .Instance.GetDispCanvas( CanvasMgr.eDispSort.Front ) );
                }
                else
                {
                    OnAimeLoadEnd( true );
                }
            }
            else if( TorretroPad.IsApm3TitleCancel( pad ) || ( select_gamemode_time > APM3_SELECT_GAMEMODE_TIME_LIMIT ) )
            {
                // Cancel, or more than 60 seconds in this step, returns to attract mode.
                OnAimeLoadEnd( false );
                SoundMgr.Instance.PlaySE( "se_all", "Ui_Cancel", false, 0f, false );
            }

            // The timer advances after input is handled, so each timeout check sees the previous
            // frame's total.
            select_gamemode_time += Time.deltaTime;
            _select_aime_use_time_text.text = $"{ (int)( APM3_SELECT_GAMEMODE_TIME_LIMIT - Mathf.FloorToInt( select_gamemode_time ) ) }";
        }
        else if( now_select_mode == eSelect.GameMode )
        {
            // Without credit the cursor cannot move and decide is ignored, but cancel and timeout
            // still work.
            if( _apm3_enable_play == 1 )
            {
                if( SelectMenuBtn(
                    pad.GetKeyDown( PadData.eBtn.AUp ),
                    pad.GetKeyDown( PadData.eBtn.ARight ),
                    pad.GetKeyDown( PadData.eBtn.ADown ),
                    pad.GetKeyDown( PadData.eBtn.ALeft ),
                    false ) )
                {
                    SoundMgr.Instance.PlaySE( "se_all", "Ui_Move", false, 0f, false );
                }
            }

            if( _apm3_enable_play == 1 )
            {
                if( Apm3AllDotNetUI.IsValidInstance )
                {
                    // Re-evaluated every frame, so the online button's dimming follows
                    // IsEnableOnlineVS while the menu is open.
                    if( Apm3AllDotNetUI.Instance.IsEnableOnlineVS() == false )
                    {
                        menu_btns[ 1 ].SetCGroupAlpha( 0.5f );
                    }
                    else
                    {
                        menu_btns[ 1 ].SetCGroupAlpha( 1.0f );
                    }
                }
            }

            if( _apm3_enable_play == 1 && TorretroPad.IsDecideBtn( pad ) == true )
            {
                // The start animation and sound play on every decide, before BeginPlay is tried.
                title_spine.OneShowtAnimation( "title_start", 0f, null );
                SoundMgr.Instance.PlaySE( "se_all", "Ui_Ok", false, 0f, false );

                switch( cursor_pos )
                {
                    case (int)eBtn.Hitori:
                        // BeginPlay spends one credit; if it returns false the scene does not
                        // change.
                        if( Apm3Module.Instance.BeginPlay( 1u ) )
                        {
                            StageMgr.Instance.SetPlayMode( StageMgr.ePlayMode.Normal );
                            GameMgr.Instance.ChangeScene( GameDefine.eScene.CharaSelect, GameMgr.eFade.ImageFade );
                        }
                        break;

                    case (int)eBtn.Hutari:
                        // The versus choice sets play mode Tokoton and goes to the online
                        // character select.
                        if( Apm3Module.Instance.BeginPlay( 1u ) )
                        {
                            StageMgr.Instance.SetPlayMode( StageMgr.ePlayMode.Tokoton );
                            GameMgr.Instance.ChangeScene( GameDefine.eScene.OnlineCharaSelect, GameMgr.eFade.ImageFade );
                        }
                        break;

                    case (int)eBtn.Tokoton:
                        if( Apm3Module.Instance.BeginPlay( 1u ) )
                        {
                            StageMgr.Instance.SetPlayMode( StageMgr.ePlayMode.Tokoton );
                            GameMgr.Instance.ChangeScene( GameDefine.eScene.CharaSelectTokoton, GameMgr.eFade.ImageFade );
                        }
                        break;
                    case (int)eBtn.Option:
                        StageMgr.Instance.SetPlayMode( StageMgr.ePlayMode.Normal );
                        GameMgr.Instance.ChangeScene( GameDefine.eScene.Option, GameMgr.eFade.ImageFade );
                        break;
                    case (int)eBtn.Asobikata:
                        StageMgr.Instance.SetPlayMode( StageMgr.ePlayMode.Normal );
                        GameMgr.Instance.ChangeScene( GameDefine.eScene.Howto, GameMgr.eFade.ImageFade );
                        break;
                    default:
                        break;
                }

                // Fades out the BGM for positions other than 3 and 4, even when BeginPlay returned
                // false.
                if( cursor_pos != (int)eBtn.Option && cursor_pos != (int)eBtn.Asobikata )
                {
                    SoundMgr.Instance.StopBGM( 1f, true );
                }
            }
            else if( TorretroPad.IsApm3TitleCancel( pad ) || ( select_gamemode_time > APM3_SELECT_GAMEMODE_TIME_LIMIT ) )
            {
                OnAimeLoadEnd( false );
                SoundMgr.Instance.PlaySE( "se_all", "Ui_Cancel", false, 0f, false );
            }

            select_gamemode_time += Time.deltaTime;
            _select_playmode_time_text.text = $"{ (int)( APM3_SELECT_GAMEMODE_TIME_LIMIT - Mathf.FloorToInt( select_gamemode_time ) ) }";
        }
    }

    /// <summary>
    /// Moves the mode cursor through a fixed neighbour table, then redraws the highlights and the
    /// description. It returns true only when cursor_pos changed, and UpdateExec uses that for the
    /// move sound.
    /// </summary>
    bool SelectMenuBtn( bool up, bool right, bool down, bool left, bool first )
    {
        int old = cursor_pos;

        // Rows are the current eBtn and columns are up, right, down, left. From Hitori, right goes
        // to Hutari and left to Tokoton; from Hutari left and from Tokoton right return to Hitori;
        // None means no move.
        eBtn[,] dir =
        {
           { eBtn.None, eBtn.Hutari, eBtn.None, eBtn.Tokoton},
           { eBtn.None, eBtn.None, eBtn.None, eBtn.Hitori},
           { eBtn.None, eBtn.Hitori, eBtn.None, eBtn.None },
           { eBtn.None, eBtn.None, eBtn.None, eBtn.None },
           { eBtn.None, eBtn.None, eBtn.None, eBtn.None },
        };


        int dir_index = -1;

        // When several directions are pressed in one frame the last check wins, so left beats
        // down, down beats right, and right beats up.
        if( up ) dir_index = 0;
        if( right ) dir_index = 1;
        if( down ) dir_index = 2;
        if( left ) dir_index = 3;

        // With first set the table is skipped and the current position is only redrawn.
        if( !first )
        {
            if( dir_index != -1 )
            {
                eBtn new_btn = dir[cursor_pos, dir_index];

                if( new_btn != eBtn.None )
                {
                    int tmp_cursor_pos = cursor_pos;
                    cursor_pos = (int)new_btn;

                    // A move onto Hutari is undone while online versus is disabled, so the method
                    // returns false. Example: at Hitori with online off, pressing right leaves
                    // cursor_pos at 0.
                    if( Apm3AllDotNetUI.IsValidInstance &&
                        Apm3AllDotNetUI.Instance.IsEnableOnlineVS() == false &&
                        new_btn == eBtn.Hutari )
                    {
                        cursor_pos = tmp_cursor_pos;
                    }
                }
                else { return false; }
            }
            else { return false; }
        }

        for( int i = 0; i < menu_btns.Length; i++ )
        {
            menu_btns[ i ].SetState( ( i == cursor_pos ) ? MenuButton.eState.OnSelect : MenuButton.eState.UnSelect );
        }

        // Indexes mode_desc_mes with cursor_pos, which relies on the cursor staying within 0 to 2.
        _credit_use_text.text = "ボタン１で遊ぶゲームモードを決定するとクレジットを消費します\n" + mode_desc_mes[ cursor_pos ];

        return ( old != cursor_pos );
    }

    /// <summary>
    /// Applies left or right to the card choice and keeps aime_use_state and both highlights in
    /// step. When the card is unavailable it forces no-card and dims the use-card button; once
    /// no-card is chosen, further input is ignored.
    /// </summary>
    void SelectUseAimeCard( bool left, bool right )
    {
        if( Apm3AllDotNetUI.IsValidInstance )
        {
            if( Apm3AllDotNetUI.Instance.IsEnableAime() == false )
            {
                if( aime_use_state != 1 )
                {
                    left = false;
                    right = true;
                    aime_menu_btns[ 0 ].SetCGroupAlpha( 0.5f );
                }
                else
                {
                    left = false;
                    right = false;
                }
            }
            else
            {
                // Restores full alpha only if the button was dimmed.
                if( aime_menu_btns[ 0 ].GetCGroupAlpha() != 1.0f )
                {
                    aime_menu_btns[ 0 ].SetCGroupAlpha( 1.0f );
                }
            }
        }

        if( left == false && right == false )
        {
            return;
        }

        // If both directions are pressed, left wins.
        int new_state = ( ( left == true ) ? 0 : 1 );
        aime_menu_btns[ 0 ].SetState( ( ( new_state == 0 ) ? MenuButton.eState.OnSelect : MenuButton.eState.UnSelect ) );
        aime_menu_btns[ 1 ].SetState( ( ( new_state == 1 ) ? MenuButton.eState.OnSelect : MenuButton.eState.UnSelect ) );

        // The move sound plays only when the choice actually changes.
        if( aime_use_state != new_state )
        {
            aime_use_state = new_state;
            SoundMgr.Instance.PlaySE( "se_all", "Ui_Move", false, 0f, false );
        }
    }
}
