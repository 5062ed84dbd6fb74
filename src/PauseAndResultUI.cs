/*
 * Builds and runs the pause menu and the end-of-match menu over two given layouts. Init must be
 * called first: it stores the layouts, puts a dimming image behind each one, hides both and builds
 * the menus. Each menu's button list must follow its enum's order, because the index ButtonMenu
 * returns is cast straight to ePauseResult or eEndResult. The player index stored by DispPause or
 * SetVisibleExitMenu decides whose pad controls the menu in UpdatePause and UpdateExit.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseAndResultUI : MonoBehaviour
{
    //ポーズ、リザルトが切り替わる
    //リザルトの際はポーズも切り替わる

    /// <summary> ポーズUIレイアウト  <summary>
    LayoutReproduction layout_pause = null;

    /// <summary> リザルトUIのレイアウト<summary>
    LayoutReproduction layout_result = null;

    /// <summary> ポーズメニュー </summary>
    ButtonMenu pause_menu = null;

    /// <summary> リザルトUIメニュー</summary>
    ButtonMenu exit_menu = null;

    public enum ePauseResult
    {
        None = -1,
        Cance = 0, //キャンセル
        Exit = 1, //マッチング中に戻る（ソロ時はタイトルに戻る）
        TokotonEnd = 2, //トコトン終了
    };

    public enum eEndResult
    {
        None = -1,
        Replay = 0, //リトライする
        CharaSele = 1, //キャラ選択に戻る
        Title = 2, //タイトルに戻る
    }

    /// <summary> ポーズ操作者  </summary>
    int pause_user_idx = -1;

    public int ControlPlayerIdx { get { return pause_user_idx; } }


    void Start()
    {

    }

    void AddBlackImage(Transform parent)
    {
        var black_bg = new GameObject("black_bg");
        black_bg.transform.SetParent(parent, false);
        // Placing the image as first sibling makes it draw behind the layout's other children; it
        // is sized 1920 by 1080 with an alpha of 600/1000, which is 0.6.
        black_bg.transform.SetAsFirstSibling();
        var bg_image = black_bg.AddComponent<Image>();
        bg_image.rectTransform.sizeDelta = new Vector2(1920, 1080);
        bg_image.color = new Color(900.0f / 2550.0f, 760.0f / 2550.0f, 650.0f / 2550.0f, 600.0f / 1000.0f);
    }
    public void Init(LayoutReproduction layout_pause, LayoutReproduction layout_end)
    {
        this.layout_pause = layout_pause;
        this.layout_result = layout_end;
        AddBlackImage(layout_pause.transform);
        AddBlackImage(layout_end.transform);
        this.layout_pause.gameObject.SetActive(false);
        layout_result.gameObject.SetActive(false);
        InitPause();
        InitExit();
    }

    void InitPause()
    {
        var menu_data = new ButtonMenu.MenuData();
        // enable_plus_exit is set for the pause menu only.
        menu_data.enable_plus_exit = true;
        var btn_list = menu_data.btn_list;

        // Tokoton mode puts a Replay button between Cancel and End so that indices 0 to 2 match
        // Cance, Exit and TokotonEnd. Other modes have two buttons, and index 1 (Exit) uses the
        // end-game group and graphics.
        if (StageMgr.Instance.PlayMode == StageMgr.ePlayMode.Tokoton)
        {
            btn_list.Add(layout_pause.GetObjectByName("CancelGroup").gameObject.AddComponent<MenuButton>());
            btn_list.Add(layout_pause.GetObjectByName("ReplayGroup").gameObject.AddComponent<MenuButton>());
            btn_list.Add(layout_pause.GetObjectByName("EndGameGroup").gameObject.AddComponent<MenuButton>());
            btn_list[(int)ePauseResult.Cance].InitForChiled("btn_1", "btn_2", "btn_2_light", "btn_moji_resume_2", "btn_moji_resume_1");
            btn_list[(int)ePauseResult.Exit].InitForChiled("btn_1", "btn_2", "btn_2_light", "btn_moji_startover_2", "btn_moji_startover_1");
            btn_list[(int)ePauseResult.TokotonEnd].InitForChiled("btn_1", "btn_2", "btn_2_light", "btn_moji_end_2", "btn_moji_end_1");
        }
        else
        {
            btn_list.Add(layout_pause.GetObjectByName("CancelGroup").gameObject.AddComponent<MenuButton>());
            btn_list.Add(layout_pause.GetObjectByName("EndGameGroup").gameObject.AddComponent<MenuButton>());
            btn_list[(int)ePauseResult.Cance].InitForChiled("btn_1", "btn_2", "btn_2_light", "btn_moji_resume_2", "btn_moji_resume_1");
            btn_list[(int)ePauseResult.Exit].InitForChiled("btn_1", "btn_2", "btn_2_light", "btn_moji_end_2", "btn_moji_end_1");
        }
        pause_menu = layout_pause.gameObject.AddComponent<ButtonMenu>();
        pause_menu.Init(menu_data);
    }

    void InitExit()
    {
        var menu_data = new ButtonMenu.MenuData();
        var btn_list = menu_data.btn_list;
        // Buttons are added in Replay, CharaSele, Title order to match the eEndResult values 0, 1
        // and 2.
        btn_list.Add(layout_result.GetObjectByName("ReplayGroup").gameObject.AddComponent<MenuButton>());
        btn_list.Add(layout_result.GetObjectByName("CharaSeleGroup").gameObject.AddComponent<MenuButton>());
        btn_list.Add(layout_result.GetObjectByName("EndGameGroup").gameObject.AddComponent<MenuButton>());
        btn_list[(int)eEndResult.Replay].InitForChiled("btn_1", "btn_2", "btn_2_light", "btn_moji_restart_2", "btn_moji_restart_1");
        btn_list[(int)eEndResult.CharaSele].InitForChiled("btn_1", "btn_2", "btn_2_light", "btn_moji_select_2", "btn_moji_select_1");
        btn_list[(int)eEndResult.Title].InitForChiled("btn_1", "btn_2", "btn_2_light", "btn_moji_end_2", "btn_moji_end_1");
        exit_menu = layout_result.gameObject.AddComponent<ButtonMenu>();
        exit_menu.Init(menu_data);
    }
    //ポーズ

    /// <summary> ポーズ表示 </summary>
    /// <param name="vis"></param>
    public void DispPause(bool vis, int user_idx)
    {
        // The result menu shares this index, and SetVisibleExitMenu overwrites it.
        pause_user_idx = user_idx;
        pause_menu.SetVisible(vis);
    }

    /// <summary> 更新　ポーズ時 </summary>
    public ePauseResult UpdatePause()
    {
        //表示したプレイヤーが操作
        if (pause_user_idx == -1)
        {
            // With no controlling player, the pause returns Exit at once.
            return ePauseResult.Exit;
        }
        PadData pad = PadMgr.Instance.GetPad(pause_user_idx);
        return (ePauseResult)pause_menu.UpdateSelf(pad);
    }

    //Result

    public void SetVisibleExitMenu(bool b, int controler_idx)
    {
        exit_menu.SetVisible(b);
        pause_user_idx = controler_idx;
    }

    public bool IsVisibleExit()
    {
        // Reads the active flag of the result layout object that exit_menu was added to.
        return exit_menu.gameObject.activeSelf;
    }

    public bool IsExitDecide()
    {
        return exit_menu.IsDecide();
    }

    public eEndResult UpdateExit()
    {
        //表示したプレイヤーが操作
        PadData pad = PadMgr.Instance.GetPad(pause_user_idx);
        // Unlike UpdatePause, there is no -1 check here; pause_user_idx goes straight to GetPad.
        return (eEndResult)exit_menu.UpdateSelf(pad);
    }
}
