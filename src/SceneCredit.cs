/*
 * Credits roll. Init builds the credit layout, makes both staff images transparent with a
 * zero-length fade, adds a dimming overlay, and loads the localized game-over Spine effect
 * asynchronously. m_isInitDone is set only in that load callback, which is why SetInitDone is
 * empty. Once init is done, UpdateExec starts CreditEffect a single time. The coroutine shows each
 * staff image until the next-credit input or 3 s, plays the game-over effect, waits for the
 * end-play request it started, ends play, and changes to back_scene, which the caller sets
 * beforehand.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class SceneCredit : SceneBase
{
	private LayoutReproduction m_Base;
	private const float FIRST_WAIT = 0.5f;

	private UnityEngine.UI.Image[] _credit_img;
	private const float IMAGE_FADE_TIME = 1.0f;
	private const float IMAGE_WAIT = 4.0f;

	Coroutine _effect_coroutine;
	LayoutSpine spine_data;

	UnityEngine.UI.Image gameover_bg_img;
	
	public static GameDefine.eScene back_scene;

	public SceneCredit()
	{
		m_UseBankList = new GameDefine.eBank[]
		{
			GameDefine.eBank.Str_JP
		};
	}

	public override void Init()
	{
		m_Base = LayoutReproduction.Create(Vector2.zero, "layout_credit", CanvasMgr.eDispSort.UI, null);

		_credit_img = new UnityEngine.UI.Image[2];

		_credit_img[0] = m_Base.GetObjectByName("staff_1").image;
		_credit_img[1] = m_Base.GetObjectByName("staff_2").image;

		// A zero-duration fade makes the images transparent at once, so both start invisible.
		_credit_img[0].DOFade(0f, 0f);
		_credit_img[1].DOFade(0f, 0f);

		var dev_obj = new GameObject("gameover_bg_img");
		gameover_bg_img = dev_obj.AddComponent<UnityEngine.UI.Image>();
		gameover_bg_img.raycastTarget = false;
		// A 30% black overlay the size of a 1920x1080 screen dims the credits behind the game-over
		// effect.
		gameover_bg_img.color = new Color(0f, 0f, 0f, 0.3f);
		gameover_bg_img.rectTransform.sizeDelta = new Vector2(1920f, 1080f);
		gameover_bg_img.transform.SetParent(m_Base.gameObject.transform, false);
		gameover_bg_img.gameObject.SetActive(false);

		SpineDataMgr.Instance.Load(SaveDataMgr.Instance.GetLangSpineName("effect_continue"), spine_data => 
		{
			var ls = LayoutSpine.CreateSkeletonGraphic("effect_continue", m_Base.gameObject.transform, spine_data);
			ls.rectTransform.anchoredPosition = Vector2.zero;
			// Poses the skeleton on the first frame of "gameover" so that nothing plays before it
			// is shown.
			ls.SetAnimeFirstFrame("gameover", true);
			ls.gameObject.SetActive(false);
			this.spine_data = ls;
			m_isInitDone = true;
		});
	}

	/// <summary>
	/// Left empty on purpose: the Spine load callback in Init marks initialization as done.
	/// </summary>
	public override void SetInitDone()
	{
	}

	public override void UpdateExec()
	{
		if (!m_isInitDone)
		{
			return;
		}

		// Keeping the coroutine handle means the roll starts only once, even though UpdateExec
		// runs every frame.
		if (_effect_coroutine == null)
		{
			_effect_coroutine = StartCoroutine(CreditEffect());
		}
	}
	
	private IEnumerator CreditEffect()
	{
		// The end-play request is sent at the start and only awaited after the effect, so it runs
		// while the credits play.
		var api_result = Apm3Module.Instance.ABaaSGsEndPlay();

		float wait_time = 0.0f;
		yield return new WaitForSeconds(FIRST_WAIT);

		_credit_img[0].DOFade(1f, IMAGE_FADE_TIME);

		yield return new WaitForSeconds(IMAGE_FADE_TIME);

		while (true) {
			var pad_data = PadMgr.Instance.GetPad(0);
			if (TorretroPad.IsNextCredit(pad_data)) {
				break;
			}
			else if (TorretroPad.IsCancelCredit(pad_data))
			{
				GameMgr.Instance.ChangeScene(back_scene, GameMgr.eFade.ImageFade);
				yield break;
			}

			wait_time += Time.deltaTime;
			// The 3 s limit counts from the end of the fade-in, so each image stays fully visible
			// for at most about 3 s.
			if (wait_time > 3.0f) {
				break;
			}
			yield return null;
		}

		_credit_img[0].DOFade(0f, IMAGE_FADE_TIME);
		yield return new WaitForSeconds(IMAGE_FADE_TIME);

		_credit_img[1].DOFade(1f, IMAGE_FADE_TIME);

		yield return new WaitForSeconds(IMAGE_FADE_TIME);

		wait_time = 0.0f;

		while (true)
		{
			var pad_data = PadMgr.Instance.GetPad(0);
			if (TorretroPad.IsNextCredit(pad_data)) {
				break;
			}
			else if (TorretroPad.IsCancelCredit(pad_data))
			{
				GameMgr.Instance.ChangeScene(back_scene, GameMgr.eFade.ImageFade);
				yield break;
			}

			wait_time += Time.deltaTime;
			if (wait_time > 3.0f) {
				break;
			}
			yield return null;
		}

		gameover_bg_img.gameObject.SetActive(true);
		// The overlay and the effect appear together, and the 2 s wait gives the one-shot
		// animation time to play.
		spine_data.gameObject.SetActive(true);
		spine_data.OneShowtAnimation("gameover");
		yield return new WaitForSeconds(2.0f);

		// Waits for the request started at the beginning before EndPlay, so play ends only after
		// the server call completes.
		yield return Apm3ABaaSGsModule.WaitComplete(api_result);

		Apm3Module.Instance.EndPlay(true);

		GameMgr.Instance.ChangeScene(back_scene, GameMgr.eFade.ImageFade);
		yield return null;
	}
}
