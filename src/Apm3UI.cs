/*
 * Builds a centred UI tree with a large flashing main prompt and a lower-right status line, and
 * fills them with free-play, insert-coin or press-start text from the credit state. Create makes
 * the GameObject and Init builds the two texts once. Each frame, Update refreshes the credit text
 * and then blinks the main text faster when a start is possible. SetMainTextCredit redraws only
 * when the credit count, remaining coin count or free-play setting has changed, and changing TextMode resets the
 * cached credit so the next frame redraws. Update does nothing until the module instance exists
 * and reports its DLL as valid.
 */
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// APMの基本UIシステム
/// 上部メイン
/// 右下部ステータス表示がデフォルトで表示されてる。
/// </summary>
public class Apm3UI : MonoBehaviour
{
    [SerializeField, Custom.Disable]
    private eTitleMode text_mode = eTitleMode.Advertise;
	public eTitleMode TextMode
	{
		set
		{
			if (value != this.text_mode)
			{
				// The 9999 sentinel makes the next SetMainTextCredit see a changed credit and
				// rebuild the text for the new mode.
				this.last_credit = 9999u;
			}
			this.text_mode = value;
		}
		get{ return this.text_mode; }
	}

	public enum eTitleMode
	{
		Advertise,
		PlayGame,
	}

	/// <summary>
	/// UITreeのメインテキスト
	/// </summary>
	protected Text _main_text;
	/// <summary>
	/// 右下ステータステキスト
	/// </summary>
	protected Text _right_down_text;
	/// <summary>
	/// tree座標
	/// </summary>
	protected RectTransform _rectTransform;

	private const string CAN_START_MES = "PRESS START BUTTON";

	/// <summary>
	/// Seconds accumulated across frames and never reset; only its parity after scaling drives the
	/// blink.
	/// </summary>
	private float _timer;
	private bool can_play;
	/// <summary>
	/// Both start at 9999 so the first SetMainTextCredit call always redraws.
	/// </summary>
	private uint last_credit = 9999u;
	private uint remain_credit = 9999u;
	private bool last_fp;

	private const float insert_flash_rate	= 10.0f;
	private const float canplay_flash_rte	= 5.5f;
	private bool		last_active			= true;

	void Start ()
	{
		
	}

	void Update ()
	{
		if( ! Apm3Module.IsValidInstance || ( ! Apm3Module.Instance.ApmDllValid() ) ){
			return;
		}

		//クレジット設定
		SetMainTextCredit ();
		float tm;
		//ボタン押せるとき
		if (can_play) {
			//クレジット数に応じて
			_timer += Time.deltaTime;
			// With a start possible, visibility flips every 0.55 s: at 1.2 s, 1.2 / 5.5 * 10 =
			// 2.18, floor 2 is even, so the text shows.
			tm = _timer / canplay_flash_rte;
			//0-1で一秒周期で表示点灯
			_main_text.enabled = (Mathf.FloorToInt(tm * insert_flash_rate) % 2) == 0;
		} else {
			//クレジット数に応じて
			_timer += Time.deltaTime;
			// Otherwise the division and multiplication by 10 cancel, so visibility flips each
			// whole second: at 1.2 s, floor is 1, odd, so the text is hidden.
			tm = _timer / insert_flash_rate;
			//0-1で一秒周期で表示点灯
			_main_text.enabled = (Mathf.FloorToInt(tm * insert_flash_rate) % 2) == 0;

		}
	}

	/// <summary>
	/// Creates the GameObject, attaches this component and builds its texts under the given parent
	/// in one call.
	/// </summary>
	public static Apm3UI Create( Transform parent )
	{
		Apm3UI ui_tree = new GameObject ("Apm3UI").AddComponent<Apm3UI> ();
		ui_tree.Init (parent);
		return ui_tree;
	}



	/// <summary>
	/// オーディションメニューのテキストを作成
	/// </summary>
	/// <returns>The text.</returns>
	/// <param name="name">Name.</param>
	/// <param name="ap">Ap.</param>
	/// <param name="tr">Tr.</param>
	Text CreatText( string name , Vector2 ap , Transform tr )
	{
		// Builds a child Text with an outline, zero rect size and overflow wrapping, so the text
		// is drawn around its anchor without clipping, using a font loaded from Resources.
		GameObject text = new GameObject( name );

		//カメラ切り替わり時にオーディションメニューにアウトライン設定
		Outline ol = text.AddComponent<Outline>();


		text.transform.SetParent( tr , false );
		Text t = text.AddComponent<Text>();
		t.rectTransform.sizeDelta = Vector2.zero;
		t.raycastTarget = false;
		t.rectTransform.anchoredPosition = ap;
		t.fontSize = 36;
		t.horizontalOverflow = HorizontalWrapMode.Overflow;
		t.verticalOverflow = VerticalWrapMode.Overflow;
		t.font = Resources.Load( "mplus-2c-bold" ) as Font;
		t.color = Color.white;
		return t;
	}

