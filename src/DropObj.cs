/*
 * Shows one board cell as three stacked stage images (lid, bottle, open block) plus an overlay
 * image for one-shot animations. SetColor, SetColorState and ApplyVSData load sprites from
 * DropPieceMgr and store colour and stage, and UpdateDisp then enables only the image for that
 * stage. Open2, Open1 and Vanish give one animation entry to the overlay's PataAnimeImage and move
 * the stage on in its completion callback, while Fall slides the piece down with DOTween; each
 * holds IsAnimePlay true until its callback runs. The owner must call UpdateSelf every frame to
 * step the open block's looping frame animation and to tick the PataAnimeImage.
 */
using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using GameDataXcelObj;

public class DropObj : MonoBehaviour
{
    /// <summary>
    /// Indexes into _img_list. They must match the order of the Find calls in Start: L2, L1, L0,
    /// then AnimeImage.
    /// </summary>
    private const int TYPE_L2IMAGE = 0;
    private const int TYPE_L1IMAGE = 1;
    private const int TYPE_L0IMAGE = 2;
    private const int TYPE_ANIME = 3;

    /// <summary>
    /// Length in seconds of the Fall tween.
    /// </summary>
    private const float anime_time = 0.2f;

    //ピースに配置されている画像
    [SerializeField]
    private List<Image> _img_list;
    private RectTransform m_rectTransform;
    private BoxCollider2D boxCollider;

    //削除フラグ。
    private bool remove = false;

    /// <summary>
    /// Set through SetOwner. Fall skips the landing effect while this is null.
    /// </summary>
    [SerializeField, Custom.Disable]
    private PuzzleBoard _puzzle_board;

    //ビットマップのどの座標にある物か
    [SerializeField, Custom.Disable] private int     all_index;

    //コットンかどうか
    [SerializeField, Custom.Disable] private bool    is_cotton_board;

    /// <summary>
    /// Only SetColor fills this, and only for the Block stage when the colour changes. UpdateSelf
    /// walks it, and an empty list stops UpdateSelf from replacing the L0 sprite.
    /// </summary>
    [SerializeField, Custom.Disable]
    private List<GameDataXcelObj.DropObjAnimeData>  _anime_data_list;//表示更新アニメーションデータ
    [SerializeField, Custom.Disable, Tooltip("今再生してるアニメのリストインデックス")]
    private int     play_anime_list_index;//今再生してるアニメのリストインデックス
    [SerializeField, Custom.Disable, Tooltip("今再生してるアニメのフレームデックス")]
    private int     play_anime_frame_index;//今再生してるアニメのフレームデックス
    [SerializeField, Custom.Disable, Tooltip("待機フレーム時間")]
    private float   play_anime_wait_time;//待機フレーム時間
    [SerializeField, Custom.Disable, Tooltip("再生ループ数")]
    private int     play_anime_count;//再生ループ数

    [SerializeField, Custom.Disable]
    private DropPieceMgr.BlockColor _color;

    [SerializeField, Custom.Disable]
    private DropPieceMgr.BlockState _state;

    /// <summary>
    /// Cached in Start so UpdateSelf can tick it. Open2, Open1 and Vanish fetch the same component
    /// again on their own.
    /// </summary>
    private PataAnimeImage  _pata_anime;

    // 外部からのアクセス用
    public DropPieceMgr.BlockColor BlockColor { get { return _color; } }
    public DropPieceMgr.BlockState BlockState { get { return _state; } }

    public Image            AnimeImage { get { return _img_list[TYPE_ANIME]; } }        //フタから下に開くアニメ

