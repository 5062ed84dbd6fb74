/*
 * Plays a text script of comma-separated commands one step at a time and keeps finished lines so
 * players can page back through them. Init prepares the lists and resets the flags, and Load
 * parses a script into action_list. Each UpdateSelf call, driven from outside, either builds the
 * next entry into a fresh GameObject carrying the matching command component through AnalyzeText,
 * or runs the current command for one frame until it reports done. Finished commands that report
 * IsRemain are kept under _RemainRoot in remain_action_list, which the log methods show again page
 * by page; the others are destroyed. Commands call back into this object for balloons, speaker
 * names, background images and Spine characters, and an end callback fires once the queue drains.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class DramaController : MonoBehaviour
{
    /// <summary>
    /// The first comma field of each script line is matched by name against these members; None
    /// marks a line that gets dropped, and AnalyzeText maps the members it handles to command
    /// components.
    /// </summary>
    public enum Command
    {
        None,
        LOAD_SPINE,
        DISP_SPINE,
        SPINE_ANIME,
        SPINE_SKIN,
        SPINE_POS,
        SPINE_MOVE,
        SPINE_SHAKE,
        BG_SET,
        BG_VIS,
        BG_BLG,
        BG_FADE_OUT,
        BG_FADE_IN,
        NAME,
        MES,
        MESW,
        WAIT,
        WAIT_INPUT,
        SHAKE,
        PANCH,
        BGM_PLAY,
        BGM_STOP,
        SE_PLAY,
        VOICE_PLAY,
        INIT,//最初に実行されるイベント
        END,
    }

    /// <summary>
    /// Name index per speaker side, addressed by the numeric Side value (L is 0, R is 1, Center is
    /// 2), so the array must keep at least three entries; CommandSetName writes it and GetCharaName
    /// reads it when a balloon is built.
    /// </summary>
    [SerializeField]
    [Custom.Disable] string[] chara_name_index = {"1", "1", "1"};

    /// <summary>
    /// Init replaces _bg_img_list with an array of this many empty slots, so SetBgImageRef and
    /// GetBgImg accept only indexes 0 and 1.
    /// </summary>
    public const int BG_IMAGE_MAX = 2;

    /// <summary>
    /// The background slots that SceneDrama fills from its layout.
    /// </summary>
    public static class DEFAULT_BG_LAYERS
    {
        public const int bg_1 = 0;
        public const int bg_2 = 1;
    }
    [SerializeField]
    [Custom.Disable]
    Image[] _bg_img_list;

    public enum FukidasiType
    {
        N, //通常
        M, //モノローグ
        K, //距離
        T, //考え中
        P, //電話
    }

    public enum Side
    {
        L,
        R,
        Center,
    }

    /// <summary>
    /// These are static, so they are shared by every DramaController and read without an instance;
    /// auto_wait_time and auto_flag can change at run time, the other two cannot.
    /// </summary>
    static readonly public float message_dyuraittion = 0.05f;
    static readonly public float fukidasi_fade_time = 0.1f;
    public static float auto_wait_time = 0.1f;//オート送りの時のウェイト
    public static bool auto_flag = false;
    /// <summary>
    /// Balloon sprite per balloon type and side, created lazily by SetFukidasiSprite; the lookup
    /// methods expect it to exist already.
    /// </summary>
    Dictionary<FukidasiType, Dictionary<Side, Sprite>> fukidasi_sprite;

    //プレハブリファレンス
    [SerializeField]
    GameObject FukidasiBaseObj;

    //リファレンス
    [SerializeField]
    Transform _DramaRoot;

    [SerializeField]
    CanvasGroup _DramaCanvasGroup;

    [SerializeField]
    [TooltipAttribute("ActionRootのキャンバスグループ")]
    CanvasGroup _ActionCanvasGroup;
    [SerializeField]
    Transform _ActionRoot;
    [SerializeField]
    Transform _RemainRoot;
    [SerializeField]
    Transform _SpineRoot;

    public Transform SpineRoot { get { return _SpineRoot; } }

    [SerializeField]
    [TooltipAttribute("ログ出す時の下に敷く幕")]
    Image _log_mask_image;

    /// <summary>
    /// While false UpdateSelf does nothing; Load clears it and sets it again only after SetAction
    /// has parsed the text.
    /// </summary>
    bool init_action_list_done = false;
    DramaCommandBase befor_action;
    DramaCommandBase now_action;

    [Serializable]
    public class DoramaActionData 
    {
        public List<string> cmd_list;
        public DoramaActionData()
        {
            cmd_list = new List<string>();
        }
    }

    /// <summary>
    /// Parsed script lines still to run, in file order; each entry holds one line's comma fields
    /// with the command name first.
    /// </summary>
    [SerializeField]
    [Custom.Disable]
    List<DoramaActionData> action_list;
    /// <summary>
    /// Finished commands whose IsRemain was true, oldest first; this is the history the log view
    /// pages through.
    /// </summary>
    [SerializeField]
    [Custom.Disable]
    List<DramaCommandBase> remain_action_list;
    /// <summary>
    /// Spine characters made by CreateSpineGraphic, searched by GameObject name in FindSpine.
    /// </summary>
    [SerializeField]
    List<LayoutSpine> disp_spine_list;

    [SerializeField]
    bool pause_flag;
    public bool IsPause { get { return pause_flag; } }
    /// <summary>
    /// Same test UpdateSelf uses before it runs the end callback: nothing queued and no command
    /// running.
    /// </summary>
    public bool IsAllEnd { get 
        { 
            return action_list.Count == 0 && now_action == null; 
        }
    }

    /// <summary>
    /// How many steps back the log view is: 0 is the live view, and LogNext can raise it up to
    /// remain_action_list.Count.
    /// </summary>
    [SerializeField]
    [Custom.Disable]
    int log_index = 0;

    /// <summary>
    /// False while the loaded script still holds an INIT line that has not finished; a script
    /// without one leaves it true.
    /// </summary>
    [SerializeField]
    [Custom.Disable]
    [TooltipAttribute("初期化コマンド完了")]
    bool init_command_done = false;

    public bool IsInitCmdDone { get {  return init_command_done; } }

    /// <summary>
    /// Returns null for a slot that SetBgImageRef has not filled since the last Init.
    /// </summary>
    public Image GetBgImg(int idx)
    {
        return _bg_img_list[idx];
    }

    CanvasGroup root_cgroup;
    // Use this for initialization
    void Start()
    {      
    }


    /// <summary>
    /// Run once when the script runs out or on Skip, then cleared, so one SetEndAction never fires
    /// twice.
    /// </summary>
    Action _end_action = null;

    // Update is called once per frame
    public void UpdateSelf(PadData pad)
    {
        // Advances the script by at most one step per call: it either starts the next entry or
        // runs the current one for a frame, never both, so a new command begins on the call after
        // the previous one ends. pad is not read here.
        if (init_action_list_done == false)
            return;

        if (pause_flag)
            return;

        if (action_list == null || action_list.Count < 0)
            return;

        // The end callback runs once after the last command finishes; later calls return here and
        // do nothing until more lines are queued.
        if (action_list.Count == 0 && now_action == null)
        {
            //すべて終わった時の処理
            if (_end_action != null)
            {
                _end_action();
                _end_action = null;
            }
            return;
        }

        if (now_action == null)
        {
            // The entry from shift() is built into a command object; the count passed is how many
            // entries are still queued after it.
            var action_data = action_list.shift();
            now_action = AnalyzeText(action_data.cmd_list.ToArray(), action_list.Count);
            if (now_action == null)
                return;

            // Parented before Init so the command starts under _ActionRoot, whose canvas group the
            // log view fades out.
            now_action.transform.SetParent(_ActionRoot, false);
            //今の動作の実行開始
            now_action.Init(OnActionComplete);

            // Tells each stored command how far back it lies from the new one: with three stored,
            // oldest to newest get 3, 2 and 1, because the new command joins the list only when it
            // finishes.
            if (now_action.IsRemain)
            {
                int cnt = remain_action_list.Count;
                foreach(var a in remain_action_list){
                    a.OnRemain(now_action, cnt);
                    cnt--;
                }
            }
        }
        else
        {
            //今の動作の実行
            if (now_action.Action(Time.deltaTime))
            {
                // Only an Init command whose Action reports done marks the INIT step complete; one
                // that finishes through the callback handed to Init never reaches this line.
                if(now_action is DramaCommandCommon.Init)
                {
                    init_command_done = true;
                }
                OnActionComplete(0);
            }
        }
    }


    /// <summary>
    /// Reached either through the callback given to Init or after Action returns true; val is not
    /// used. The command is ended, then moved under _RemainRoot for the log (parent assignment
    /// keeps its world position) or destroyed, and clearing now_action lets the next UpdateSelf
    /// start the next entry.
    /// </summary>
    void OnActionComplete(int val)
    {
        //動作終了
        now_action.End();
        if (now_action.IsRemain)
        {
            now_action.transform.parent = _RemainRoot;
            remain_action_list.Add(now_action);
        }
        else
        {
            Destroy(now_action.gameObject);
        }

        now_action = null;
    }

    /// <summary>
    /// Stops UpdateSelf from advancing and pauses the running command's coroutines;
    /// DOTween.PauseAll and PlayAll act on every tween in the game, not only on this scene's.
    /// </summary>
    public void Pause(bool b)
    {
        if (b)
        {
            pause_flag = true;
            if (now_action != null)
            {
                now_action.PauseCoroutine(true);
            }
            DOTween.PauseAll();
        }
        else
        {
            pause_flag = false;
            if (now_action != null)
            {
                now_action.PauseCoroutine(false);
            }
            DOTween.PlayAll();
        }
    }

    /// <summary>
    /// Leaves the controller paused, tweens included, and runs the end callback if one is set; play
    /// resumes only after Pause(false).
    /// </summary>
    public void Skip()
    {
        Pause(true);

        if (_end_action != null)
        {
            _end_action();
            _end_action = null;
        }
    }

    /// <summary>
    /// シーンに一つしかないやつの初期化の１回目
    /// </summary>
    public void Init(Transform spine_root = null)
    {
        // Creates missing lists without emptying existing ones, gives the background slots a fresh
        // two-entry array and resets both flags, so UpdateSelf waits for the next Load. spine_root
        // is not used.
        if (action_list == null)
        {
            action_list = new List<DoramaActionData>();
        }

        if (remain_action_list == null)
        {
            remain_action_list = new List<DramaCommandBase>();
        }

        if (disp_spine_list == null)
        {
            disp_spine_list = new List<LayoutSpine>();
        }

        _bg_img_list = new Image[BG_IMAGE_MAX];


        init_action_list_done = false;

        init_command_done = false;
    }

    public void SetEndAction(Action end_action)
    {
        _end_action = end_action;
    }

    /// <summary>
    /// Ends and destroys the running command, destroys every stored log command, and empties the
    /// queue, the history and the Spine list. Destroy takes effect at the end of the frame, but the
    /// lists are cleared at once.
    /// </summary>
    public void OnEnd()
    {
        //現在の文章をclear
        if (now_action != null)
        {
            now_action.End();
            Destroy(now_action.gameObject);
            now_action = null;
        }
        //残りの文章全部をクリア
        for (int i = 0; i < remain_action_list.Count; ++i)
        {
            Destroy(remain_action_list[i].gameObject);
        }
        action_list.Clear();
        remain_action_list.Clear();
        foreach (var ls in disp_spine_list)
        {
            ls.DestroySelf();
            Destroy(ls.gameObject);
        }
        disp_spine_list.Clear();
    }


    /// <summary>
    /// Puts a scene Image in slot 0 or 1, enables it and tints it black.
    /// </summary>
    public void SetBgImageRef(Image _bg_img, int index_no)
    {
        _bg_img_list[index_no] = _bg_img;
        _bg_img_list[index_no].enabled = true;
        _bg_img_list[index_no].color = Color.black;
    }
    
    public void SetFukidasiSprite(FukidasiType t, Side side, Sprite sp)
    {
        if (fukidasi_sprite == null)
        {
            fukidasi_sprite = new Dictionary<FukidasiType, Dictionary<Side, Sprite>>();
        }

        if (fukidasi_sprite.ContainsKey(t) == false)
        {
            fukidasi_sprite[t] = new Dictionary<Side, Sprite>();
        }

        if (fukidasi_sprite[t].ContainsKey(side) == false)
        {
            fukidasi_sprite[t].Add(side, sp);
        }
        else
        {
            fukidasi_sprite[t][side] = sp;
        }
    }

    /// <summary>
    /// Type and side come in as script text such as "N" and "L"; if either one is not a member name
    /// the result is null.
    /// </summary>
    public Sprite GetFukidasiSprite(string t, string side)
    {
        FukidasiType type;
        Side side_type;

        if (Enum.TryParse(t, out type))
        {
            if (Enum.TryParse(side, out side_type))
            {
                return GetFukidasiSprite(type, side_type);
            }
        }

        return null;
    }

    /// <summary>
    /// Needs at least one earlier SetFukidasiSprite call, since the outer dictionary is created
    /// there; returns null when that type or side has no sprite.
    /// </summary>
    public Sprite GetFukidasiSprite(FukidasiType t, Side side)
    {
        if (fukidasi_sprite.ContainsKey(t))
        {
            if (fukidasi_sprite[t].ContainsKey(side))
            {
                return fukidasi_sprite[t][side];
            }
        }

        return null;
    }

    /// <summary>
    /// Besides the sprite, this looks up the speaker name index for the side, so an earlier NAME
    /// command for that side decides the name shown; returns null when either text does not parse.
    /// </summary>
    public DramaWidetFukidasi CreateFukidasi(string t, string side, string mes, Transform parent)
    {
        FukidasiType type;
        Side side_type;

        if (Enum.TryParse(t, out type))
        {
            if (Enum.TryParse(side, out side_type))
            {
                string name_idx = GetCharaName(side_type);
                return CreateFukidasiCore(type, side_type, name_idx, mes, parent);
            }
        }
        
        return null;
    }

    /// <summary>
    /// The prefab copy is parented without keeping its world position, so it takes its place in the
    /// parent's local space; the sprite passed on can be null when none was registered.
    /// </summary>
    public DramaWidetFukidasi CreateFukidasiCore(FukidasiType t, Side side, string name_idx, string mes, Transform parent)
    {
        var go = Instantiate(FukidasiBaseObj, Vector3.zero, Quaternion.identity);
        go.transform.SetParent(parent, false);
        var fukidasi = go.GetComponent<DramaWidetFukidasi>();
        fukidasi.InitData(GetFukidasiSprite(t, side), name_idx, mes);
        return fukidasi;
    }


    /// <summary>
    /// Parsed lines are appended to action_list, so anything still queued stays ahead of them;
    /// OnEnd empties it first. With load_resorces the text comes from Resources at once, otherwise
    /// from an asset bundle over several frames. On both paths onload runs inside SetAction before
    /// init_action_list_done is set, so UpdateSelf is still idle while onload runs.
    /// </summary>
    public void Load(string fname, Action onload, bool load_resorces = false)
    {
        init_action_list_done = false;

        if (load_resorces)
        {
            var tt = Resources.Load<TextAsset>(fname);
            SetAction(tt.text, onload);
            init_action_list_done = true;
        }
        else
        {
            StartCoroutine(LoadCore(fname, onload));
        }
    }

    /// <summary>
    /// Waits a frame, asks FileLoader for the bundle named fname plus ".asb", and polls each frame
    /// until it has one, then loads the asset of the same name. The text asset is copied with
    /// Instantiate before the bundle is unloaded, and only then parsed.
    /// </summary>
    IEnumerator LoadCore(string fname, Action onload)
    {
        yield return null;

        var load_asset_name = fname + ".asb";
        var loader = FileLoader.LoadAssetBundle(load_asset_name);
        yield return new WaitWhile(() => loader.assetBundle == null);

        yield return null;
        yield return StartCoroutine(loader.LoadObjectCore(fname));

        var tt = Instantiate(loader.GetObject<TextAsset>(fname));
        loader.UnloadAseetBundle();

        SetAction(tt.text, onload);
        init_action_list_done = true;
    }

    /// <summary>
    /// Strips every carriage return and tab from the whole script, including any inside message
    /// text, then splits it into lines and each line at its commas.
    /// </summary>
    void SetAction(string script, Action onload)
    {
        bool is_comment_now = false;
        var ss = script.Replace("\r", "").Replace("\t", "").Split('\n');
        for (int i = 0; i < ss.Length; ++i)
        {
            //コマンドチェックして，データ追加．
            var cmd_list = ss[i].Split(',');


            if (is_comment_now)
            {
                if (cmd_list[0] == "*/")
                {
                    //コメント終わり
                    is_comment_now = false;
                }
            }
            else
            {
                if (cmd_list[0] == "/*")
                {
                    //コメント開始
                    is_comment_now = true;
                }
                else
                {
                    // Lines whose first field is not a Command name, empty lines included, are
                    // dropped without notice.
                    if (CheckCommand(cmd_list[0]) != Command.None)
                    {
                        DoramaActionData action_data = new DoramaActionData();
                        action_data.cmd_list.AddRange(cmd_list);
                        
                        action_list.Add(action_data);
                    }
                }
            }
        }

        script = null;

        //初期化コマンドをまだ渡していなかったらするかチェック
        init_command_done = true;
        // INIT counts as pending if it is the first field of any queued line, including lines left
        // over from an earlier Load.
        foreach(var k in action_list)
        {
            if(k.cmd_list[0] == "INIT")
            {
                init_command_done = false;
                break;
            }
        }

        if(onload != null)
        {
            onload();
        }
    }

    /// <summary>
    /// Enum.TryParse is case-sensitive here and also accepts numeric text, so a first field of "13"
    /// is read as NAME, the member with that value; anything else gives None.
    /// </summary>
    Command CheckCommand(string cmd)
    {
        Command c = Command.None;
        if (Enum.TryParse(cmd, out c) == true)
        {
            return c;
        }

        return Command.None;
    }

    /// <summary>
    /// Adds the component for the command to a new empty GameObject; MESW is a message command that
    /// also gets SetWaitSkip. The component reads the line's own fields through OnCommandPars, and
    /// the object is named after the command text. Returns null when no case matches.
    /// </summary>
    DramaCommandBase AnalyzeText(string[] cmd_data, int count)
    {
        Command cmd = CheckCommand(cmd_data[0]);

        DramaCommandBase ret_base = null;
        var go = new GameObject();

        switch (cmd)
        {
            case Command.LOAD_SPINE:
                ret_base = go.AddComponent<DramaCommandSpine.Load>();
                break;
            case Command.DISP_SPINE:
                ret_base = go.AddComponent<DramaCommandSpine.Disp>();
                break;
            case Command.SPINE_ANIME:
                ret_base = go.AddComponent<DramaCommandSpine.Anime>();
                break;
            case Command.SPINE_SKIN:
                ret_base = go.AddComponent<DramaCommandSpine.Skin>();
                break;
            case Command.SPINE_POS:
                ret_base = go.AddComponent<DramaCommandSpine.Pos>();
                break;
            case Command.SPINE_MOVE:
                ret_base = go.AddComponent<DramaCommandSpine.Move>();
                break;
            case Command.SPINE_SHAKE:
                ret_base = go.AddComponent<DramaCommandSpine.Shake>();
                break;
            case Command.NAME:
                ret_base = go.AddComponent<DramaCommandName>();
                break;
            case Command.MES:
                ret_base = go.AddComponent<DramaCommandMes>();
                break;
            case Command.MESW:
                ret_base = go.AddComponent<DramaCommandMes>();
                (ret_base as DramaCommandMes).SetWaitSkip();
                break;
            case Command.WAIT:
                ret_base = go.AddComponent<DramaCommandCommon.Wait>();
                break;
            case Command.WAIT_INPUT:
                ret_base = go.AddComponent<DramaCommandCommon.WaitInput>();
                break;
            case Command.SHAKE:
                ret_base = go.AddComponent<DramaCommandCommon.Shake>();
                break;
            case Command.END:
                ret_base = go.AddComponent<DramaCommandCommon.End>();
                break;
            case Command.INIT:
                ret_base = go.AddComponent<DramaCommandCommon.Init>();
                break;

            case Command.BG_SET:
                ret_base = go.AddComponent<DramaCommandImg.SetBG>();
                break;
            case Command.BG_VIS:
                ret_base = go.AddComponent<DramaCommandImg.BgVisible>();
                break;
            case Command.BG_BLG:
                ret_base = go.AddComponent<DramaCommandImg.BgBring>();
                break;
            case Command.BG_FADE_OUT:
                ret_base = go.AddComponent<DramaCommandImg.BgFadeOut>();
                break;
            case Command.BG_FADE_IN:
                ret_base = go.AddComponent<DramaCommandImg.BgFadeIn>();
                break;
            case Command.BGM_PLAY:
                ret_base = go.AddComponent<DramaCommandCommon.BgmPlay>();
                break;
            case Command.BGM_STOP:
                ret_base = go.AddComponent<DramaCommandCommon.BgmStop>();
                break;
            case Command.SE_PLAY:
                ret_base = go.AddComponent<DramaCommandCommon.SePlay>();
                break;
            case Command.VOICE_PLAY:
                ret_base = go.AddComponent<DramaCommandCommon.VoicePlay>();
                break;
        }

        if (ret_base != null)
        {
            ret_base.OnCommandPars(this, cmd_data, 0);
            ret_base.gameObject.name = cmd_data[0];
            return ret_base;
        }

        Destroy(go);
        return null;
    }


    /// <summary>
    /// side must name a Side member, such as "R" for slot 1; text that does not parse leaves the
    /// names unchanged.
    /// </summary>
    public void CommandSetName(string side, string name_idx)
    {
        Side t;
        if (Enum.TryParse(side, out t))
        {
            chara_name_index[(int)t] = name_idx;
        }
    }

    //Sideを直接入れるか，または文字入れるかでてきとーに
    public string GetCharaName(object side)
    {
        // A Side argument picks the slot at its numeric value; an argument that is neither a
        // string nor a Side reads slot 0.
        int t = 0;
        if (side is string)
        {
            Side s;
            if (Enum.TryParse((string)side, out s))
            {
                t = (int)s;
            }
        }

        if (side is Side)
        {
            t = (int)side;
        }

        return chara_name_index[t];
    }

    /// <summary>
    /// The character is built inside the SpineDataMgr load callback, with a room id taken from
    /// OffScreenSpineMgr, and is added to disp_spine_list only there, so FindSpine finds obj_name
    /// only after that callback has run.
    /// </summary>
    public void CreateSpineGraphic(string obj_name, string spine_name, string anime = null, bool anime_loop = true, string skin = null, bool visible = true)
    {
        SingletonMonoBehaviour<SpineDataMgr>.Instance.Load(spine_name, (sso) =>
        {
            var ls = LayoutSpine.CreateSkeltonAnime(SingletonMonoBehaviour<OffScreenSpineMgr>.Instance.GetUnUseRoomID(), this.name, SpineRoot, sso);
            ls.gameObject.name = obj_name;
            ls.SetSkin(skin);
            ls.SetAnimation(anime, anime_loop);
            ls.SetVisible(visible);
            disp_spine_list.Add(ls);
        }
        );
    }

    /// <summary>
    /// Linear search by GameObject name; when names repeat, the match added earliest is returned.
    /// </summary>
    public LayoutSpine FindSpine(string obj_name)
    {
        foreach (var a in disp_spine_list)
        {
            if (a.gameObject.name.Equals(obj_name))
            {
                return a;
            }
        }

        return null;
    }

    /// <summary>
    /// Removes only the first match and does nothing when no character has that name.
    /// </summary>
    public void Remove(string obj_name)
    {
        LayoutSpine ls = FindSpine(obj_name);
        if (ls != null)
        {
            ls.DestroySelf();
            Destroy(ls.gameObject);
            disp_spine_list.Remove(ls);
        }
    }

    /// <summary>
    /// ドラマ全体のキャンバスを渡す
    /// </summary>
    public CanvasGroup RootCanvasGroup { get { return _DramaCanvasGroup; } }
    /// <summary>
    /// ドラマ全体のルートを渡す
    /// </summary>
    public Transform DramaRoot { get { return _DramaRoot; } }

    /// <summary>
    /// Steps one entry further back into the history and stops at remain_action_list.Count.
    /// </summary>
    public void LogNext()
    {
        log_index++;
        if (log_index >= remain_action_list.Count)
        {
            log_index = remain_action_list.Count;
        }

        SetLogMode();
    }

    /// <summary>
    /// Steps one entry toward the present; at 0 the live view comes back.
    /// </summary>
    public void LogPrev()
    {
        log_index--;
        if (log_index < 0)
        {
            log_index = 0;
        }

        SetLogMode();
    }

    public bool IsLogMode()
    {
        return log_index > 0;
    }

    /// <summary>
    /// Each stored command gets a count that starts at Count minus log_index and falls by one from
    /// oldest to newest. In log mode only counts 1 and 0 stay visible: with 5 stored and log_index
    /// 2 the counts run 3, 2, 1, 0, -1, so entries 2 and 3 show. At log_index 0 every entry stays
    /// active, with counts 5 down to 1 as in live play.
    /// </summary>
    void SetLogMode()
    {
        int cnt = remain_action_list.Count - log_index;

        foreach (var a in remain_action_list)
        {
            a.gameObject.SetActive(true);
            a.OnRemain(now_action, cnt);

            if (log_index > 0)
            {
                bool is_active = true;
                if (cnt != 0 && cnt != 1)
                {
                    is_active = false;
                }

                a.gameObject.SetActive(is_active);
            }

            cnt--;
        }

        // In log mode the live action layer is hidden through its canvas group and the mask image
        // is switched on.
        _ActionCanvasGroup.alpha = log_index > 0 ? 0 : 1;
        _log_mask_image.enabled = log_index > 0 ? true : false;
    }
}
