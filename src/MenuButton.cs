/*
 * Animates a menu button built from a background image and overlay images: Init or one of the
 * InitForChiled helpers collects the parts by child path and stops the overlays catching raycasts,
 * SetState shows the select or decide overlay and recolours the text shadow, and PlayDecide runs a
 * short press bounce whose end callers poll with IsDecideEnd. IsTouchHit reads the LayoutButton
 * found on the background image. The two shadow colours are static and parsed on first use for all
 * buttons.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MenuButton : MonoBehaviour
{
	public enum eState
	{
		UnSelect,
		OnSelect,
		Decide
	}

	private Image btn_img;

	private Image select_img;

	private Image decide_img;

	private Image text_shadow_img;

	private Image text_img;

	private Text text_text;

	private eState state;

	/// <summary>
	/// Set by InitColor so the two colours are parsed only once across all instances.
	/// </summary>
	private static bool init_color;

	private static Color unselect_color;

	private static Color onselect_color;

	private Sequence anime_seq;

	private LayoutButton btn;

	private CanvasGroup _cgroup;

	public LayoutButton Button => btn;

	private static void InitColor()
	{
		if (!init_color)
		{
			ColorUtility.TryParseHtmlString("#ba926e", out unselect_color);
			ColorUtility.TryParseHtmlString("#f46773", out onselect_color);
			init_color = true;
		}
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void AddCGroup()
	{
		// Optional; until this is called the alpha setter does nothing and the getter reports
		// fully opaque (1).
		_cgroup = base.gameObject.AddComponent<CanvasGroup>();
	}

	public void SetCGroupAlpha(float a)
	{
		if (_cgroup != null)
		{
			_cgroup.alpha = a;
		}
	}

	public float GetCGroupAlpha()
	{
		if (_cgroup != null)
		{
			return _cgroup.alpha;
		}
		return 1f;
	}

	public void InitForChiled(string bg, string select, string decide, string txtsh, string txt)
	{
		Image bg2 = base.transform.Find(bg).GetComponent<Image>();
		Image select2 = base.transform.Find(select).GetComponent<Image>();
		Image decide2 = base.transform.Find(decide).GetComponent<Image>();
		Image txtsh2 = base.transform.Find(txtsh).GetComponent<Image>();
		Image txt2 = base.transform.Find(txt).GetComponent<Image>();
		Init(bg2, select2, decide2, txtsh2, txt2, null);
	}

	public void InitForChiledByTextMode(string bg, string select, string decide, string txt)
	{
		Image bg2 = base.transform.Find(bg).GetComponent<Image>();
		Image select2 = base.transform.Find(select).GetComponent<Image>();
		Image decide2 = base.transform.Find(decide).GetComponent<Image>();
		Text texttext = base.transform.Find(txt).GetComponent<Text>();
		// Text mode passes no shadow or image text, so the shadow colour is never applied to such
		// buttons.
		Init(bg2, select2, decide2, null, null, texttext);
	}

	public void Init(Image bg, Image select, Image decide, Image txtsh, Image txt, Text texttext)
	{
		btn_img = bg;
		select_img = select;
		decide_img = decide;
		text_shadow_img = txtsh;
		text_img = txt;
		text_text = texttext;
		// Button and IsTouchHit depend on a LayoutButton on the background object.
		btn = btn_img.GetComponent<LayoutButton>();
		// Overlays stop catching raycasts so touches reach the button beneath them.
		select_img.raycastTarget = false;
		decide_img.raycastTarget = false;
		if (text_shadow_img != null)
		{
			text_shadow_img.raycastTarget = false;
		}
		if (text_img != null)
		{
			text_img.raycastTarget = false;
		}
		if (text_text != null)
		{
			text_text.raycastTarget = false;
		}
	}

	public void SetState(eState st)
	{
		// Each call first resets scale and text offsets, undoing any leftover decide bounce or
		// select dip.
		base.transform.localScale = Vector3.one;
		select_img.enabled = st == eState.OnSelect;
		decide_img.enabled = st == eState.Decide;
		decide_img.color = Color.white;
		InitColor();
		if (text_shadow_img != null)
		{
			text_shadow_img.color = ((st == eState.UnSelect) ? unselect_color : onselect_color);
		}
		if (text_shadow_img != null)
		{
			text_shadow_img.rectTransform.anchoredPosition = Vector2.zero;
		}
		if (text_img != null)
		{
			text_img.rectTransform.anchoredPosition = Vector2.zero;
		}
		if (text_text != null)
		{
			text_text.rectTransform.anchoredPosition = Vector2.zero;
		}
		if (st != eState.OnSelect)
		{
			return;
		}
		// A relative move of -3 played twice with Yoyo: down 3 units over 0.05 s and back up over
		// 0.05 s.
		float move_y = -3f;
		float duration = 0.05f;
		if (text_shadow_img != null)
		{
			text_shadow_img.transform.DOLocalMoveY(move_y, duration).SetRelative().SetLoops(2, LoopType.Yoyo);
		}
		if (text_img != null)
		{
			text_img.transform.DOLocalMoveY(move_y, duration).SetRelative().SetLoops(2, LoopType.Yoyo);
		}
		if (text_text != null)
		{
			text_text.transform.DOLocalMoveY(move_y, duration).SetRelative().SetLoops(2, LoopType.Yoyo);
		}
	}

	public void PlayDecide()
	{
		if (anime_seq != null && anime_seq.IsPlaying())
		{
			anime_seq.Kill();
			anime_seq = null;
		}
		anime_seq = DOTween.Sequence();
		// Total 0.3 s: 0.05 s pause, shrink to 0.94 over 0.1 s, back to 1 over 0.1 s, 0.05 s
		// pause.
		anime_seq.AppendInterval(0.05f);
		anime_seq.Append(base.transform.DOScale(0.94f, 0.1f));
		anime_seq.Append(base.transform.DOScale(1f, 0.1f));
		anime_seq.AppendInterval(0.05f);
		anime_seq.Play();
	}

	public bool IsDecideEnd()
	{
		// False until PlayDecide has run; a killed or completed sequence counts as ended.
		if (anime_seq == null)
		{
			return false;
		}
		if (!anime_seq.IsActive())
		{
			return true;
		}
		return !anime_seq.IsPlaying();
	}

	public bool IsTouchHit()
	{
		if (Button.state == LayoutButton.eState.Up)
		{
			return true;
		}
		return false;
	}
}
