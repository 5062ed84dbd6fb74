/*
 * Represents one board cell: it owns the piece object placed in it, knows its flat board index and
 * an axis-aligned hit area, and passes color states and animation requests on to that piece.
 * SetDropObj attaches a piece, and Init stamps the index and hit area. The SetDropObjState calls
 * and PlayAnime drive the piece, and DestroySelf removes the piece and the cell together.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Custom;

public class BoardCellObj : MonoBehaviour {
  public enum State {
    None, Open2, Open1, Disturb, Vanish, Fall,
  }

  public enum FallType {
    None, 
    First, // ボード生成後、最初の落とし戻し
    Second, // 最初以外
  }

  public UnityEngine.UI.Text dbg_no;


  public BoxCollider2D center_collider;

  [SerializeField, Disable()]
  [Tooltip("盤面での通しインデックス")]
  public int all_index = -1;

  [SerializeField, Disable()]
  private Rect hit_rect;

  private DropObj drop_piece_obj;

  public DropObj drop_obj {
    get { return drop_piece_obj; }
  }
  public RectTransform m_rectTransform;
  private BoxCollider2D boxCollider;
  public BoardCellObj up_col;

  void Start () {
    m_rectTransform = GetComponent<RectTransform>();
    boxCollider = GetComponent<BoxCollider2D>();
    boxCollider.isTrigger = false;
  }

  void OnTriggerEnter2D(Collider2D other) {
  }

  /// <summary>
  /// Call after the cell is positioned, because the hit area is taken from the anchored position at
  /// this moment. Each call appends another index suffix to the object's name.
  /// </summary>
  public void Init(int all_index) {
    this.gameObject.name += "_" + all_index; 
    this.all_index = all_index;
    dbg_no.enabled = false;

    SetupHitRect();

    // Passes the index on if a piece was attached before Init.
    if (null != drop_piece_obj) {
      drop_piece_obj.SetAllIndex(all_index);
    }
  }

  public void DestroySelf() {
    if (null != drop_piece_obj) {
      drop_piece_obj.DestroySelf();
      // Clears the reference so the piece is not used after it is destroyed.
      drop_piece_obj = null;
    }
    if (null != this.gameObject) {
      Destroy(this.gameObject);
    }
  }


  public void SetupHitRect() {
    RectTransform rt = (RectTransform)(this.transform);
    hit_rect = new Rect(rt.anchoredPosition, rt.sizeDelta);
  }

  /// <summary>
  /// Treats the stored position as the cell's center. Horizontal bounds are open and vertical
  /// bounds closed: for center (0, 0) and size 80, x must be strictly between -40 and 40, while y
  /// may be -40 to 40 inclusive. So a point on a shared vertical edge hits neither neighbor.
  /// </summary>
  public bool IsInPointHitRect(Vector2 p) {
    float min_x = hit_rect.x - hit_rect.width * 0.5f;
    float max_x = hit_rect.x + hit_rect.width * 0.5f;
    float min_y = hit_rect.y - hit_rect.height * 0.5f;
    float max_y = hit_rect.y + hit_rect.height * 0.5f;

    if (false == (min_x < p.x && p.x < max_x)) {
      return false;
    }

    if (false == (min_y <= p.y && p.y <= max_y)) {
      return false;
    }

    return true;
  }

  // 引数で渡された cell 色情報で、自分の情報を変える
  // 形態異常なども即座に反映する
  public void SetDropObjState(CellStateData cell_state) {
    // Needs a piece to be set.
    drop_piece_obj.SetColorState(cell_state);
  }

  // 引数で渡された cell 色情報で、自分の情報を変える
  // ただし色変更ピアのみ
  // だいたい３ターンに１回しか呼ばれない
  public void SetDropObjStatePia(CellStateData cell_state) {
    // Reapplies only when the block state or color differs from the piece's current values.
    if (drop_piece_obj.BlockState != cell_state.block_state || drop_piece_obj.BlockColor != cell_state.block_color) {
      drop_piece_obj.SetColorState(cell_state);
    }
  }
  
  public void SetDropObj(DropObj dobj) {
    drop_piece_obj = dobj;
    // Keeps local values when reparenting, then centers the piece in the cell.
    dobj.transform.SetParent(transform, false);
    dobj.transform.localPosition = Vector3.zero;
    dobj.SetRemoveState();
  }

	public void PlayAnime( State play_anime_state, int anime_wait_count, int fall_pos_y, bool landing_effect ) {
    // The call is ignored when the cell is empty or its piece is still animating, so a new request
    // never interrupts one in progress. Disturb and None do nothing.
    if (null == drop_piece_obj) {
      return;
    }

    if ( drop_piece_obj.IsAnimePlay ) {
      return;
    }

    switch( play_anime_state ){
    case State.Open2:
      drop_piece_obj.Open2( anime_wait_count );
      break;

    case State.Open1:
      drop_piece_obj.Open1( anime_wait_count );
      break;

    case State.Vanish:
      drop_piece_obj.Vanish( anime_wait_count );
      break;

    case State.Fall:
      drop_piece_obj.Fall(fall_pos_y, landing_effect);
      break;

    case State.Disturb:
      // 起きないはず
      break;
    }
  }

  public bool IsAnimePlay() {
    // Returns the piece's IsAnimePlay flag; needs a piece to be set.
    return drop_piece_obj.IsAnimePlay;
  }


}
