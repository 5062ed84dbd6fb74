/*
 * Maps a stepped selection onto a cursor and a horizontal fill gauge: each index picks the
 * cursor's x from cursor_pos_array and sets the gauge fill to its share of the range, while
 * NextPos and PrevPos step one index and clamp at both ends.
 */
using Custom;
using UnityEngine;
using UnityEngine.UI;

public class SliderUI : MonoBehaviour
{
	[SerializeField]
	[Disable]
	private int select_pos;

	[SerializeField]
	[Disable]
	private Image cursor_image;

	[SerializeField]
	[Disable]
	private Image gauge_image;

	[SerializeField]
	[Disable]
	private int[] cursor_pos_array;

	public float GetNormalSlectValue()
	{
		return gauge_image.fillAmount;
	}

	public void Init(int now_pos, Image cursor_img, Image gauge_img, int[] pos_x_array)
	{
		cursor_pos_array = pos_x_array;
		cursor_image = cursor_img;
		gauge_image = gauge_img;
		// SetCursorPos below replaces this zero fill with the value for now_pos.
		gauge_img.fillAmount = 0f;
		gauge_img.type = Image.Type.Filled;
		gauge_img.fillMethod = Image.FillMethod.Horizontal;
		gauge_img.fillOrigin = 0;
		SetCursorPos(now_pos);
	}

	public void SetSelect(bool selected)
	{
		cursor_image.enabled = selected;
	}

	private void SetCursorPos(int idx)
	{
		select_pos = idx;
		cursor_image.rectTransform.anchoredPosition = new Vector2(cursor_pos_array[idx], cursor_image.rectTransform.anchoredPosition.y);
		// The first index gives 0 and the last gives 1; with five positions, index 2 gives 2 / 4 =
		// 0.5.
		float fillAmount = (float)idx / (float)(cursor_pos_array.Length - 1);
		gauge_image.fillAmount = fillAmount;
	}

	public void NextPos()
	{
		select_pos++;
		if (select_pos >= cursor_pos_array.Length)
		{
			select_pos = cursor_pos_array.Length - 1;
		}
		SetCursorPos(select_pos);
	}

	public void PrevPos()
	{
		select_pos--;
		if (select_pos < 0)
		{
			select_pos = 0;
		}
		SetCursorPos(select_pos);
	}
}
