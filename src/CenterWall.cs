/*
 * Drives the sliding center gate. Init puts it at the closed height, turns its own Image into a
 * mask, and builds two child copies of its sprite stacked one image height apart. Move, or CanMove
 * as a check without side effects, records which side opened the gate and sets a direction.
 * UpdateSelf, called each frame by the owner, slides the gate with growing speed until it clamps
 * at the open or closed height. While no side holds the gate, UpdateSelf also scrolls the two
 * copies upward in a wrapping loop. Init must run before UpdateSelf, which reads the copies.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 中央の扉
/// </summary>
public class CenterWall : MonoBehaviour {

    /// <summary>
    /// Marks that no side owns the gate. call_side keeps the opener's side until the closing slide
    /// has finished.
    /// </summary>
    private const int INVALID_CALL_SIDE = -1;       //有効なうごかしている側じゃない時

    public enum State {
        /// <summary>
        /// 閉じた状態
        /// </summary>
        Close = -1,
        /// <summary>
        /// 開いた状態
        /// </summary>
        Open = 1,
    }
    /// <summary>
    /// Move sets this at the start of a slide, so it shows the target state. IsMoveEnd tells
    /// whether the slide has arrived.
    /// </summary>
    private State _state = State.Close;
    public State NowState { get { return this._state; } }

    /// <summary>
    /// Move resets this multiplier to 1, and it rises by 100 per second while sliding, so the gate
    /// accelerates. After 0.1 s it is about 11, which gives roughly 3300 units per second at move_y
    /// 300.
    /// </summary>
    private float move_scale = 1.0f;
    private float move_y = 300.0f;
    [UnityEngine.SerializeField, Custom.Disable]
    private int call_side = INVALID_CALL_SIDE;
    public int OpenSide { get { return this.call_side; } }


    private const float pos_end_y   = -507.0f;      //移動終了位置Ｙ座標
    private const float pos_top_y   = 480.0f;       //移動終了位置Ｙ座標

    /// <summary>
    /// 1 while opening, -1 while closing, 0 when at rest.
    /// </summary>
    private int dir = 0;
    public bool IsMoveEnd() {
        return this.dir == 0;
    }

    private UnityEngine.UI.Image _img;
    private UnityEngine.UI.Image[] move_img;
    private float img_h;

    public void Init() {
        this.transform.localPosition = new Vector3(this.transform.localPosition.x , pos_end_y , 0.0f);
        _img = this.GetComponent<UnityEngine.UI.Image>();
        this._img.raycastTarget = this._img.maskable = false;
        // The Mask clips the child copies to this rectangle. Its own graphic is hidden, and its
        // sprite is cleared once the copies have taken it.
        UnityEngine.UI.Mask mask = this.gameObject.GetComponent<UnityEngine.UI.Mask>();
        if(mask == null) {
            mask = this.gameObject.AddComponent<UnityEngine.UI.Mask>();
        }
        mask.showMaskGraphic = false;

        // The copies are built only once, so repeated Init calls reuse them. The second sits one
        // image height below the first, so together they fill the frame as they scroll.
        if(this.move_img == null) {
            this.move_img = new UnityEngine.UI.Image[2];
            this.img_h = _img.rectTransform.sizeDelta.y;
            for(int i = 0; i < 2; i++) {

                GameObject obj = new GameObject(string.Format("center_wall_mode_{0}" , i));
                obj.transform.SetParent(_img.transform , false);
                UnityEngine.UI.Image img = obj.AddComponent<UnityEngine.UI.Image>();
                img.sprite = _img.sprite;
                img.SetNativeSize();
                img.rectTransform.anchoredPosition = new Vector2(0.0f , -this._img.rectTransform.sizeDelta.y * i);
                img.raycastTarget = false;
                this.move_img[i] = img;
            }
        }
        this._img.sprite = null;
    }

    public void UpdateSelf() {
        if(this.dir == 1) {
            this.transform.localPosition += new Vector3(0.0f , this.move_y , 0.0f) * Time.deltaTime * this.move_scale;
            this.move_scale += Time.deltaTime * 100.0f;
            if(this.transform.localPosition.y > pos_top_y) {
                this.transform.localPosition = new Vector3(this.transform.localPosition.x , pos_top_y , 0.0f);
                this.dir = 0;
                _state = State.Open;
            }
        } else if(this.dir == -1) {
            this.transform.localPosition += new Vector3(0.0f , -this.move_y , 0.0f) * Time.deltaTime * this.move_scale;
            this.move_scale += Time.deltaTime * 100.0f;
            if(this.transform.localPosition.y < pos_end_y) {
                this.transform.localPosition = new Vector3(this.transform.localPosition.x , pos_end_y , 0.0f);
                this.dir = 0;
                _state = State.Close;
                this.call_side = INVALID_CALL_SIDE;
            }
        }

        // Each copy rises 20 units per second. Past img_h it wraps to the overshoot minus img_h:
        // with img_h 100, a y of 101 becomes -99, so the two copies loop without a gap.
        if(this.call_side == INVALID_CALL_SIDE) {
            for(int i = 0; i < 2; i++) {
                Vector2 pos = this.move_img[i].rectTransform.anchoredPosition;
                pos.y += Board.CENTER_WALL_MOVE_SPEED * Time.deltaTime;
                if(pos.y > this.img_h) {
                    pos.y = -(this.img_h - (pos.y - this.img_h));
                }
                this.move_img[i].rectTransform.anchoredPosition = pos;
            }
        }
    }

    /// <summary>
    /// 移動可能か調べる
    /// </summary>
    public bool CanMove(int call_side , int dir) {
        // Mirrors Move's conditions without changing any state. Any dir other than 1 is a close
        // request, allowed only for the side that opened the gate and only if it is not already
        // closed.
        if(dir == 1) {
            if(this._state != State.Open && this.call_side == INVALID_CALL_SIDE) {
                return true;
            }
        } else {
            if(this.call_side == call_side && this._state != State.Close) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 移動
    /// </summary>
    public bool Move(int call_side , int dir) {
        // Opening needs the gate not open and unowned. The caller's side is recorded so that only
        // that side can close it later.
        if(dir == 1) {
            if(this._state != State.Open && this.call_side == INVALID_CALL_SIDE) {
                this._state = State.Open;

                //移動
                this.move_scale = 1.0f;
                this.dir = dir;
                this.call_side = call_side;

                // 効果音
                SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("se_all" , "Ui_Wall_Off");
                Debug.LogFormat("扉を開けた{0}" , this.call_side);
                return true;
            }
        } else {
            if(this.call_side == call_side && this._state != State.Close) {
                // call_side stays set until UpdateSelf reaches the closed height, so the other
                // side cannot open the gate during the closing slide.
                this._state = State.Close;

                //移動
                this.move_scale = 1.0f;
                this.dir = dir;
                ScenePuzzle.Instance.SetWallOpenSpinePlay(false);

                // 効果音
                SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("se_all" , "Ui_Wall_On");

                return true;
            }
        }
        return false;
    }
}