    public int GetMlParam()
    {
        return CellStateData.GetMlParamCore(BlockColor, BlockState);
    }
    //VS送信用データを取得
    public byte GetVSData() {
        return CellStateData.GetVSSendDataValue( BlockColor, BlockState );
    }
    //VS受信用のデータを適用
    public bool ApplyVSData( byte value ) {

        // Sprites are reloaded only when the received colour or stage differs, so a repeated
        // packet leaves a running frame animation alone. The return value is false for a cell with
        // no colour.
        DropPieceMgr.BlockColor bcolor = (DropPieceMgr.BlockColor)CellStateData.GetVSSendDataForColor( value );
        DropPieceMgr.BlockState bstate = (DropPieceMgr.BlockState)CellStateData.GetVSSendDataForState( value );

        if( BlockColor != bcolor || BlockState != bstate ) {
            SetColor(
                bcolor, bstate
                ,SingletonMonoBehaviour<DropPieceMgr>.Instance.GetSprite( is_cotton_board, bcolor, DropPieceMgr.BlockState.Lidblock )
                ,SingletonMonoBehaviour<DropPieceMgr>.Instance.GetSprite( is_cotton_board, bcolor, DropPieceMgr.BlockState.Bottleblock )
                ,SingletonMonoBehaviour<DropPieceMgr>.Instance.GetSprite( is_cotton_board, bcolor, DropPieceMgr.BlockState.Block )
            );
        }

        return ( bcolor != DropPieceMgr.BlockColor.None );
    }

    /// <summary>
    /// Collects up to 20 overlapping colliders with a default ContactFilter2D. On a hit it returns
    /// the whole 20-slot array, so callers must stop at the first null slot. It returns null before
    /// Start has cached the collider, and also when nothing overlaps.
    /// </summary>
    public Collider2D[] FixedUpdateSelf()
    {
        if ( boxCollider == null )
        {
            return null;
        }

        Collider2D[]    col_array = new Collider2D[20];
        var             col_num = this.boxCollider.OverlapCollider(new ContactFilter2D(), col_array);
        if ( col_num > 0 )
        {
            return col_array;
        }

        return null;
    }

    /// <summary>
    /// Drops the animation data, the overlay sprite and the image list before destroying the
    /// object. Any later call that indexes _img_list would throw.
    /// </summary>
    public void DestroySelf()
    {
        _anime_data_list = null;
        if ( this.AnimeImage.sprite != null )
        {
            this.AnimeImage.sprite  = null;
        }
        this._img_list  = null;
        GameObject.Destroy(this.gameObject);
    }

    void Start()
    {
        m_rectTransform = this.GetComponent<RectTransform>();
        this.boxCollider = this.GetComponent<BoxCollider2D>();

        // Whatever was serialized into _img_list is replaced here. A missing child name makes Find
        // return null, and this line then throws.
        _img_list = new List<Image>()
            {
                this.transform.Find("L2Image").gameObject.GetComponent<Image>(),
                this.transform.Find("L1Image").gameObject.GetComponent<Image>(),
                this.transform.Find("L0Image").gameObject.GetComponent<Image>(),
                this.transform.Find("AnimeImage").gameObject.GetComponent<Image>()
            };
        // The overlay stays hidden until an animation or SetNextAnimeSprite turns it on.
        this.AnimeImage.enabled = false;
        this._pata_anime        = this.AnimeImage.GetComponent<PataAnimeImage>();
    }

    public void UpdateSelf()
    {
        //アニメーション再生補正
        if( _anime_data_list != null && _anime_data_list.Count > 0 ) {
            GameDataXcelObj.DropObjAnimeData        anime_data;

            // The timer gains Time.deltaTime each call and is zeroed on a frame change, so any
            // overshoot is dropped. Example: wait_time 0.1 and deltaTime 0.033 give 0.033, 0.066,
            // 0.099, then 0.132, so the frame advances on the fourth call.
            anime_data          = _anime_data_list[play_anime_list_index];
            play_anime_wait_time += Time.deltaTime;
            if( anime_data.wait_time[play_anime_frame_index] < play_anime_wait_time )
            {
                play_anime_wait_time = 0.0f;
                play_anime_frame_index ++;
                // Past the last pattern the frame wraps to 0 and one loop is counted.
                if( play_anime_frame_index >= anime_data.anime_ptn_num ) {
                    play_anime_frame_index = 0;
                    play_anime_count ++;
                    // With a next id, the switch happens once the loop count reaches anime_count;
                    // anime_count 3 switches on the third wrap. If no entry has that id, playback
                    // falls back to entry 0. Without a next id it returns to entry 0 after every
                    // loop.
                    if( anime_data.next_anime_id > 0 ) {
                        if( anime_data.anime_count <= play_anime_count ) {
                            play_anime_count        = 0;
                            play_anime_list_index   = 0;
                            for( int i=0; i<_anime_data_list.Count; i++ ) {
                                if( _anime_data_list[i].id == anime_data.next_anime_id ) {
                                    play_anime_list_index = i;
                                    anime_data = _anime_data_list[play_anime_list_index];
                                    break;
                                }
                            }
                        }
                    }else {
                        play_anime_count        = 0;
                        play_anime_list_index   = 0;
                    }
                }
                string  file_base_name;
                // Sprite name is the entry's base name with the frame index appended, using the
                // entry switched to above. If no sprite is found, the previous frame stays on
                // screen.
                file_base_name      = string.Format( "{0}{1}", anime_data.img_file_base_name, play_anime_frame_index );
                var     sprite      = SingletonMonoBehaviour<DropPieceMgr>.Instance.GetBlockAnimeFrameSprite( file_base_name, is_cotton_board );
                if( sprite != null ) {
                    _img_list[TYPE_L0IMAGE].sprite = sprite;
                }
            }
        }

        // Ticks the overlay animation even when there is no frame list.
        if( this._pata_anime != null ) {
            this._pata_anime.UpdateSelf();
        }
    }

