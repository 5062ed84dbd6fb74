/*
 * Shows the block types a character drops on one side as a row of icons: arrival data from
 * DropPieceMgr enables one icon per positive entry, with sprites from SpriteBankMgr, and the row
 * is packed left and recentred.
 */
using UnityEngine;
using UnityEngine.UI;

public class UseBlockUI : MonoBehaviour
{
	public const float ICON_SCALE = 0.35f;

	private int _side;

	private Image[] _block_img_array;

	public void Init(int side, int chara_id, Image[] block_img_array)
	{
		_side = side;
		_block_img_array = block_img_array;
		InitBlockSprite(chara_id, block_img_array);
	}

	public void UpdateArrivalBlockUI(int chara_id)
	{
		InitBlockSprite(chara_id, _block_img_array);
	}

	private void InitBlockSprite(int chara_id, Image[] block_img_array)
	{
		bool is_random_sprite = false;
		string[] block_sprite_names = new string[7] { "game_block_candy", "game_block_cookie", "game_block_jelly", "game_block_macron", "game_block_rollcake", "game_block_kanure", "game_block_marsh" };
		string sprite_prefix = "";
		// Character 9 uses prefixed sprite names, and when fewer than seven of its arrival entries
		// are non-zero each shown icon uses block_random instead.
		if (chara_id == Board.COTTON_CHARA_IDX)
		{
			sprite_prefix = "co_";
		}
		GameDataXcelObj.BlockArrivalData arrival_data = SingletonMonoBehaviour<DropPieceMgr>.Instance.GetArrivalData(chara_id, _side);
		if (chara_id == Board.COTTON_CHARA_IDX)
		{
			int arrival_color_num = 0;
			for (int i = 0; i < arrival_data.arrival_val_array.Length; i++)
			{
				if (arrival_data.arrival_val_array[i] != 0)
				{
					arrival_color_num++;
				}
			}
			if (arrival_color_num < 7)
			{
				is_random_sprite = true;
			}
		}
		// Icon k matches arrival entry k and name k, so the image array needs an entry for each
		// arrival value.
		for (int j = 0; j < block_img_array.Length; j++)
		{
			block_img_array[j].enabled = false;
			block_img_array[j].rectTransform.anchoredPosition = Vector2.zero;
		}
		int disp_num = 0;
		for (int k = 0; k < arrival_data.arrival_val_array.Length; k++)
		{
			if (arrival_data.arrival_val_array[k] > 0)
			{
				block_img_array[k].enabled = true;
				if (is_random_sprite)
				{
					block_img_array[k].sprite = SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite("block_random");
				}
				else
				{
					block_img_array[k].sprite = SingletonMonoBehaviour<SpriteBankMgr>.Instance.GetSprite(sprite_prefix + block_sprite_names[k]);
				}
				// Shown icons sit 80 units apart with no gaps for hidden types.
				block_img_array[k].rectTransform.anchoredPosition = new Vector2(disp_num * 80, 0f);
				disp_num++;
			}
		}
		RectTransform rectTransform = base.transform as RectTransform;
		// Centres the row with 80 units per icon times ICON_SCALE: four icons give 200 - 320 *
		// 0.35 / 2 = 144, or 245 on side 1.
		float pos_x = 200f - (float)(80 * disp_num) * ICON_SCALE / 2f;
		if (_side == 1)
		{
			pos_x = 301f - (float)(80 * disp_num) * ICON_SCALE / 2f;
		}
		rectTransform.anchoredPosition = new Vector2(pos_x, rectTransform.anchoredPosition.y);
	}
}