	/// <summary>
	/// Guarded by _main_text so a second call does not reparent or build duplicate texts.
	/// </summary>
	public void Init( Transform parent )
	{
		//二度Instanceを生成しないようにする
		if (_main_text == null) {
			this.transform.SetParent (parent , false);

			// Adding a RectTransform to a new plain GameObject replaces its Transform, so the tree
			// can be laid out by anchors on a canvas.
			_rectTransform = gameObject.AddComponent<RectTransform> ();
			_rectTransform.anchorMin = new Vector2( 0.5f , 0.5f );
			_rectTransform.anchorMax = new Vector2( 0.5f , 0.5f);
			_rectTransform.sizeDelta = new Vector2( 0, 0 );
			_rectTransform.pivot = new Vector2 ( 0.5f	,0.5f );

			_rectTransform.anchoredPosition = Vector2.zero;

			//テキストの作成
			_main_text = CreatText( "apm3_main_text", Vector2.zero, this.transform );
			_main_text.fontSize = 64;
			_main_text.gameObject.AddComponent< Outline >();
			_main_text.alignment = TextAnchor.MiddleCenter;

			_main_text.text = "main_text";
			_main_text.lineSpacing = 0.7f;

			_right_down_text = CreatText( "apm3_rd_text", Vector2.zero, this.transform );
			_right_down_text.alignment = TextAnchor.LowerRight;
			// 960 and -540 are half of a 1920x1080 layout, so this places the status text 98% of
			// the way from centre to the bottom-right corner, at (940.8, -529.2).
			_right_down_text.rectTransform.anchoredPosition = new Vector2( 960f * 0.98f, -540 * 0.98f );
			_right_down_text.text = "right_down_text";

			SetMainTextCredit ();
		}

	}

	public void SetMainTextPos( Vector2 pos )
	{
		if (_main_text != null)
			_main_text.rectTransform.anchoredPosition = pos;
	}
	
	/// <summary>
	/// Works as a pair: a call with last_value false records whether the text was active before
	/// applying v; a later call with last_value true and v true only re-shows it if it was active
	/// at that earlier point.
	/// </summary>
	public void SetMainTextVisible( bool v , bool last_value )
	{
		if (_main_text != null) {
			if (last_value && (v != false)) {
				if (!last_active) {
					v = false;
				}
			} else {
				last_active = _main_text.gameObject.activeSelf;
			}
			_main_text.gameObject.SetActive (v);
		}
	}
	
	/// <summary>
	/// クレジットのテキストを表示
	/// </summary>
	public void SetMainTextCredit()
	{
		//フリープレイ
		bool fp	= Apm3Module.Instance.IsFreePlay();
		// Credit comes from the module, while remaining coins toward the next credit come straight
		// from the DLL.
		uint credit  = Apm3Module.Instance.GetCredit();
		uint rem_cr = ApmDll.Credit.GetRemain();

		// Skips the rebuild unless one of the two counts or the free-play setting differs from the last drawn values.
		if ((last_credit == credit)
		 && (remain_credit == rem_cr)
		 && (last_fp == fp)) {
			return;
		}
		last_fp = fp;
		//クレジット表示を更新したよ
		if (last_credit != credit) {
			last_credit = credit;
		}

		if (remain_credit != rem_cr) {
			remain_credit = rem_cr;
		}

		// Free play always allows a start and overrides the text mode.
		if( fp ){
			_main_text.text = "FREE PLAY" + "\n" + CAN_START_MES;
			_right_down_text.text = "FREE PLAY";
			can_play = true;
		}else{
			//TEXTモード表示タイプによって
			//広告表示モードなら問答無用にプレスタート
			if (text_mode == eTitleMode.Advertise) {
				_main_text.text = CAN_START_MES;
				can_play = false;
				_main_text.enabled = true;
			}
			//コインを入れてもらわないと始められないモード
			else{
				//クレジットが０なら
				if (credit == 0) {
					//クレジットの表示タイプによって
					if (ApmDll.Credit.GetCoinToCredit () > 1 ) {
						//残り一枚入れると１０円だね
						if (ApmDll.Credit.GetRemain () >= 1) {
							_main_text.text = "INSERT MORE COIN(S)";
						} else {
							_main_text.text = "INSERT COIN(S)";
						}
					} else {
						//クレジットタイプが１枚コインで１ドル的な仕様
						_main_text.text = "INSERT COIN(S)";
					}
					can_play = false;
					_main_text.enabled = true;

				} else {
					//ゲームがプレイできるよ
					_main_text.text = CAN_START_MES;

					// The prompt switches to the faster blink when the game cost is covered for 2
					// or for 1.
					if ( Apm3Module.Instance.IsGameCostEnough( 2 ) ) {
						can_play = true;
					} else if ( Apm3Module.Instance.IsGameCostEnough( 1 ) ) {
						can_play = true;
					} else {
						can_play = false;
					}
				}
			
			}
			// The status line shows the DLL's credit string only outside free play; free play sets
			// its own text above.
			_right_down_text.text = "CREDIT (S) " + ApmDll.Credit.GetCreditToString();
		}
    }
}