    void OnTriggerEnter2D(Collider2D col)
    {
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
    }

    //去る判定フラグを灯す
    public void SetRemoveState()
    {
        // SetColor later resets this flag from the stage, so a recolour can clear it.
        this.remove = true;
    }

    //削除判定フラグを返す
    public bool IsRemove { get { return this.remove; } }

    //リセットする
    public void ResetImageSize()
    {
        // Resets scale and tint on all four images, the overlay included.
        foreach (Image img in _img_list)
        {
            //1に戻す
            img.rectTransform.localScale = Vector3.one;
            img.color = Color.white;
        }
    }
    //このピースの持ち主のPuzzleBoardを指定しておく
    public void SetOwner(PuzzleBoard pb)
    {
        this._puzzle_board = pb;
    }
    //自身の全体インデックスを指定。コットンの切り替え演出に使う
    public void SetAllIndex( int all_index ) {
        this.all_index  = all_index;
        // Left-board indexes read the P1 cotton choice and all others read P2. Call this before
        // SetColor so GetSprite returns the right sprite set.
        if( Board.IsLeftIndex( all_index ) ) {
            is_cotton_board = SingletonMonoBehaviour<StageMgr>.Instance.IsSelectCotton( StageMgr.Side.P1 );
        }else {
            is_cotton_board = SingletonMonoBehaviour<StageMgr>.Instance.IsSelectCotton( StageMgr.Side.P2 );
        }
    }
    //コットン使用をセット
    public void SetCottonFlag( bool b ) {
        is_cotton_board = b;
    }

