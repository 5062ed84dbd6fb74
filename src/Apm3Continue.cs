/*
 * Runs the continue-screen countdown, advanced by calling UpdateSelf each frame after Init or
 * ResetTime. After a 3-second input lock, a pad button press drops the count to its whole second,
 * e.g. 7.6 to 7, and the count pauses while the e-money window is open.
 */
using UnityEngine;

/// <summary>
/// コンティニューを司る
/// </summary>
public class Apm3Continue: MonoBehaviour
{
	private float	invalit_controlle_time	= Apm3Const.CONTINUE_WAIT_TIME;
	private float	count_down_time			= Apm3Const.CONTINUE_COUNT_DOWN_TIME;

	private Sprite[]	count_down_num_sprite;

	public int dispTimeNum
	{

		get
		{
			int tmp = Mathf.FloorToInt(count_down_time);
			if (tmp > 10)
				return 10;
			else if (tmp < 0)
				tmp = 0;
			return tmp;
		}
	}

	public string	dispTime
	{
		get
		{
			return string.Format("{0}",dispTimeNum);
		}
	}

	/// <summary>
	/// カウンターがゲームオーバーを示しているかどうか
	/// </summary>
	public bool		IsGameover
	{
		get
		{
			// Goes true just after the count passes zero, while dispTimeNum still shows 0.
			return (count_down_time < 0.0f);
		}
	}

	public void Init()
	{
		ResetTime();
	}

	public void UpdateSelf()
	{
		invalit_controlle_time -= Time.deltaTime;
		if ( invalit_controlle_time <0f && TorretroPad.IsAnyDownBtn(PadMgr.Instance.GetPad(0)) )
		{
			count_down_time = Mathf.Floor(count_down_time);
		}

		if(!ApmDll.Emoney.IsOpenMainWindow())
		{
			count_down_time -= Time.deltaTime;
		}
	}

	public void ResetTime()
	{
		count_down_time = Apm3Const.CONTINUE_COUNT_DOWN_TIME;
		invalit_controlle_time = Apm3Const.CONTINUE_WAIT_TIME;
	}
}
