/*
 * Keeps debug lines in a list and writes them into a UI text, newest first, when one is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// miriタグやdebug-infoobject系などのデバッグ情報をpcかUIに表示管理する
/// </summary>
public class Apm3Debug : SingletonMonoBehaviour<Apm3Debug>
{
	private Text	_dbg_text;

	private const int MAX_LINE = 50;

	private List<string>	_message_list = new List<string>();

	public void Init()
	{
	}

	/// <summary>
	/// デバッグ用のログをため込む場所へ追加
	/// </summary>
	/// <param name="mes"></param>
	public static void AddLog(string mes)
	{
	}

	private void LogLimitCheck()
	{
		// Drops one oldest line per call, so calling it after each add holds the list at fifty.
		if( _message_list.Count > MAX_LINE)
		{
			_message_list.RemoveAt(0);
		}
	}

	private void SetText()
	{
		string text = "";

		for( int i = _message_list.Count - 1 ; i >= 0 ; i -- )
		{
			text += _message_list[i] + "\n";
		}

		if( _dbg_text != null )
		_dbg_text.text = text;
	}

	private bool	disp_flag;
}