    /// <summary>
    /// All three stage sprites for the colour are loaded, because Open2 and Open1 change the stage
    /// later without reloading any.
    /// </summary>
    public void SetColorState( CellStateData cell_state ) {
        this.SetColor(
            cell_state.block_color, cell_state.block_state
            ,SingletonMonoBehaviour<DropPieceMgr>.Instance.GetSprite( is_cotton_board, cell_state.block_color, DropPieceMgr.BlockState.Lidblock )
            ,SingletonMonoBehaviour<DropPieceMgr>.Instance.GetSprite( is_cotton_board, cell_state.block_color, DropPieceMgr.BlockState.Bottleblock )
            ,SingletonMonoBehaviour<DropPieceMgr>.Instance.GetSprite( is_cotton_board, cell_state.block_color, DropPieceMgr.BlockState.Block )
        );
        this.ResetImageSize();
    }
    //Pieceの色を変更する
    public void SetColor( DropPieceMgr.BlockColor bcolor, DropPieceMgr.BlockState bstate, Sprite l2, Sprite l1, Sprite l0 )
    {
        // Any stage other than Block empties the frame list. For Block, the list is fetched again
        // only on a colour change, so the same colour keeps its running animation and indexes.
        if( bstate != DropPieceMgr.BlockState.Block ) {
            _anime_data_list.Clear();
        }else {
            if( _color != bcolor ) {
                _anime_data_list = SingletonMonoBehaviour<DropPieceMgr>.Instance.GetBlockAnimeData( DropObjAnimeSheet.ANIME_TYPE.Disturb, bcolor, bstate );
                play_anime_list_index   = 0;
                play_anime_frame_index  = 0;
                play_anime_wait_time    = 0.0f;
                play_anime_count        = 0;
            }
        }

        //アニメーション再生反復してると画像が上書きされて困る
        if( _color != DropPieceMgr.BlockColor.Cat || bcolor != DropPieceMgr.BlockColor.Cat ) {
            _img_list[TYPE_L2IMAGE].sprite = l2;
            _img_list[TYPE_L1IMAGE].sprite = l1;
            _img_list[TYPE_L0IMAGE].sprite = l0;
        }

        _color  = bcolor;
        _state  = bstate;

        // Stage None marks the piece for removal, and any other stage clears the mark.
        remove  = (bstate==DropPieceMgr.BlockState.None);

        this.UpdateDisp();
        // Also hides an overlay that SetNextAnimeSprite had shown.
        this.AnimeImage.enabled = false;
    }
    /// <summary>
    /// At most one stage image is enabled, and stage None hides all three. The overlay is left as
    /// it is.
    /// </summary>
    public void UpdateDisp()
    {
        {
            Image Img;

            Img             = _img_list[TYPE_L2IMAGE];
            Img.enabled     = (_state == DropPieceMgr.BlockState.Lidblock);

            Img             = _img_list[TYPE_L1IMAGE];
            Img.enabled     = (_state == DropPieceMgr.BlockState.Bottleblock);

            Img             = _img_list[TYPE_L0IMAGE];
            Img.enabled     = (_state == DropPieceMgr.BlockState.Block);
        }
    }

    //アニメ再生中かどうか
    private bool is_anime_play_flag = false;
    public bool IsAnimePlay {
        get { return is_anime_play_flag; }
    }

    // ここから下はアニメーション

