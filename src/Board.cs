/*
 * Holds shared constants and static index math for the battle board. Cells live in a flat array of
 * 196 = 14 rows × 14 columns, with index = row*14 + column. Columns 0–6 are the left player's area
 * and columns 7–13 the right player's. The neighbor helpers return -1 when a step would leave the
 * board, and the left and right helpers can optionally stop at the edge of the player's own
 * 7-column half.
 */
using UnityEngine;
using UnityEngine.UI;
using Custom;

public class Board : MonoBehaviour {
  [System.Serializable]
  public class HitData {
    /// <summary>
    /// -1 in either field means no hit.
    /// </summary>
    public int hit_cell_index;
    public int hit_drop_group_index;

    public HitData() {
      hit_cell_index = -1;
      hit_drop_group_index = -1;
    }
  }

  public enum State {
    None,
    Play,
    DeployWait,
    DeployEnd,
    SingleMode,
    DoubleMode,
    GameOver,
    GameOver1P,
    GameOver2P,
    GameOverDraw,
  }

  /// <summary>
  /// Music modes that PuzzleBoard.CheckBgmMode returns: Pinch once a block reaches the top rows.
  /// </summary>
  public enum BGM_TYPE {
    Normal,
    Pinch,
  }

  public const int COTTON_CHARA_IDX = 9;
  public const int ZATTO_CHARA_IDX = 3;
  public static readonly int[] STAGE_SKIN_IDX_ARRAY = new int[] {0,1,2,1,0,1,0,1};

  /// <summary>
  /// Indexed by character index; entries 0, 3 (ZATTO_CHARA_IDX) and 9 (COTTON_CHARA_IDX) have no
  /// color of their own.
  /// </summary>
  public static readonly DropPieceMgr.BlockColor[] CHARA_MY_COLOR_ARRAY = new DropPieceMgr.BlockColor[] {
    DropPieceMgr.BlockColor.None,
    DropPieceMgr.BlockColor.Cookie,
    DropPieceMgr.BlockColor.Jelly,
    DropPieceMgr.BlockColor.None,
    DropPieceMgr.BlockColor.Candy,
    DropPieceMgr.BlockColor.Macron,
    DropPieceMgr.BlockColor.Rollcake,
    DropPieceMgr.BlockColor.Marsh,
    DropPieceMgr.BlockColor.Kanure,
    DropPieceMgr.BlockColor.None,
  };

  /// <summary>
  /// One Y position per character index, with 10 entries like the color table.
  /// </summary>
  public static readonly int[] GAME_SPINE_POS_Y = new int[] {-848, -890, -870, -940, -890, -865, -890, -890, -890, -900};
  #region スコア関連
  // スコアベース値
  public const int SCORE_BASE_VALUE = 10;
  // 配置やりなおし上限
  public const int DEPROY_SUBERI_MAX = 20;
  #endregion
  #region photon（ネットワーク管理）/
  // BGM変更までに止まって無い事を調べる（バーバラ吸い込み用）
  public const float BGM_CHANGE_WAIT_TIME = 5f;
  #endregion

  #region トコトンモード
  // 最初に落下グループを持つターン数
  public const int FIRST_SET_DROP_GROUP_TURN_NUM = 4;
  // 指定したターンに到達したらスピードアップするターン数
  public const int TOKOTON_SPEED_UP_TURN_NUM = 10;
  // スピードアップ（加算）
  public const float TOKOTON_SPEED_ADD_VALUE = 0.2f;
  // スピードがここまでたっしたらそれ以上たりない
  public const float TOKOTON_SPEED_MAX = 3f;
  #endregion
  // 色変更ターン数
  public const int TOKOTON_COLOR_UP_TURN_NUM = 90;

  // コウメが暴れるまでの消した個数のしきい値
  public const int CAT_SE_THURESHOLD = 14;

