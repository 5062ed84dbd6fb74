/*
 * Speech-bubble command. Parsing reads the bubble type, the side and the text or a text id. Init
 * creates the bubble hidden and starts ActionMessage, which fades it in, reveals the text one
 * character at a time, then waits before setting action_end. As later bubbles stack up, OnRemain
 * raises, shrinks and fades this one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class DramaCommandMes : DramaCommandBase
{
	private string message;
	private string fuki_type;
	private string fuki_side;
	private float pos_y;
	private bool input_skip = false;

	public override void OnCommandPars( DramaController owner, string[] cmd_data, int need_length = 0 )
	{
		base.OnCommandPars(owner, cmd_data, 4);
		this.fuki_type = cmd_data[1];
		this.fuki_side = cmd_data[2];
		message = cmd_data[3];

		// With exactly five fields, the fourth is treated as a text id and looked up in the saved
		// language; the "<BR>" replacement below applies either way.
		if (cmd_data.Length == 5)
		{
			string mes_id = cmd_data[3];
			message = SingletonMonoBehaviour<TextMgr>.Instance.Get(mes_id, null, SingletonMonoBehaviour<SaveDataMgr>.Instance.Langage);
		}

		message = message.Replace("<BR>", "\n");
		message = message.Replace("<br>", "\n");
	}

	private DramaWidetFukidasi _fukidasi = null;

	public override void Init(System.Action<int> complete_action)
	{
		base.Init(complete_action);
		this._fukidasi = owner.CreateFukidasi(fuki_type, this.fuki_side, "", this.transform);
		this._fukidasi.SetAlpha(0f);
		this.pos_y = this._fukidasi.transform.localPosition.y;

		this.timer = 0f;
		this.action_end = false;
		StartAction(ActionMessage());
	}

	IEnumerator ActionMessage()
	{
		_fukidasi.CGroup.DOFade(1f, DramaController.fukidasi_fade_time);
		yield return new WaitForSeconds(DramaController.fukidasi_fade_time);

		//　セリフ効果音
		SingletonMonoBehaviour<SoundMgr>.Instance.PlaySE("drama_se", "Ui_Story_Serif", false);

		// Starting at 10 shows the first character on the first frame, as long as
		// message_dyuraittion is below 10.
		float disp_time = 10f;
		string disp_mes = "";
		this._fukidasi.SetMesText(disp_mes);

		int idx = 0;
		do
		{
			// A next input shows the whole text and moves idx to the end, so the loop exits this
			// frame.
			if (TorretroPad.IsDramaNext(SingletonMonoBehaviour<PadMgr>.Instance.GetPad(0)))
			{
				disp_mes = message;
				idx = message.Length;
				this._fukidasi.SetMesText(disp_mes);
			}
			else if (disp_time > DramaController.message_dyuraittion && idx < message.Length)
			{
				disp_time = 0f;
				disp_mes = disp_mes + message[idx++];
				this._fukidasi.SetMesText(disp_mes);
			}
			if(idx >= message.Length)
			{
				break;
			}
			yield return null;
			disp_time += Time.deltaTime;
		} while (true);

		// After SetWaitSkip, waits one character interval instead of showing the blinking end mark
		// and waiting for input.
		if (input_skip)
		{
			yield return new WaitForSeconds(DramaController.message_dyuraittion);
		}else
		{
			this._fukidasi.SetEnd(true);
			yield return null;

			yield return StartCoroutine(IsPadUp(PadData.eBtn.A));
		}

		this._fukidasi.EndMarkVisible(false);
		this._fukidasi.SetEnd(false);
		this.action_end = true;
		// Cleared so a later End does not stop a coroutine that has already finished.
		this._coroutin = null;
	}


	public override bool IsRemain
	{
		get
		{
			return true;
		}
	}
	float alpha = 1f;
	float scale = 1f;

	public override void OnRemain(DramaCommandBase push_widget, int count_value)
	{
		// For count_value 1 the bubble rises 240 units, scales to 0.8 and fades to 0.6; for 2 it
		// goes to 480, 0.6 and 0.2.
		float add_y = this.pos_y + 240 * count_value;
		this._fukidasi.transform.DOLocalMoveY(add_y, 0.1f);
		float s = scale - ( 0.2f * count_value);
		this._fukidasi.transform.DOScale(new Vector3(s,s,s), 0.1f);
		float a = alpha - (0.4f * count_value);
		this._fukidasi.CGroup.DOFade(a, 0.1f);
	}

	public void SetWaitSkip()
	{
		this.input_skip = true;
	}

}
