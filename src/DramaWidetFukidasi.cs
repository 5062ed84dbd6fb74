/*
 * Speech-bubble widget. InitData sets the text, an optional bubble sprite and the name plate, and
 * SetMesText updates the text as it is revealed. SetEnd(true) makes Update blink the end mark
 * every 0.7 seconds until SetEnd(false) is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class DramaWidetFukidasi : MonoBehaviour
{
	private static readonly float END_IMG_FLASH_TIME = 0.7f;
	[SerializeField]
	[Tooltip("こっちは使わないかデバッグ用")]
	Text nameText;
	[SerializeField]
	Image nameImage;
	[SerializeField]
	Text mesText;
	[SerializeField]
	Image end_img;
	[SerializeField]
	private Image fukidasi_img;
	[SerializeField]
	private CanvasGroup cgroup;

	public CanvasGroup CGroup
	{
		get
		{
			return this.cgroup;
		}
	}

	private bool is_end = false;

	public void InitData(Sprite img, string name_idx, string mes)
	{
		nameText.text = "";
		mesText.text = mes;

		// When a sprite is given, the Image on this GameObject takes it and is resized to the
		// sprite's rect.
		if (img != null)
		{
			this.fukidasi_img = this.gameObject.GetComponent<Image>();

			this.fukidasi_img.sprite = img;
			this.fukidasi_img.rectTransform.sizeDelta = new Vector2(img.rect.width, img.rect.height);
		}
		// For name_idx "3" this looks up the sprite "adv_name_3".
		string chara_name = "adv_name_" + name_idx;
		nameImage.sprite = SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite(chara_name);
		nameImage.SetNativeSize();
		end_img.sprite = SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite("adv_osu");
		end_img.SetNativeSize();

		end_img.enabled = false;
		is_end = false;
	}

	public void SetMesText(string s)
	{
		mesText.text = s;
	}
	public void SetEnd(bool b)
	{
		is_end = b;
		end_img.enabled = b;
	}
	/// <summary>
	/// Toggles the mark's GameObject, apart from the enabled flag that SetEnd and the blinking
	/// change.
	/// </summary>
	public void EndMarkVisible(bool b)
	{
		end_img.gameObject.SetActive(b);
	}

	float timer = 0f;
	public void SetAlpha(float a)
	{
		cgroup.alpha = a;
	}

	public void Update()
	{
		if (is_end)
		{
			timer += Time.deltaTime;
			if (timer > END_IMG_FLASH_TIME)
			{
				timer = 0f;
				end_img.enabled = !end_img.enabled;
			}
		}
	}
}
