/*
 * Declares the JSON data shapes for character animation lists, drop-object animations, block
 * arrival, dialogue text and story stage lists, plus the commands a story script runs. Each
 * command receives its string arguments in OnCommandPars, where index 1 holds the first argument.
 * Init then starts any tween, load or coroutine, and Action returns whether the command is done.
 * Commands that wait set action_end false in Init, and a completion callback sets it back to true.
 * Spine commands find their character through the owner by object name, and background commands
 * address images by index through GetBgImg.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using DG.Tweening;
using Spine.Unity;

public class SwitchNotificationExample {

}


namespace SpineCharaData {
    #region スパインアニメーションデータ

    /// <summary>
    /// Shape of the spine_chara_list JSON read by SpineDataMgr.LoadXcelData; the digits in each
    /// file_name become the character id.
    /// </summary>
    [Serializable]
    public class CharaListData {
        public string make_date;
        public List<CharaData> chara_data_list;
    }

    [Serializable]
    public class CharaData {
        public string file_name;
        public List<AnimeData> anime_data_list;
    }

    [Serializable]
    public class AnimeData {
        public string anime_name;
        public int loop_start_frame;
        public int loop_end_frame;
    }
    #endregion
}

namespace GameDataXcelObj {

    //ドロップオブジェのアニメシート
    [Serializable]
    public class DropObjAnimeSheet {
        /// <summary>
        /// Disturb and Block share 0, so the later members count on from there: Lid is 1, Bottle 2
        /// and Erase 3.
        /// </summary>
        public enum ANIME_TYPE {
            Disturb = 0 ,//邪魔。。。ブロックと名前がかぶるので　互換性の為にブロックと併記しています。
            Block = 0 ,//ブロック
            Lid , //フタ
            Bottle ,//瓶
            Erase ,  //割れて消える演出中のブロック
        }

        public List<DropObjAnimeData>   data_list;
    }

    //ドロップオブジェのアニメデータ
    [Serializable]
    public class DropObjAnimeData {
        public int      id;
        public int      anime_type;                          //0 = ブロック 1 = フタ 2 = 瓶
        public string   block_type;                          //設置するとどんなブロック？
        public string   img_file_base_name;                  //アセットバンドルファイル名
        public int      anime_count;                         //アニメのコマ数
        public int      next_anime_id;                       //アニメ終わると次の戻るID
        public int      anime_ptn_num;
        public float[]  wait_time;                           //コマの表示時間
    }


    [Serializable]
    public class BlockArrivalSheet {
        public List<BlockArrivalData>   data_list;
        public string make_date;
    }

    [Serializable]
    public class BlockArrivalData {
        public int[] arrival_val_array;
    }

    //キャラセリフテキストデータリスト
    [Serializable]
    public class TextListSheet {
        public List<TextListData>   data_list;
        public string make_date;
    }

    //キャラセリフテキストデータ
    [Serializable]
    public class TextListData {
        public string label;
        public string[] text;
    }
}

namespace DramaData {
    [Serializable]
    public class AllData {
        public string make_date;
        public List<CharaData> data_list;
    }

    [Serializable]
    public class CharaData {
        public string name;
        /// <summary>
        /// Static, so JsonUtility never reads or writes it; it is one shared constant, not
        /// per-character data.
        /// </summary>
        [NonSerialized] public static readonly int StageMax = 4;
        public List<StageData>  stage_list;
    }
    [Serializable]
    public class StageData {
        public int opponent;
        public string drama_file;
        public int stage_bg_id;
    }
}


namespace DramaCommandSpine {

    /// <summary>
    /// Asks SpineDataMgr.Load for the asset and keeps action_end false until the callback runs. If
    /// the asset is already loaded, the callback fires inside Init, so the flag is back to true
    /// before Init returns.
    /// </summary>
    public class Load : DramaCommandBase {

        string fname;
        public override void OnCommandPars(
            DramaController owner , string[] cmd_data,int need_length = 0
            ) {
                base.OnCommandPars(owner,cmd_data,2);
                fname = cmd_data[1];
        }
        public override void Init( Action<int> complete_action) {
            base.Init(complete_action);
            this.action_end = false;
            SingletonMonoBehaviour<SpineDataMgr>.Instance.Load( fname , (SpineDataMgr.SpineData spdata) => {
                action_end = true;
            });
        }
    }
    public class Release : DramaCommandBase {
    }

    public class Disp : DramaCommandBase {

        /// <summary>
        /// Argument layout: 1 is the object name, 2 the asset, 3 a side name for GetSidePos, 4
        /// visibility, 5 and 6 an explicit x and y, and 7 to 9 the animation, skin and loop flag.
        /// </summary>
        string obj_name = "none";
        string spine_name="";
        Vector2 pos = Vector2.zero;
        string anime = SpineDataMgr.Anime.ADV_WAIT;
        bool anime_loop = true;
        string skin = "clothes_1";
        bool visble = true;
        public override void OnCommandPars(
            DramaController owner , string[] cmd_data,int need_length = 0
            ) {
                base.OnCommandPars(owner,cmd_data , 4);

                this.obj_name = cmd_data[1];
                this.spine_name = cmd_data[2];
                this.pos = LayoutSpine.GetSidePos(cmd_data[3]);
                if(cmd_data.Length >= 4) {
                    // The string "0" hides the graphic, and any other value shows it.
                    this.visble = ( ((string)GetCmdData(cmd_data,4)=="0") ?0:1 ) == 1;
                }
                float px;
                float py;
                if(cmd_data.Length >= 7) {
                    
                    // Both coordinates have to parse; otherwise the side position from argument 3
                    // is kept.
                    if( float.TryParse( cmd_data[5] , out px ) && float.TryParse(cmd_data[6],out py)  ) {
                        this.pos = new Vector2( px,py);
                    }
                }
                  
                if(cmd_data.Length >= 9 ) {
                    this.anime = GetCmdData(cmd_data,7) as string;
                    this.skin = GetCmdData(cmd_data,8) as string;

                    // The string "0" plays the animation once, and any other value loops it.
                    this.anime_loop = ( ((string)GetCmdData(cmd_data,9)=="0") ?0:1 ) == 1;
                }

            }
        public override void Init( Action<int> complete_action) {
            base.Init(complete_action);
        }
        /// <summary>
        /// Creates the graphic and returns true at once, while the 0.2-second fade from alpha 0
        /// keeps running. Position and scale are reset first so SetPos starts from a neutral
        /// transform.
        /// </summary>
        public override bool Action(float delta) {
            owner.CreateSpineGraphic( this.obj_name , this.spine_name , this.anime , this.anime_loop ,this.skin ,this.visble );
            var sp = owner.FindSpine(this.obj_name);
            if(sp != null) {
                
                sp.cGroup.alpha = 0f;
                sp.cGroup.DOFade(1f,0.2f);
                sp.transform.localPosition = Vector3.zero;
                sp.transform.localScale = Vector3.one;
                sp.SetPos( pos );
            }
            return true;
        }
    }


    //アニメ
    public class Anime : DramaCommandBase {
        protected string obj_name;
            protected string anime;
            protected bool anime_loop;
        protected string end_anime;
            protected bool end_anime_loop;
        protected bool skip_finish;

        protected bool action_finish = false;
        
        /// <summary>
        /// For example, arguments {cmd, obj, "adv_happy", "0", "adv_wait", "1", "0"} set up a
        /// single play of adv_happy followed by a looping adv_wait. With fewer than seven elements,
        /// end_anime stays null and Init takes the plain SetAnimation branch.
        /// </summary>
        public override void OnCommandPars(
            DramaController owner , string[] cmd_data,int need_length = 0
            ) {
                base.OnCommandPars(owner,cmd_data,2);

                obj_name = cmd_data[1];
                anime = cmd_data[2];
                anime_loop = false;

                if(cmd_data.Length > 3 ) {
                    anime_loop = ( (cmd_data[3]=="0") ?0:1 ) == 1;
                } else {
                    Debug.Log("<color=red>ここまでは必須パラメータですが記入漏れ</color>Spine::Anime");
                }
                if(cmd_data.Length >= 7){
                    this.end_anime = cmd_data[4];
                    this.end_anime_loop = ( (cmd_data[5]=="0") ?0:1 ) == 1;
                    this.skip_finish = ( (cmd_data[6]=="0") ?0:1 ) == 1;
                }
            }
        /// <summary>
        /// The one-shot branch needs a non-looping animation and a follow-up name. Its callback
        /// switches to the follow-up and then finishes the command. With skip_finish set, the
        /// command finishes at once, and the follow-up still starts when the one-shot ends. A
        /// character not shown is passed over, as the other Spine commands do.
        /// </summary>
        public override void Init( Action<int> complete_action) {
            base.Init(complete_action);
            var sp = owner.FindSpine(this.obj_name);
            if(sp != null) {
                if(! this.anime_loop && (! string.IsNullOrEmpty( this.end_anime) ) ) {
                    sp.OneShowtAnimation(this.anime , 0.2f ,
                    (Spine.TrackEntry trackEntry) => {

                        sp.SetAnimation(this.end_anime,this.end_anime_loop);

                        this.action_finish = true;
                    });

                    if(this.skip_finish) {
                        this.action_finish = true;
                    }
                } else {
                    sp.SetAnimation( this.anime , this.anime_loop );
                    this.action_finish = true;
                }

            } else {
                this.action_finish = true;
            }
        }

        /// <summary>
        /// Completion is reported through this return value, not through action_end.
        /// </summary>
        public override bool Action(float delta) {

            return this.action_finish;
        }

    }
    public class Skin : Anime {//空のスキンに切り替える
        /// <summary>
        /// Empty and without base.Init, so none of the inherited animation logic runs; the skin,
        /// taken from argument 2 through the inherited parsing, is applied in Action.
        /// </summary>
        public override void Init( Action<int> complete_action) {
            //なしで
        }
        public override bool Action(float delta) {
            var sp = owner.FindSpine(this.obj_name);
            if(sp != null) {
                sp.SetSkin(this.anime);
            }
            return true;
        }
    }

    //POS
    public class Pos : DramaCommandBase {

        protected string obj_name;
        /// <summary>
        /// Null marks coordinates that didn't parse, in which case Action leaves the object where
        /// it is.
        /// </summary>
        protected Vector3? pos;

        public override void OnCommandPars(
            DramaController owner , string[] cmd_data,int need_length = 0){
                base.OnCommandPars(owner,cmd_data,3);
                obj_name = cmd_data[1];
                float f1,f2;
                // For example, "120" and "-40" give (120, -40, 0), while "abc" in either place
                // leaves pos null.
                if(float.TryParse( cmd_data[2],out f1) 
                && float.TryParse( cmd_data[3],out f2) ) { 
                    this.pos = new Vector3( f1,f2,0);
                } else {
                    this.pos = null;
                }
        }
        public override bool Action(float delta) {
            var sp = owner.FindSpine(this.obj_name);
            if(sp != null && pos != null) {
                sp.SetPos( pos.Value);
            }

            return true;
        }
    }

    //移動(canvasないの座標なので Posとほほしゅうしょくしている
    public class Move : Pos {
        protected float time;

        public override void OnCommandPars(
            DramaController owner , string[] cmd_data,int need_length = 0){
                // Passes need_length through rather than a fixed count; the duration is argument
                // 4, after the Pos coordinates.
                base.OnCommandPars(owner,cmd_data,need_length);
                if( float.TryParse( cmd_data[4],out time)) {

                } else {
                    // A bad duration cancels the move altogether rather than falling back to a
                    // default.
                    this.pos = null;
                }
        }
        /// <summary>
        /// The wait for the end of the move is carried by action_end, which LocalMove's callback
        /// sets; Action itself returns true.
        /// </summary>
        public override void Init( Action<int> complete_action) {
            base.Init(complete_action);
            var sp = owner.FindSpine(this.obj_name);
            if(sp != null && pos != null) {
                action_end = false;
                sp.LocalMove( pos.Value , time , () => {
                    action_end = true;
                });
            }
        }
        public override bool Action(float delta) {

            return true;
        }
    }

    //ゆれ　image1と同じ
    public class Shake : DramaCommandBase {

        string obj_name;
        float time;
        Vector3 power;
        /// <summary>
        /// An unparsable duration falls back to 2 seconds. Both power values have to parse,
        /// otherwise power is (50, 50, 0). The catch gives the same default when cmd_data is too
        /// short to index 4.
        /// </summary>
        public override void OnCommandPars(
            DramaController owner , string[] cmd_data,int need_length = 0){
                base.OnCommandPars(owner,cmd_data,3);
                obj_name = cmd_data[1];
                if( ! float.TryParse( cmd_data[2] , out time ) ) {
                    time = 2f;    
                }
                try {
                    float x,y;
                    if( float.TryParse(cmd_data[3] , out x ) &&
                        float.TryParse( cmd_data[4] , out y ) ) {
                            power = new Vector3( x,y,0);
                        } else {
                            power = new Vector3(50,50,0);
                        }
                } catch {
                    power = new Vector3(50,50,0);
                }
        }
        /// <summary>
        /// Shakes only the named object's transform; action_end is cleared only when that object is
        /// found.
        /// </summary>
        public override void Init( Action<int> complete_action) {
            base.Init(complete_action);
            var sp =  owner.FindSpine(obj_name);
            if(sp != null) {
                action_end = false;
                sp.transform.DOShakePosition( time, power).OnComplete(()=>{
                    action_end = true;
                });
            }
        }

    }
}


namespace DramaCommandImg {
    //背景
    public class SetBG : DramaCommandBase {

        int bg_index;
        string sprite_name = "";

        /// <summary>
        /// int.Parse throws when the index isn't a number.
        /// </summary>
        public override void OnCommandPars(DramaController owner, string[] cmd_data, int need_length = 0)
        {
            base.OnCommandPars(owner, cmd_data, need_length);
            bg_index = int.Parse(cmd_data[1]);
            sprite_name = cmd_data[2];
        }

        /// <summary>
        /// An unknown sprite name leaves the image untouched. On success the color is reset to
        /// white, which clears any tint or transparency set on the Image.
        /// </summary>
        public override bool Action(float delta){
            var bg  =owner.GetBgImg( bg_index );
            Sprite sp = SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite(sprite_name);
            if(sp) {
                bg.sprite = sp;
                bg.color = Color.white;
            }
            return true;
        }
    }

    //背景の表示非表示
    public class BgVisible : DramaCommandBase {

        int bg_index;
        int visible = 1;

        public override void OnCommandPars(DramaController owner, string[] cmd_data, int need_length = 0)
        {
            base.OnCommandPars(owner, cmd_data, need_length);
            bg_index = int.Parse(cmd_data[1]);
            visible = int.Parse(cmd_data[2]);
        }

        public override bool Action(float delta){
            // 0 disables the Image component and any other number enables it; the GameObject and
            // its children stay active either way.
            owner.GetBgImg( bg_index ).enabled = ( visible != 0 );
            return true;
        }
    }
    //フロントにもってくる
    public class BgBring : DramaCommandBase {

        int bg_index;
        float time = 0.5f;

        public override void OnCommandPars(DramaController owner, string[] cmd_data, int need_length = 0)
        {
            base.OnCommandPars(owner, cmd_data, need_length);
            bg_index = int.Parse(cmd_data[1]);
        }

        /// <summary>
        /// Being the last sibling makes the image render above the other children of its parent in
        /// Unity UI. The command completes immediately, and base.Init is not called.
        /// </summary>
        public override void Init(Action<int> complete_action){
            var image = owner.GetBgImg( bg_index );
            image.rectTransform.SetAsLastSibling();
            this.action_end = true;

        }
    }
    //フェードアウトする
    public class BgFadeOut : DramaCommandBase {

        int bg_index;
        float time = 0.5f;

        public override void OnCommandPars(DramaController owner, string[] cmd_data, int need_length = 0)
        {
            base.OnCommandPars(owner, cmd_data, need_length);
            bg_index = int.Parse(cmd_data[1]);
            // The duration is read only when there are exactly three elements; otherwise the
            // 0.5-second default stays.
            if(cmd_data.Length == 3) {
                if( ! float.TryParse(cmd_data[2] , out time )) {
                    time = 0.5f;
                }
            }
        }

        public override void Init(Action<int> complete_action){
            var image = owner.GetBgImg( bg_index );
            // A CanvasGroup is added on first use so the fade can drive its alpha, and it stays on
            // the object for later fades.
            var cg = image.gameObject.GetComponent<CanvasGroup>();
            if(cg == null) {
                cg = image.gameObject.AddComponent<CanvasGroup>();
            }
            
            action_end = false;
            // Enabling the image first lets one hidden through BgVisible still show while it
            // fades; afterwards it stays enabled at alpha 0.
            image.enabled = true;
            cg.DOFade( 0f , time ).OnComplete(()=>{
                action_end = true;
            });

        }
    }
    //フェードインする
    public class BgFadeIn : DramaCommandBase {

        int bg_index;
        float time = 0.5f;

        public override void OnCommandPars(DramaController owner, string[] cmd_data, int need_length = 0)
        {
            base.OnCommandPars(owner, cmd_data, need_length);
            bg_index = int.Parse(cmd_data[1]);
            if(cmd_data.Length == 3) {
                if( ! float.TryParse(cmd_data[2] , out time )) {
                    time = 0.5f;
                }
            }
        }

        public override void Init(Action<int> complete_action){
            var image = owner.GetBgImg( bg_index );
            var cg = image.gameObject.GetComponent<CanvasGroup>();
            if(cg == null) {
                cg = image.gameObject.AddComponent<CanvasGroup>();
            }
            
            action_end = false;
            image.enabled = true;
            // The alpha is reset to 0 so the fade always starts from fully transparent, even if
            // the group was already visible.
            cg.alpha = 0f;
            cg.DOFade( 1f , time ).OnComplete(()=>{
                action_end = true;
            });

        }
    }

}

namespace DramaCommandCommon {
    //待つだけ
    public class Wait : DramaCommandBase {

        /// <summary>
        /// An unparsable argument gives 0 seconds.
        /// </summary>
        float wait_time ;
        public override void OnCommandPars(DramaController owner , string[] cmd_data,int need_length = 0
            ) {
                base.OnCommandPars(owner,cmd_data,2);
                if(! float.TryParse( cmd_data[1] , out this.wait_time )) {
                    this.wait_time = 0;
                }
        }

        /// <summary>
        /// action_end turns true when the WaitTime coroutine started through StartAction reaches
        /// the end of its wait.
        /// </summary>
        public override void Init( Action<int> complete_action) {
            base.Init(complete_action);
            action_end = false;
            
            StartAction( WaitTime());
        }

        IEnumerator WaitTime() {
            
            yield return new WaitForSeconds( wait_time);

            action_end = true;
            _coroutin = null;   
        }
    }

    //入力待ちだけ
    public class WaitInput : DramaCommandBase {

        /// <summary>
        /// Only an explicit "-1" argument ends the command without input; a bad number falls back
        /// to 0.
        /// </summary>
        int pad_idx = -1;
        public override void OnCommandPars(DramaController owner , string[] cmd_data,int need_length = 0
            ) {
                base.OnCommandPars(owner,cmd_data,0);
                pad_idx = 0;
                if( int.TryParse( cmd_data[1] , out pad_idx ) == false ) {
                    pad_idx = 0;
                }
        }

        public override void Init( Action<int> complete_action) {
            base.Init(complete_action);
            action_end = false;
            
            StartAction( WaitTime());
        }

        IEnumerator WaitTime() {
            if( pad_idx == -1 ) {

                action_end = true;
                yield break;
            }
            // Waits for the A button through IsPadUp; pad_idx only decides whether to wait at all
            // and is not passed on.
            yield return StartCoroutine( IsPadUp( PadData.eBtn.A ) );

            action_end = true;
        }
        /// <summary>
        /// Always false, so completion rests on action_end alone.
        /// </summary>
        public override bool Action( float delta) {
            return false;
        }
    }

    //初期化
    public class Init : DramaCommandBase {
    }
    public class End : DramaCommandBase {
    }

    //画面全体ゆれ
    public class Shake : DramaCommandBase {
        /// <summary>
        /// Same defaults as the Spine shake, 2 seconds and (50, 50, 0), but it shakes DramaRoot so
        /// everything under it moves together.
        /// </summary>
        float time;
        Vector3 power;
        public override void OnCommandPars(
            DramaController owner , string[] cmd_data,int need_length = 0){
                base.OnCommandPars(owner,cmd_data,2);
                if( ! float.TryParse( cmd_data[1] , out this.time ) ) {
                    this.time = 2f;    
                }
                float x,y;
                if( cmd_data.Length >= 4 && float.TryParse(cmd_data[2] , out x ) &&
                    float.TryParse( cmd_data[3] , out y ) ) {
                        this.power = new Vector3( x,y,0);
                    } else {
                        this.power = new Vector3(50,50,0);
                    }
        }
        public override void Init( Action<int> complete_action) {
            base.Init(complete_action);
            this.action_end = false;
            this.owner.DramaRoot.DOShakePosition( this.time, this.power).OnComplete(()=>{
                    this.action_end = true;
                });
        }

    }

    public class BgmPlay : DramaCommandBase {

        string file_name = "";

        public override void OnCommandPars(
            DramaController owner , string[] cmd_data,int need_length = 0){
                base.OnCommandPars(owner,cmd_data,2);

                this.file_name = cmd_data[1];
        }

        /// <summary>
        /// Starts the track named in argument 1 and finishes at once.
        /// </summary>
        public override bool Action(float delta){
            SingletonMonoBehaviour<SoundMgr>.Instance.PlayBGM(this.file_name , 1f , 0f );
            return true;
        }
        
    }
}