  // 攻撃アイコンのエフェクト時間
  public const float ATTACK_ICON_EFFECT_TIME = 0.2f;
  // ブロック生成時の落ちるまでの待ち時間
  public const float DROP_OBJ_FALL_TIME = 0.2f;
  // 最大スコア
  public const int MAX_SCORE = 9999999;
  // ウォール開放最大数
  public const int WALL_OPEN_MAX = 2;
  // コンボボーナスをつける最低コンボ数
  public const int COMBO_SCORE_BONUS_TRETHOLD = 5;
  // コンボボーナス（ここまで来たら Bonus スコアが付く）
  public const int COMBO_SCORE_BONUS = 2;
  // 全消しボーナススコア
  public const int ALLCREAR_SCORE_BONUS = 2;
  // 0だとジャストな位置 デフォルトで half 分だけ左下に表示がズレるので、右上に補正する
  public const int BOARD_BG_OFFSET_X = 6;
  public const int BOARD_BG_OFFSET_Y = 6;
  // ｙ方向には３本足りないので増やす
  public const int BOARD_EXTEND_Y = 3;
  // ボードの縦横の大きさ
  public const int BOARD_X_MAX = 7;
  // ここはボードの縦の長さ
  public const int BOARD_Y_MAX = 14;
  // ここはボードの横の長さ
  public const int BOARD_LOGICAL_X_MAX = 14;

  // ボードマックス
  public const int BOARD_ARRAY_MAX = 196;

  // 敗北者なし
  public const int LoserNone = -1;

  // line
  public const int Left = 0;
  public const int Right = 1;

  // ボード合計領域
  public const int AllArea = 2;

  // ボーダーのサイド
  public const int BoardOneMax = 2;

  // ドロー
  public const int DrawFight = 2;

  // １マスのサイズ
  public const int CELL_SIZE = 80;

  // ダメージモード誘発ベースコンボ数
  public const int DistubBaseComboNum = 2;

  // 頂点生成ディレイ
  public const float MOVE_WAIT_TIME = 0.096f;

  // 落ちる際のワープのＹへの振動値
  public const float MOVE_ADD_Y = -26f;

  /// <summary>
  /// 0.096 × 10 = 0.96 s.
  /// </summary>
  public const float FIRST_MOVE_WAIT_TIME = MOVE_WAIT_TIME * 10f;

  public const float MOVE_FIST_SCALE = 10f;

	public const float MOVE_FIST_MUL_SPEED = 1f;

  // 回転の時間
	public const float ROT_TIME = 0.1f;

	//消滅エフェクトずらし幅
	public const float VANSH_ANIME_DIRAY_BASE = 0.032f;

  // 中央ループ壁の速度
  public const float CENTER_WALL_MOVE_SPEED = 20f;

  // 到達報酬に変換されるまでの時間
  public const float NEXT_DROP_SCALE = 0.5f;
  public const float NEXT_DROP_SCALE_TIME = 0.2f;
  public const float NEXT_DROP_SCALE_1_START = 0.92f;
  public const float NEXT_DROP_SCALE_1_TIME = 0.3f;
  public const float NEXT_DROP_WHITE_FADE_OUT_TIME = 0.3f;
  public const float NEXT_DROP_WHITE_SCALE_END = 1.5f;

  // 紙吹雪
  public const int CONFETTO_DISTANCE = 200;
  public const int CONFETTO_START_Y = 20;
  public const float CONFETTO_MOVE_Y = 0.9f;
  public const float CONFETTO_MOVE_X = 0.1f;

	//演出バー移動距離
	public const float MOVE_BASE = 500f;

  // ゲームオーバーライン
  public const int GAMEOVER_LINE_Y = 3;
  public const float GAMEOVER_WAIT_TIME = 3f; // ゲームオーバー時の待ち時間

  public const int CHARA_FIRST_POS_X = 650;

	public const float CHARA_START_WAIT_TIME = 0.2f;

  public const float CHARA_START_MOVE_TIME = 1.4f;
  public const float GAME_START_EFFECT_WAIT_TIME = 0.3f;

  public const int GAME_SPINE_POS_X = 776;
  public const int TOKOTON_SPINE_POS_X = 600;

