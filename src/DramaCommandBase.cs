/*
 * Base for drama script commands. OnCommandPars stores the owner and the command name from the
 * split script line, and Init stores a completion callback. The owner then polls Action until it
 * returns true. Subclasses run their work through StartAction, so End and PauseCoroutine can stop
 * or resume it, and IsPadUp is their shared wait for the player to advance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class DramaCommandBase : MonoBehaviour
{
	protected DramaController owner = null;
	public string c_name = "";
	protected float timer = 0f;
	private System.Action<int> _complete_action = null;
	protected bool action_end = true;
	protected Coroutine _coroutin = null;

	public enum ERROR
	{
		NONE,
		MISS_PARAMETA,
	}
	protected ERROR error_parameta = ERROR.NONE;
	protected bool finish_end = false;
	public bool IsEnd
	{
		get
		{
			return finish_end;
		}
	}
	/// <summary>
	/// True when need_length is 0 or cdata has at least that many entries; false for a null or
	/// shorter array.
	/// </summary>
	protected bool CheckLength(int need_length, string[] cdata)
	{
		if (need_length == 0)
		{
			return true;
		}

		if (cdata == null || cdata.Length < need_length)
		{
			return false;
		}

		return true;
	}

	public bool IsError()
	{
		return this.error_parameta != ERROR.NONE;
	}

	public virtual void OnCommandPars( DramaController owner, string[] cmd_data, int need_length = 0 )
	{
		if (!this.CheckLength(need_length, cmd_data))
		{
			this.error_parameta = ERROR.MISS_PARAMETA;
		}

		this.owner = owner;
		this.c_name = cmd_data[0];
	}

	public virtual void Init(System.Action<int> complete_action)
	{
		this._complete_action = complete_action;
	}
	/// <summary>
	/// Fires the callback at most once, since it is cleared after the call; after End it does
	/// nothing.
	/// </summary>
	public void ExecCompleteAction(int id)
	{
		if(_complete_action != null)
		{
			this._complete_action(id);
			this._complete_action = null;
		}
	}

	/// <summary>
	/// action_end starts true, so a command that does not change it finishes on its first poll.
	/// </summary>
	public virtual bool Action(float delta)
	{
		return this.action_end;
	}
	public virtual void End()
	{
		this.finish_end = true;
		this._complete_action = null;
		if (this._coroutin != null)
		{
			this.StopCoroutine(this._coroutin);
			this._coroutin = null;
			this._start_coroutine = null;
		}
	}
	
	/// <summary>
	/// Outside log mode, ends after auto mode's wait, on a next input from pad 0, or once the
	/// counter drops below zero. The counter shrinks every frame, including log-mode frames, so it
	/// runs out after about one second.
	/// </summary>
	public IEnumerator IsPadUp(PadData.eBtn btn)
	{
		const float APM_SKIP_TIME = 1f;
		float apm_skip_time = APM_SKIP_TIME;
		do
		{
			apm_skip_time -= Time.deltaTime;

			if( !owner.IsLogMode() )
			{
				if(DramaController.auto_flag)
				{
					yield return new WaitForSeconds(DramaController.auto_wait_time);
					break;
				}
				if ( TorretroPad.IsDramaNext( SingletonMonoBehaviour<PadMgr>.Instance.GetPad(0) ) || apm_skip_time < 0f )
				{
					break;
				}
			}
			yield return null;

		} while (true);

		yield break;
	}
	/// <summary>
	/// Returns null instead of throwing when index is past the end, e.g. index 3 of a three-entry
	/// array.
	/// </summary>
	public object GetCmdData(string[] cmd_data, int index)
	{
		if (cmd_data.Length > index)
		{
			return cmd_data[index];
		}
		return null;
	}

	IEnumerator _start_coroutine = null;
	protected void StartAction(IEnumerator col)
	{
		_start_coroutine = col;
		_coroutin = StartCoroutine(_start_coroutine);
	}

	/// <summary>
	/// False restarts the same enumerator, which resumes where it stopped; true stops it.
	/// </summary>
	public void PauseCoroutine(bool b)
	{
		if(_start_coroutine != null)
		{
			if ( b == false)
			{
				_coroutin = StartCoroutine(_start_coroutine);
			}else
			{
				StopCoroutine(_start_coroutine);
			}
		}
	}


	public virtual bool IsRemain
	{
		get
		{
			return false;
		}
	}
	public virtual void OnRemain(DramaCommandBase push_widget, int count_value)
	{
	}
}