    //フタから開くアニメ
    public void Open2(int diray, System.Action onComp = null) {
        // Shows the bottle image under the overlay while the Lid animation's first entry plays.
        // Diray is divided by 100 before InitAnime, so 50 becomes 0.5. The animation is chosen
        // from the stage at call time, and the stage becomes Bottleblock only in the callback.
        is_anime_play_flag  = true;
        _img_list[TYPE_L2IMAGE].enabled   = false;
        _img_list[TYPE_L1IMAGE].enabled   = true;

        PataAnimeImage  pata_anime = this.AnimeImage.gameObject.GetComponent<PataAnimeImage>();
        List<GameDataXcelObj.DropObjAnimeData> anime
            = SingletonMonoBehaviour<DropPieceMgr>.Instance.GetBlockAnimeData( DropObjAnimeSheet.ANIME_TYPE.Lid, BlockColor, BlockState );
        pata_anime.InitAnime(
            is_cotton_board, AnimeImage, anime[0], diray/100.0f, 
            () => {
                _state = DropPieceMgr.BlockState.Bottleblock;
                UpdateDisp();
                is_anime_play_flag = false;
                if( onComp != null ) {
                    onComp();
                }
            }
        );
    }
    //ビンから開くアニメ
    public void Open1(int diray, System.Action onComp = null) {
        // Like Open2 but from bottle to Block. The frame list is not touched, so the idle
        // animation stays as SetColor last set it.
        is_anime_play_flag = true;
        _img_list[TYPE_L1IMAGE].enabled   = false;
        _img_list[TYPE_L0IMAGE].enabled   = true;

        PataAnimeImage  pata_anime = this.AnimeImage.gameObject.GetComponent<PataAnimeImage>();
        List<GameDataXcelObj.DropObjAnimeData> anime
            = SingletonMonoBehaviour<DropPieceMgr>.Instance.GetBlockAnimeData( DropObjAnimeSheet.ANIME_TYPE.Bottle, BlockColor, BlockState );
        pata_anime.InitAnime(
            is_cotton_board, AnimeImage, anime[0], diray/100.0f, 
            () => {
                _state = DropPieceMgr.BlockState.Block;
                UpdateDisp();
                is_anime_play_flag = false;
                if( onComp != null ) {
                    onComp();
                }
            }
        );
    }
    //消えるアニメ
    public void Vanish(int anime_diray, System.Action onComp = null) {
        // The delay counts 32 ms frames, so anime_diray 10 gives 0.32 s.
        float   wait_time   = (float)anime_diray * (32.0f/1000.0f);//1フレーム32ms
        is_anime_play_flag  = true;
        _img_list[TYPE_L0IMAGE].enabled   = false;

        PataAnimeImage  pata_anime  = this.AnimeImage.gameObject.GetComponent<PataAnimeImage>();
        GameDataXcelObj.DropObjAnimeData        anime_data;

        anime_data      = SingletonMonoBehaviour<DropPieceMgr>.Instance.GetBlockAnimeData( DropObjAnimeSheet.ANIME_TYPE.Erase, BlockColor, BlockState )[0];
        // Serializing and parsing back with JsonUtility makes a separate copy of the entry, so
        // InitAnime cannot change the shared data held by DropPieceMgr.
        anime_data      = JsonUtility.FromJson<GameDataXcelObj.DropObjAnimeData>( JsonUtility.ToJson( anime_data ) );

        pata_anime.InitAnime(
            is_cotton_board, AnimeImage, anime_data, wait_time, 
            () => {
                // UpdateDisp now hides every stage image. The remove flag is not set here.
                _state = DropPieceMgr.BlockState.None;
                UpdateDisp();
                is_anime_play_flag = false;
                if( onComp != null ) {
                    onComp();
                }
            }
        );
    }
    //落下してくる
    public void Fall(int fall_pos_y, bool landing_effect, System.Action onComp = null)
    {
        // Jumps to anchored y = fall_pos_y, then tweens local y to 0 over anime_time. Example:
        // 300 starts 300 units higher and lands in 0.2 s.
        is_anime_play_flag = true;

        //位置を落下開始位置に持っていく
        {
            Vector3 pos = m_rectTransform.anchoredPosition;
            pos.y = fall_pos_y;
            m_rectTransform.anchoredPosition = pos;
        }
        var seq = DOTween.Sequence();
        seq.Append(this.transform.DOLocalMoveY(0.0f, anime_time));
        seq.OnComplete(() => {
            // onComp runs before the landing effect is requested.
            is_anime_play_flag  = false;
            if( onComp != null ) {
                onComp();
            }

            //着地エフェクトを発生させるのだが
            {
                if( landing_effect && this._puzzle_board != null ) {
                    //Pieceの落下開始アニメーションはこちらのPieceに親の座標を見てるので、親から座標抽出
                    int     all_index       = this.gameObject.transform.parent.gameObject.GetComponent<BoardCellObj>().all_index;
                    this._puzzle_board.PlayLandingEffect( all_index, this.BlockColor );
                }
            }
        });
        seq.Play();
    }

    public void SetNextAnimeSprite()
    {
        // With no stage or no colour the overlay is cleared and hidden.
        if( this.BlockState == DropPieceMgr.BlockState.None || this.BlockColor == DropPieceMgr.BlockColor.None ) {
            this.AnimeImage.sprite  = null;
            this.AnimeImage.enabled = false;
            return;
        }
        // Builds "game_" plus the stage, then "_" plus the colour for Block only, then "_white",
        // and lowercases the whole name before looking it up in the Game sprite bank.
        string  sprite_name  = "game";
        sprite_name         += "_"+ this.BlockState.ToString();
        if( BlockState == DropPieceMgr.BlockState.Block ) {
            sprite_name     += "_"+ this.BlockColor.ToString();
        }
        sprite_name         += "_white";

        var     sp          = SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite(GameDefine.eBank.Game,  sprite_name.ToLower());

        this.AnimeImage.sprite  = sp;
        // The overlay is resized to the sprite and made opaque white.
        this.AnimeImage.SetNativeSize();
        this.AnimeImage.enabled = true;
        this.AnimeImage.color   = new Color( 1.0f, 1.0f, 1.0f, 1.0f );
    }
}