	// フェードインフェードアウト演出の移動に必要な時間
	public const float SWITCHIN_FADE_TIME_0 = 0.4f; 
	public const float SWITCHIN_FADE_TIME_1 = 0.4f;
	public const float SWITCHIN_FADE_TIME_2 = 0.4f;
	public const float SWITCHIN_TEXT_FADE_TIME = 0.2f;
	public const int SWITCHIN_FADEIN_SCALE = 7;
	public static readonly Vector2 SWITCHIN_FADEIN_POS_0 = new Vector2( 80, -80 );
	public static readonly Vector2 SWITCHIN_FADEIN_POS_1 = new Vector2( 80, -80 );
	public static readonly Vector2 SWITCHIN_FADEIN_POS_2 = new Vector2( 80, -80 );

	// フェードアウト演出文字の移動開始時間
	public const float SWITCHIN_ANIME_START_TIME_1 = 0.1f; 
	public const float SWITCHIN_ANIME_START_TIME_2 = 0.2f;
	public const float SWITCHIN_TEXT_ANIME_START_TIME = 0.1f;

  /// <summary>
  /// Integer division already floors for non-negative indices, so 30 gives row 2.
  /// </summary>
  public static int GetYIndex(int all_index) {
    return Mathf.FloorToInt(all_index / BOARD_LOGICAL_X_MAX);
  }

  /// <summary>
  /// 30 gives column 2.
  /// </summary>
  public static int GetXIndex(int all_index) {
    return all_index % BOARD_LOGICAL_X_MAX;
  }

  /// <summary>
  /// True for columns 0–6; 21 is column 7, so it belongs to the right side.
  /// </summary>
  public static bool IsLeftIndex(int index) {
    return (index % BOARD_LOGICAL_X_MAX) < BOARD_X_MAX;
  }

  // 左のＸがあるか調べてあれば Index で ないなら -1 を返す
  public static int GetLeftIndex(int index, bool all_area) {
    int xcnt = index;
    int xmax = Board.BOARD_LOGICAL_X_MAX;
    // マイエリアのみ
    if (false == all_area) {
      xmax = BOARD_X_MAX;
      if (false == IsLeftIndex(index)) {
        xcnt -= BOARD_X_MAX;
      }
    }
    // With all_area false, the right half is shifted back by 7 so that xcnt % 7 is the column
    // inside that half. Example: 21 (row 1, column 7) gives 0 - 1 < 0, so the result is -1,
    // because column 7 is that half's left edge. With all_area true, 21 % 14 = 7, so 20 is
    // returned.
    if (index < 0 || Mathf.FloorToInt(xcnt % xmax) - 1 < 0) {
      return -1;
    }
    return index - 1;
  }
  
  // 右のＸがあるか調べてあれば Index で ないなら -1 を返す
  public static int GetRightIndex(int index, bool all_area)
  {
    int xcnt = index;
    int xmax = Board.BOARD_LOGICAL_X_MAX;
    // マイエリアのみ
    if (false == all_area) {
      xmax = BOARD_X_MAX;
      if (false == IsLeftIndex(index)) {
        xcnt -= BOARD_X_MAX;
      }
    }
    // Example: 20 (column 6) is the left half's right edge, so it gives -1 with all_area false but
    // 21 with all_area true. 27 (column 13) gives -1 either way.
    if (index < 0 || Mathf.FloorToInt(xcnt % xmax) + 1 >= xmax) {
      return -1;
    }
    return index + 1;
  }
  
  // 上のＸがあるか調べてあれば Index で ないなら -1 を返す
  public static int GetUpIndex(int index) {
    // Row 0 (indices 0–13) has nothing above it.
    if (index < 0 || (index - Board.BOARD_LOGICAL_X_MAX) < 0) {
      return -1;
    }
    return index - Board.BOARD_LOGICAL_X_MAX;
  }

  // 下のＸがあるか調べてあれば Index で ないなら -1 を返す
  public static int GetDownIndex(int index) {
    // The last row, indices 182–195, has nothing below it.
    if (index < 0 || (index + Board.BOARD_LOGICAL_X_MAX) >= BOARD_ARRAY_MAX) {
      return -1;
    }
    return index + Board.BOARD_LOGICAL_X_MAX;
  }
}
