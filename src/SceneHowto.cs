/*
 * How-to-play screen. Init builds the layout with two page objects and shows only page 0, moves
 * the credit text, and hides the footer. It places a footer-colored band behind the credit text
 * and adds a scaled "push" indicator on a cream base inside page 1. Once all fades have finished
 * in Main mode, the cancel input or 10 s of display returns to Title with a cancel sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class SceneHowto : SceneBase
{
	private LayoutReproduction m_Base;
	private int now_page = 0;
	private const int max_page = 2;
	private GameObject[] page_obj;
	private float disp_timer = 0.0f;
	private const float disp_timer_max = 10.0f;

	private GameObject apm_base = null;
	private GameObject apm_img = null;

	public SceneHowto()
	{
		m_UseBankList = new GameDefine.eBank[]
		{
			GameDefine.eBank.Option,
			GameDefine.eBank.GameUI,
			GameDefine.eBank.Str_JP,
			GameDefine.eBank.Howto,
			GameDefine.eBank.ApmGame
		};

		m_UseBgmList = new string[]
		{
			eBgm.B_Title.ToString()
		};
	}

	public override void Init()
	{
		m_Base = LayoutReproduction.Create(Vector2.zero, "layout_playing", CanvasMgr.eDispSort.UI, null);


		page_obj = new GameObject[max_page];
		page_obj[0] = m_Base.GetObjectByName("page_1").gameObject;
		page_obj[1] = m_Base.GetObjectByName("page_2").gameObject;

		// now_page is 0 here, so only page_1 is visible.
		SetPage(now_page);

		// クレジット表示の座標指定
		Apm3Module.Instance.SetCreditTextPos(new Vector2(0, -455));

		// フッターを非表示
		m_Base.GetObjectByName("footerGroup").gameObject.SetActive(false);

		// クレジット付近の配置を明確にするためのマスク画像を配置
		GameObject mask_object = new GameObject("mask_image");
		mask_object.transform.SetParent(m_Base.transform, false);

		Image mask_image = mask_object.AddComponent<Image>();
		mask_image.color = new Color(251f / 255f, 250f / 255f, 249f / 255f);	// Footer 色
		mask_image.rectTransform.sizeDelta = new Vector2(1920, 100);                     //大きさ
		// The 100 px tall band centered at y -480 covers y -530 to -430, which includes the credit
		// text placed at y -455.
		mask_image.rectTransform.anchoredPosition = new Vector2(0f, -480);// 位置
		
		// アペンド3 indicetor画像 配置
		
		//  アペンド3 indicatorのねずみ色部分を生成
		GameObject apm_push_base_go = new GameObject("apm_push_base_go");
		// Parenting the indicator to page_1 makes it show and hide with that page.
		apm_push_base_go.transform.SetParent( 
			page_obj[0].transform
			, false
		);
		
		UnityEngine.UI.Image apm_push_base_img
			= apm_push_base_go.AddComponent<UnityEngine.UI.Image>();
		
		apm_push_base_img.rectTransform.sizeDelta = new Vector2(102, 34);
		apm_push_base_img.rectTransform.anchoredPosition = new Vector2(387, -264);
		apm_push_base_img.color = new Color(255f/ 255f, 253f/ 255f, 248f/ 255f); //クリーム色
		
		apm_base = apm_push_base_go;
		
		// Pushマーク画像を生成
		GameObject apm_puch_img_go = new GameObject("apm_push_img_go");
		apm_puch_img_go.transform.SetParent( 
			apm_push_base_go.transform
			, false
		);
		
		UnityEngine.UI.Image apm_push_img
			= apm_puch_img_go.AddComponent<UnityEngine.UI.Image>();
		
		apm_push_img.sprite = SpriteBankMgr.Instance.GetSprite("apm_push");
		apm_push_img.SetNativeSize();
		// The sprite keeps its native size but is drawn at 70%, inside the 102x34 base.
		apm_push_img.rectTransform.localScale = new Vector3(0.7f, 0.7f, 1f);
		
		apm_img = apm_push_base_go;
	}
	
	void OnDestroy()
	{
		GameObject.Destroy(apm_base);
		GameObject.Destroy(apm_img);

		GameObject.Destroy(m_Base.gameObject);
		m_Base = null;
	}

	public override void UpdateExec()
	{
		if (!GameMgr.Instance.IsAllFadeFinish() || GameMgr.Instance.Mode != GameMgr.eMode.Main)
		{
			return;
		}

		// The 10 s limit counts only frames past the fade and mode checks above, so time spent
		// fading does not count.
		disp_timer += Time.deltaTime;

		// 単純にキャンセルボタンでTitleシーンに戻す動作
		if (TorretroPad.IsApm3RankingCancel(PadMgr.Instance.GetPad(0)) || disp_timer > disp_timer_max)
		{
			GameMgr.Instance.ChangeScene(GameDefine.eScene.Title, GameMgr.eFade.ImageFade);
			SoundMgr.Instance.PlaySE("se_all", "Ui_Cancel", false, 0.0f, false);
		}
	}

	private void SetPage(int page)
	{
		// Only the matching index is shown; a page outside 0 to 1 hides every page.
		for (int i = 0; i < page_obj.Length; i++)
		{
			page_obj[i].SetActive(page == i);
		}
	}
}
