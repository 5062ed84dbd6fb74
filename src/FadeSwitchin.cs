/*
 * Runs a singleton screen-transition effect: three stacked images scale up to 7 in staggered order
 * while a loading picture fades in, then later shrink to 0 from a mirrored layout while the
 * loading picture fades out. Callers request a transition with SetFadeOut or SetFadeIN, which only
 * record the state and time; the next UpdateExec starts the DOTween sequence, and its completion
 * callback sets the end state that isFadeEnd reads. UpdateExec also steps a six-frame side
 * animation at about 15 frames per second. Init must run first, as it finds every child image by
 * path and registers the instance.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

// ============================================================================================ //
// FadeSwitchin.cs :                                                                            //
// 画面遷移時のフェードSwitchin.                                                                //
// ============================================================================================ //
public class FadeSwitchin : DefaultUIBase
{

    public enum eState
    {
        None = 0,
        NeedFadeIn,
        FadeInNow,
        FadeInEnd,
        NeedFadeOut,
        FadeOutNow,
        FadeOutEnd

    };


    /// <summary>
    /// Set by the first Init; any later instance destroys its own GameObject.
    /// </summary>
    private static FadeSwitchin s_Instance;
    public static FadeSwitchin Instance { get { return s_Instance; } }//シングルトン

	//表示優先度
	public override CanvasMgr.eDispSort DispZ{ get{ return CanvasMgr.eDispSort.Fader; } }

	[SerializeField]
	[Custom.Disable]
	protected eState state = eState.None;

	// ---------------------------------------------------------------------------- //
	// 変数                                                                         //
	// ---------------------------------------------------------------------------- //

	// 画像
	public Sprite[] _load_side_anime;
	
	protected Image _loading_text_img;//ローディング画像
	protected Image _lower_img;//下画面広告用イメージ
	protected Image _load_side_anime_img;//Xのボタンのアニメーション画像


	//Switchin用の 画像やオブジェ
	protected Image[] _switchin_images;
	protected CanvasGroup _switchin_cgroup;

	//フェード用
	[SerializeField]
	[Custom.Disable]
	protected Sequence fade_seq;
	
	protected float fade_time;//フェード用時間
	

  
	/// <summary>
	/// True when idle or after either fade has finished; false while a request is pending or a
	/// sequence plays, and false when no instance exists.
	/// </summary>
	public static bool isFadeEnd{ 
		get
		{
						
			if(s_Instance == null )
			{
				return false;
			}
			
			return s_Instance.state == eState.FadeOutEnd ||
			s_Instance.state == eState.FadeInEnd ||
			s_Instance.state == eState.None;
		}
	}
    

	protected int anime_frame_idx = 0;
	protected float anime_frame_wait_time = 0.0f;
	protected const float FRAME_TIME = (1.0f/15.0f);


	public override void Init()
	{

		//シングルトン
		if (s_Instance != null)
		{
			Destroy (gameObject);
			return;
		}
		
		s_Instance = this;
		
		
		
		// 画像読み込み
		this._loading_text_img = this.transform.Find("loading_img").GetComponent<Image>();
		_lower_img = this.transform.Find("LowerImage").GetComponent<Image>();
		
		// アニメーション系
		_load_side_anime_img = this.transform.Find ("loading_img/SideImage").GetComponent<Image>();
		
		
		//Switchin
		this._switchin_images = new Image[ 3 ];
		this._switchin_cgroup = this.transform.Find("SwitchinGroup").GetComponent<CanvasGroup>();
		// Index order matters: fade-out grows pink, white, black starting at 0, 0.1 and 0.2 s.
		this._switchin_images[ 0 ] = this.transform.Find("SwitchinGroup/switchin_pink").GetComponent<Image>();
		this._switchin_images[ 1 ] = this.transform.Find("SwitchinGroup/switchin_white").GetComponent<Image>();
		this._switchin_images[ 2 ] = this.transform.Find("SwitchinGroup/switchin_black").GetComponent<Image>();

		this._lower_img.enabled = false;	
		
		InitDisp(false);
	}
	
	private void InitDisp(bool disp){
		
		this._loading_text_img.enabled = disp;
		this._load_side_anime_img.enabled = disp;
		
		// Scale 7 matches the end size of the fade-out tweens and 0 the end of the fade-in, so
		// InitDisp(false) starts in the revealed look.
		int scale = disp?7:0;
		
		for (int i = 0; i < this._switchin_images.Length; i++)
		{
			this._switchin_images[ i ].rectTransform.localScale = new Vector3( scale, scale, scale );
		}
		
		
	}
	

	// ---------------------------------------------------------------------------- //
	// 更新                                                                         //
	// ---------------------------------------------------------------------------- //
	public override void UpdateExec()
	{
		
		// A pending request is consumed within one frame, since PlayFadeIN and PlayFadeOut
		// immediately move state to a Now state.
		switch (state)
		{
		case eState.NeedFadeIn:
			this.PlayFadeIN(fade_time);
			break;
			
		case eState.NeedFadeOut:
			this.PlayFadeOut(fade_time);
			break;
		}
		
		
		// アニメーション
		this.anime_frame_wait_time += Time.deltaTime;
		// Each time the accumulated time passes 1/15 s the frame advances by one and leftover time
		// is discarded; the index is taken mod 6, so _load_side_anime needs at least six sprites.
		if (this.anime_frame_wait_time > FadeSwitchin.FRAME_TIME)
		{
			this.anime_frame_wait_time = 0.0f;
			this.anime_frame_idx += 1;
			
			//アニメーションは6枚
			this._load_side_anime_img.sprite = this._load_side_anime[ this.anime_frame_idx % 6 ];
			
		}
		
	}
	
	// ---------------------------------------------------------------------------- //
	// フェードアウト・Switchin開始                                                 //
	// ---------------------------------------------------------------------------- //
	public void SetFadeOut( Color Color, float FadeTime, bool isForce = false )
	{
	
		// Only the time is stored; the fade starts on the next UpdateExec, so a SetFadeIN in the
		// same frame replaces this request.
		state = eState.NeedFadeOut;
		this.fade_time = FadeTime;			
		
	}
	
	// ---------------------------------------------------------------------------- //
	// フェードイン・Switchin終了                                                   //
	// ---------------------------------------------------------------------------- //	
	public void SetFadeIN(float FadeTime)
	{

		state = eState.NeedFadeIn;
		this.fade_time = FadeTime;
		
		
	}
	
	// ---------------------------------------------------------------------------- //
	// フェードアウトしSwitchinする処理                                             //
	// ---------------------------------------------------------------------------- //	
	private void PlayFadeOut(float time)
	{
		
		// An unfinished sequence is killed so two sequences never drive the same images; its
		// OnComplete then does not run.
		if(this.fade_seq != null && this.fade_seq.IsActive() && this.fade_seq.IsPlaying())
		{
			fade_seq.Kill();
		}
		
		// Fade-in flips the group on both axes, so the normal scale is restored here.
		_switchin_cgroup.transform.localScale = new Vector3( 1f, 1f, 1f );
		
		
		
		// Fade-in moves the images to Board's offsets, so they are returned to their anchors.
		this._switchin_images[ 0 ].rectTransform.anchoredPosition = Vector2.zero;
		this._switchin_images[ 1 ].rectTransform.anchoredPosition = Vector2.zero;
		this._switchin_images[ 2 ].rectTransform.anchoredPosition = Vector2.zero;
		
		this._loading_text_img.enabled = true;
		this._load_side_anime_img.enabled = true;

		
		
		state = eState.FadeOutNow;
		
		
		
		fade_seq = DOTween.Sequence();
		// Timeline: pink grows 0–0.4 s, loading images fade in 0.1–0.3 s, white grows 0.1–0.5 s,
		// black 0.2–0.6 s, so FadeOutEnd arrives after 0.6 s.
		fade_seq.Append(this._switchin_images[0].transform.DOScale( Board.SWITCHIN_FADEIN_SCALE, Board.SWITCHIN_FADE_TIME_0 ).SetEase(Ease.InSine));
			
		fade_seq.Insert(Board.SWITCHIN_TEXT_ANIME_START_TIME, this._loading_text_img.DOFade(1.0f, Board.SWITCHIN_TEXT_FADE_TIME).SetEase(Ease.InSine));
		fade_seq.Insert(Board.SWITCHIN_TEXT_ANIME_START_TIME, this._load_side_anime_img.DOFade(1.0f, Board.SWITCHIN_TEXT_FADE_TIME).SetEase(Ease.InSine));
		fade_seq.Insert(Board.SWITCHIN_ANIME_START_TIME_1, this._switchin_images[1].transform.DOScale( Board.SWITCHIN_FADEIN_SCALE, Board.SWITCHIN_FADE_TIME_1 ).SetEase(Ease.InSine));


		fade_seq.Insert(Board.SWITCHIN_ANIME_START_TIME_2, this._switchin_images[2].transform.DOScale( Board.SWITCHIN_FADEIN_SCALE, Board.SWITCHIN_FADE_TIME_2 ).SetEase(Ease.InSine));
		

		fade_seq.OnComplete( () => {
			state = eState.FadeOutEnd;
		});
		
		fade_seq.Play();
		
	}



	
	
	// ---------------------------------------------------------------------------- //
	// 最もフェードインする処理                                                     //
	// ---------------------------------------------------------------------------- //	
	private void PlayFadeIN(float time)
	{


		if(this.fade_seq != null && this.fade_seq.IsActive() && this.fade_seq.IsPlaying())
		{
			fade_seq.Kill();
		}

		_switchin_cgroup.transform.localScale = new Vector3( -1f, -1f, 1f );

		
		for(int i = 0; i < 3 ; i++)
		{
			// Images start at full size, so the shrink is visible even if no fade-out ran before.
			_switchin_images[i].transform.localScale = new Vector3( Board.SWITCHIN_FADEIN_SCALE, Board.SWITCHIN_FADEIN_SCALE, Board.SWITCHIN_FADEIN_SCALE );
		}

		
		this._switchin_images[ 0 ].rectTransform.anchoredPosition = Board.SWITCHIN_FADEIN_POS_0;
		this._switchin_images[ 1 ].rectTransform.anchoredPosition = Board.SWITCHIN_FADEIN_POS_1;
		this._switchin_images[ 2 ].rectTransform.anchoredPosition = Board.SWITCHIN_FADEIN_POS_2;
		
		// Everything is pushed back 0.2 s: black shrinks 0.2–0.6 s, loading images fade out
		// 0.3–0.5 s, white shrinks 0.3–0.7 s, pink 0.4–0.8 s, so FadeInEnd arrives after 0.8 s.
		float delay_time = 0.2f;
		
		state = eState.FadeInNow;
		
		
		
		fade_seq = DOTween.Sequence();
		fade_seq.PrependInterval(delay_time);
		
		fade_seq.Append( this._switchin_images[2].transform.DOScale( 0f, 0.40f ).SetEase(Ease.InSine) );
		fade_seq.Insert( 0.1f + delay_time, this._loading_text_img.DOFade(0.0f, 0.2f).SetEase(Ease.InSine));
		fade_seq.Insert( 0.1f + delay_time, this._load_side_anime_img.DOFade(0.0f, 0.2f).SetEase(Ease.InSine));
		fade_seq.Insert( 0.1f + delay_time, this._switchin_images[1].transform.DOScale( 0f, 0.40f ).SetEase(Ease.InSine) );

		fade_seq.Insert( 0.2f + delay_time, this._switchin_images[0].transform.DOScale( 0f, 0.40f ).SetEase(Ease.InSine) );
		
		
		// The loading images are disabled only after every tween is done and their alpha has
		// reached 0.
		fade_seq.OnComplete( () => {
			
			this._load_side_anime_img.enabled = false;
			this._loading_text_img.enabled = false;
			state = eState.FadeInEnd;
		});
		
	}

}
