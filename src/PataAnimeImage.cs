/*
 * Plays one block animation entry once on an image: after the delay it shows the entry's frames
 * (base name plus frame number, from DropPieceMgr's frame sprites), each for its wait time, then
 * hides the image and calls the completion callback. DropObj ticks it with UpdateSelf.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PataAnimeImage : MonoBehaviour
{
	private Image _image;
	private GameDataXcelObj.DropObjAnimeData _anime_data;
	private bool _is_cotton;
	private float _delay;
	private float _wait_time;
	private int _frame_index;
	private Action _on_comp;

	public void InitAnime(bool is_cotton_board, Image image, GameDataXcelObj.DropObjAnimeData anime_data, float delay, Action onComp)
	{
		_image = image;
		_anime_data = anime_data;
		_is_cotton = is_cotton_board;
		_delay = delay;
		_wait_time = 0.0f;
		_frame_index = -1;
		_on_comp = onComp;
	}

	public void UpdateSelf()
	{
		if (_anime_data == null) { return; }
		if (_delay > 0.0f)
		{
			_delay -= Time.deltaTime;
			return;
		}
		_wait_time += Time.deltaTime;
		if (_frame_index >= 0 && _wait_time <= FrameTime(_frame_index)) { return; }
		_wait_time = 0.0f;
		_frame_index++;
		if (_frame_index >= _anime_data.anime_ptn_num)
		{
			_image.enabled = false;
			_anime_data = null;
			Action comp = _on_comp;
			_on_comp = null;
			if (comp != null) { comp(); }
			return;
		}
		_image.sprite = SingletonMonoBehaviour<DropPieceMgr>.Instance.GetBlockAnimeFrameSprite(string.Format("{0}{1}", _anime_data.img_file_base_name, _frame_index), _is_cotton);
		_image.enabled = true;
	}

	private float FrameTime(int index)
	{
		float[] times = _anime_data.wait_time;
		return (times != null && index < times.Length) ? times[index] : 0.0f;
	}
}
