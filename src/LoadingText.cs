/*
 * Drives a full-screen loading transition: SetFadeOut or SetFadeIN only records a request, and
 * UpdateExec, called each frame, turns it into a DOTween sequence that scales three stacked wipe
 * images and fades the loading text and its side animation. The state field links both halves,
 * moving from a Need value to a Now value and then to an End value set in the sequence's
 * completion callback, which isFadeEnd reports. One instance is kept in a static field.
 */
using Custom;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LoadingText : DefaultUIBase
{
	/// <summary>
	/// Need values wait for UpdateExec, Now values mean a sequence is running, and End values are
	/// set only when that sequence completes.
	/// </summary>
	public enum eState
	{
		None,
		NeedFadeIn,
		FadeInNow,
		FadeInEnd,
		NeedFadeOut,
		FadeOutNow,
		FadeOutEnd
	}

	private static LoadingText s_Instance;

	[SerializeField]
	[Disable]
	protected eState state;

	public Sprite[] _load_side_anime;

	protected Image _loading_text_img;

	protected Image _lower_img;

	protected Image _load_side_anime_img;

	protected Image[] _switchin_images;

	protected CanvasGroup _switchin_cgroup;

	[SerializeField]
	[Disable]
	protected Sequence fade_seq;

	protected float fade_time;

	protected int anime_frame_idx;

	protected float anime_frame_wait_time;

	protected const float FRAME_TIME = 0.06666667f;

	public static LoadingText Instance => s_Instance;

	public static bool isFadeEnd
	{
		get
		{
			if (s_Instance == null)
			{
				return false;
			}
			// None counts as finished so callers do not wait when no fade was requested; with no
			// instance the answer is false.
			return s_Instance.state == eState.FadeOutEnd || s_Instance.state == eState.FadeInEnd || s_Instance.state == eState.None;
		}
	}

	public override CanvasMgr.eDispSort DispZ => CanvasMgr.eDispSort.Fader;

	public override void Init()
	{
		// A second copy destroys itself before looking up children, so s_Instance keeps pointing
		// at the first.
		if (s_Instance != null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		s_Instance = this;
		_loading_text_img = base.transform.Find("loading_img").GetComponent<Image>();
		_lower_img = base.transform.Find("LowerImage").GetComponent<Image>();
		_load_side_anime_img = base.transform.Find("loading_img/SideImage").GetComponent<Image>();
		_switchin_images = new Image[3];
		_switchin_cgroup = base.transform.Find("SwitchinGroup").GetComponent<CanvasGroup>();
		_switchin_images[0] = base.transform.Find("SwitchinGroup/switchin_pink").GetComponent<Image>();
		_switchin_images[1] = base.transform.Find("SwitchinGroup/switchin_white").GetComponent<Image>();
		_switchin_images[2] = base.transform.Find("SwitchinGroup/switchin_black").GetComponent<Image>();
		_lower_img.enabled = false;
		InitDisp(disp: false);
	}

	private void InitDisp(bool disp)
	{
		_loading_text_img.enabled = disp;
		_load_side_anime_img.enabled = disp;
		int scale = (disp ? Board.SWITCHIN_FADEIN_SCALE : 0);
		for (int i = 0; i < _switchin_images.Length; i++)
		{
			_switchin_images[i].rectTransform.localScale = new Vector3(scale, scale, scale);
		}
	}

	public override void UpdateExec()
	{
		switch (state)
		{
		// Each Play method moves state on to a Now value, so a request starts its sequence only
		// once.
		case eState.NeedFadeIn:
			PlayFadeIN(fade_time);
			break;
		case eState.NeedFadeOut:
			PlayFadeOut(fade_time);
			break;
		}
		// Advances one sprite per 1/15 s, cycling through the first six entries of
		// _load_side_anime, so that array needs at least six sprites; time past the threshold is
		// dropped on reset.
		anime_frame_wait_time += Time.deltaTime;
		if (anime_frame_wait_time > FRAME_TIME)
		{
			anime_frame_wait_time = 0f;
			anime_frame_idx++;
			_load_side_anime_img.sprite = _load_side_anime[anime_frame_idx % 6];
		}
	}

	public void SetFadeOut(Color Color, float FadeTime, bool isForce = false)
	{
		state = eState.NeedFadeOut;
		fade_time = FadeTime;
	}

	public void SetFadeIN(float FadeTime)
	{
		state = eState.NeedFadeIn;
		fade_time = FadeTime;
	}

	private void PlayFadeOut(float time)
	{
		// A running sequence is killed first so two sequences do not tween the same scales and
		// alphas at once.
		if (fade_seq != null && fade_seq.IsActive() && fade_seq.IsPlaying())
		{
			fade_seq.Kill();
		}
		_switchin_cgroup.transform.localScale = new Vector3(1f, 1f, 1f);
		_switchin_images[0].rectTransform.anchoredPosition = Vector2.zero;
		_switchin_images[1].rectTransform.anchoredPosition = Vector2.zero;
		_switchin_images[2].rectTransform.anchoredPosition = Vector2.zero;
		_loading_text_img.enabled = true;
		_load_side_anime_img.enabled = true;
		state = eState.FadeOutNow;
		fade_seq = DOTween.Sequence();
		// Wipes grow to scale 7 starting at 0, 0.1 and 0.2 s, each over 0.4 s, so the cover ends
		// at 0.6 s; the text fades in from 0.1 to 0.3 s.
		fade_seq.Append(_switchin_images[0].transform.DOScale(Board.SWITCHIN_FADEIN_SCALE, Board.SWITCHIN_FADE_TIME_0).SetEase(Ease.Linear));
		fade_seq.Insert(Board.SWITCHIN_TEXT_ANIME_START_TIME, _loading_text_img.DOFade(1f, Board.SWITCHIN_TEXT_FADE_TIME).SetEase(Ease.Linear));
		fade_seq.Insert(Board.SWITCHIN_TEXT_ANIME_START_TIME, _load_side_anime_img.DOFade(1f, Board.SWITCHIN_TEXT_FADE_TIME).SetEase(Ease.Linear));
		fade_seq.Insert(Board.SWITCHIN_ANIME_START_TIME_1, _switchin_images[1].transform.DOScale(Board.SWITCHIN_FADEIN_SCALE, Board.SWITCHIN_FADE_TIME_1).SetEase(Ease.Linear));
		fade_seq.Insert(Board.SWITCHIN_ANIME_START_TIME_2, _switchin_images[2].transform.DOScale(Board.SWITCHIN_FADEIN_SCALE, Board.SWITCHIN_FADE_TIME_2).SetEase(Ease.Linear));
		fade_seq.OnComplete(delegate
		{
			state = eState.FadeOutEnd;
		});
		fade_seq.Play();
	}

	private void PlayFadeIN(float time)
	{
		if (fade_seq != null && fade_seq.IsActive() && fade_seq.IsPlaying())
		{
			fade_seq.Kill();
		}
		// Flipping the group on both axes mirrors the wipe's direction; the images start fully
		// grown at 7 and at the Board offsets.
		_switchin_cgroup.transform.localScale = new Vector3(-1f, -1f, 1f);
		for (int i = 0; i < 3; i++)
		{
			_switchin_images[i].transform.localScale = new Vector3(Board.SWITCHIN_FADEIN_SCALE, Board.SWITCHIN_FADEIN_SCALE, Board.SWITCHIN_FADEIN_SCALE);
		}
		_switchin_images[0].rectTransform.anchoredPosition = Board.SWITCHIN_FADEIN_POS_0;
		_switchin_images[1].rectTransform.anchoredPosition = Board.SWITCHIN_FADEIN_POS_1;
		_switchin_images[2].rectTransform.anchoredPosition = Board.SWITCHIN_FADEIN_POS_2;
		state = eState.FadeInNow;
		fade_seq = DOTween.Sequence();
		// Shrinks in reverse order, last image first, with the same 0, 0.1 and 0.2 s staggering.
		fade_seq.Append(_switchin_images[2].transform.DOScale(0f, 0.4f).SetEase(Ease.Linear));
		fade_seq.Insert(0.1f, _loading_text_img.DOFade(0f, 0.2f).SetEase(Ease.Linear));
		fade_seq.Insert(0.1f, _load_side_anime_img.DOFade(0f, 0.2f).SetEase(Ease.Linear));
		fade_seq.Insert(0.1f, _switchin_images[1].transform.DOScale(0f, 0.4f).SetEase(Ease.Linear));
		fade_seq.Insert(0.2f, _switchin_images[0].transform.DOScale(0f, 0.4f).SetEase(Ease.Linear));
		fade_seq.OnComplete(delegate
		{
			// The loading images are disabled only after their fade to zero alpha has finished.
			_load_side_anime_img.enabled = false;
			_loading_text_img.enabled = false;
			state = eState.FadeInEnd;
		});
	}

	public void LoadingImgVisible(bool b)
	{
		_load_side_anime_img.enabled = b;
		_loading_text_img.enabled = b;
	}
}
