/*
 * Drives one ranking row: Init finds the rank digit images, the character icon and one Text per
 * TextIdx value by child name, and SetData fills them. Init must run before SetData, and
 * OkasiRankingBoard calls it directly on inactive clones. SetUnInvalidFlag has to precede SetData,
 * because SetText reads the flag as it writes each field.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ランキング表示テキスト
/// </summary>
public class RankingListItem : MonoBehaviour
{
	// インデックス番号
	public enum TextIdx
	{
		/// <summary>
		/// The order sets each field's slot in text_data, and each name plus "Text" must match a
		/// child object, for example ComboText; Max only gives the count.
		/// </summary>
		Rank,			// 順位
		Name,			// 名前
		Score,			// 得点
		Time, 			// 時間
		Combo, 			// 最大連鎖
		Eat, 			// 食いアクション回数
		Max,
	}

	private Image	_bg_image;
	/// <summary>
	/// There are three digit slots, so rank numbers up to 999 fit.
	/// </summary>
	private Image[]	_rank_num_img;
	private Image	_chara_icon_img;

	//無効なランカーだと光ってわからなくなるから色暗くして区別つくように
	private bool _uninvalid_flag = false;

	// 記録テキストの実体
	private Text[] text_data;

	void Start()
	{
		Init();
	}

	void Update()
	{
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Init(
	)
	{
		_bg_image = gameObject.GetComponent<Image>();

		// 番号素材add
		_rank_num_img = new Image[3];
		string[] work_str = { "Num100", "Num10", "Num0" };
		for (int i = 0; i < _rank_num_img.Length; i++)
		{
			// If a child is missing, Find returns null and the .gameObject access throws.
			_rank_num_img[i] = gameObject.transform.Find("RankText/" + (work_str[i])).gameObject.GetComponent<Image>();
		}
		_chara_icon_img	= gameObject.transform.Find("CharaIconImg").gameObject.GetComponent<Image>();

		// データ番号を取得
		text_data = new Text[(int)TextIdx.Max];
		for (int i = 0; i < text_data.Length; i++)
		{
			TextIdx t_idx = (TextIdx)i;
			text_data[i] = transform.Find(t_idx.ToString() + "Text").gameObject.GetComponent<Text>();
		}
		// Index 1 is the Name field, which is switched to the built-in Arial font in normal style.
		text_data[(int)TextIdx.Name].font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
		text_data[(int)TextIdx.Name].fontStyle = FontStyle.Normal;
	}

	// ベース表示・非表示
	public void SetVisible(bool b)
	{
		gameObject.SetActive(b);
	}

	//無効なデータならテキストグレーアウト表示
	public void SetUnInvalidFlag(bool b)
	{
		_uninvalid_flag = b;	
	}
	// データセット
	public void SetData(
		Sprite rank_bg_sprite,
		uint rank,
		string name,
		int score,
		string str_time,
		int combo,
		int eat = -1,
		int use_chara = -1
	)
	{
		_bg_image.sprite = rank_bg_sprite;

		//順位数の設定
		SetRankNumImage(rank);

		// The rank text is cleared because digit images and the background sprite show the rank
		// instead.
		SetText(TextIdx.Rank, "");
		SetText(TextIdx.Name, name);
		SetText(TextIdx.Score, string.Format("{0}", score));
		SetText(TextIdx.Time, str_time ?? "");
		SetText(TextIdx.Combo, string.Format("{0}", combo));
		SetText(TextIdx.Eat, string.Format("{0}", eat));

		{
			// The Eat text is always hidden. The icon stays hidden unless use_chara is above -1,
			// and when it shows it takes the combo text's place.
			text_data[(int)TextIdx.Eat].enabled = false;
			_chara_icon_img.enabled 			= false;

			if(use_chara > -1) {
				if(use_chara == 0) {
					//0が使用キャラ無しの場合があるので、0ならキャラ1を使用しておく
					use_chara = 1;
				}
				_chara_icon_img.sprite = 
					SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite(
					string.Format("charaselect_icon_{0}", use_chara)
				);
				_chara_icon_img.enabled = true;
				text_data[(int)TextIdx.Combo].enabled = false;
			}
		}
	}


	// 文字列表示
	private void SetText(TextIdx idx, string mes)
	{
		text_data[(int)idx].enabled = !string.IsNullOrEmpty(mes);

		// The name is never greyed; other fields are wrapped in a dark rich-text colour tag.
		if (_uninvalid_flag && idx != TextIdx.Name)
		{
			text_data[(int)idx].text = "<color=#333333>" + mes + "</color>";
		}
		else
		{
			text_data[(int)idx].text = mes ?? "";
		}
		
	}

	// 文字列表示
	private void SetTextActive(TextIdx idx, bool b)
	{
		text_data[(int)idx].gameObject.SetActive(b);
	}

	// 順位数の設定
	private void SetRankNumImage(uint rank_num)
	{
		// Digits fill the slots from the left. For example, rank 42 puts 4 in the Num100 image and
		// 2 in the Num10 image and leaves Num0 hidden. A rank above 999 has more digits than slots
		// and would overrun the array.
		string num = rank_num.ToString();

		// 非表示にする
		for (int i = 0; i < _rank_num_img.Length; i++) {
			_rank_num_img[i].gameObject.SetActive(false);
		}

		// The top three show no digits and rely on their background sprite alone.
		if (rank_num == 1 || rank_num == 2 || rank_num == 3)
		{
			return;
		}

		for(int i = 0; i < num.Length; i++)
		{
			int n = int.Parse(num[i].ToString());
			_rank_num_img[i].gameObject.SetActive(true);
			_rank_num_img[i].sprite = SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite(
				string.Format("num_1_{0}", n)
			);
		}
	}
}
