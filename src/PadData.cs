/*
 * Holds one pad's state. UpdatePad is called once per frame: it copies the last frame's keys into
 * KeyPre before writing the new ones, so presses and releases are found by comparing the two
 * arrays. It also runs two timers per button. RepeatTime counts up for GetKeyRepeat, and for the
 * four directions ArrowRepeatTime counts down through RepeatTimeArray, whose delays shorten the
 * longer a direction is held. Direction checks treat the left stick past 0.6 the same as the
 * digital key.
 */
using UnityEngine;
using System;

[Serializable]
public class PadData
{
	//------------------------------------------------------------------------------
	// パッドのボタンの種類
	//------------------------------------------------------------------------------
	public enum eBtn
	{
		 /// <summary>
		 /// Up to ALeft fill values 0 to 15, so Max is 16 and sizes the arrays, and ArrowMax is 4.
		 /// Every name after None reuses an existing button's value.
		 /// </summary>
		 Up = 0                                                     //上
		,Right                                                      //右
		,Down                                                       //下
		,Left                                                       //左
		,A                                                          //Ａ
		,B                                                          //Ｂ
		,Y                                                          //Ｙ
		,X                                                          //Ｘ
		,L                                                          //Ｌ
		,R                                                          //Ｒ
		,Plus                                                      	//プラス
		,Minus                                                      //マイナス
		,AUp                                                        //アナログパッド上
		,ARight                                                     //アナログパッド右
		,ADown                                                      //アナログパッド下
		,ALeft                                                      //アナログパッド左
		,Max                                                        //最大値
		
		,ArrowMax  = Max / 4
		,None      = -1
		
		,Push1 = eBtn.Y,
		Push2 = eBtn.X,
		Push3 = eBtn.L,
		Push5 = eBtn.B,
		Push6 = eBtn.A,
		Push7 = eBtn.R
		
		,ApmStart   = eBtn.Plus
		,ApmTest    = eBtn.Plus
		,ApmServis  = eBtn.Minus
		
	};
	
	public Vector2  	AnalogL;								// アナログスティック左
	public Vector2  	AnalogR;								// アナログスティック右
	public bool[]   	KeyPre;									// 前回押下状態
	public bool[]   	Key;									// 押下状態
	public float[]  	RepeatTime;								// 押し続けている自由
	public float[] 	 	ArrowRepeatTime;						// 上下左右の+++版

	const float ANALOG_THRESHOLD_NUM = 0.6f;					// 閾値

	/// <summary>
	/// A fresh press starts RepeatTime at this value, and GetKeyRepeat fires once the counter
	/// exceeds it.
	/// </summary>
	public float RepeatTimeNow = 0.064f;
	
	/// <summary>
	/// The index is raised before each load and reset to 0 on release, so a hold uses 0.24, then
	/// 0.16, then 0.016 from then on.
	/// </summary>
	public float[] RepeatTimeArray = new float[] { 0.24000001f, 0.24000001f, 0.16000001f, 0.016f };
	
	/// <summary>
	/// Per-direction position in RepeatTimeArray, indexed Up to Left.
	/// </summary>
	[SerializeField][Custom.Disable]
	int[] repeat_index = new int[(int)eBtn.ArrowMax];
	
	public PadData()
	{
		AnalogL = Vector2.zero;
		AnalogR = Vector2.zero;
		Key     = new bool[(int)eBtn.Max];
		KeyPre  = new bool[(int)eBtn.Max];
		RepeatTime = new float[ (int)eBtn.Max ];
		ArrowRepeatTime = new float[ (int)eBtn.Max ];
		
		for( int c1 = 0; c1 < (int)eBtn.Max; ++c1 )
		{
			Key[c1]        = false;
			KeyPre[c1]     = false;
			RepeatTime[c1] = -1.0f;
			ArrowRepeatTime[c1] = -1.0f; // for 連射機能
		}
		
	}

	public bool GetKeyPress( eBtn btn ) { 
		if ( Key[(int)btn] == true ) {
			return true;
		}
		return false;
	}
	public bool GetKeyDown( eBtn btn )  { 
		if ( Key[(int)btn] == true && KeyPre[(int)btn] == false ) {
			return true;
		}
		return false;
	}
	public bool GetKeyUp( eBtn btn ) {
		if ( Key[(int)btn] == false && KeyPre[(int)btn] == true ) {
			return true;
		}
		return false;
	}

	//入力し続けてると連打できる
	public bool GetKeyRepeat( eBtn btn) {
		
		// Firing resets the counter to 0, so a second call in the same frame returns false. On the
		// press frame RepeatTime is 0.064, which is not greater, so the result is false. The next
		// held frame adds deltaTime and it fires, and it fires again each time 0.064 s more has
		// built up.
		bool flag =  GetKeyPress(btn) && RepeatTime[(int)btn] > RepeatTimeNow;
		if ( flag ) {
			RepeatTime[(int)btn] = 0;
		}
		return flag;
	}
	//繰り返しが効くための時間がだんだん短くなる
	public bool CheckArrow( PadData.eBtn btn ) {
		
		int ret;
		// Only the four directions are accepted, and any other button gives false.
		if ( (int)btn < (int)PadData.eBtn.Up || (int)PadData.eBtn.Left < (int)btn ) {
			return false;
		}
		
		if ( GetKeyPress( btn ) ) {
			return true;
		}
		
		
		// Reached only when the digital key is up, so the stick must pass 0.6 in that direction.
		switch ( btn ) {
		case PadData.eBtn.Up:
			ret = ( ANALOG_THRESHOLD_NUM < AnalogL.y ) ? 1 : 0;
			break;
		case PadData.eBtn.Right:
			ret = ( ANALOG_THRESHOLD_NUM < AnalogL.x ) ? 1 : 0;
			break;
		case PadData.eBtn.Down:
			ret = ( AnalogL.y < -ANALOG_THRESHOLD_NUM ) ? 1 : 0;
			break;
		case PadData.eBtn.Left:
			ret = ( AnalogL.x < -ANALOG_THRESHOLD_NUM ) ? 1 : 0;
			break;
		default:
			ret = 0;
			break;
		}
		return ret == 1;
	}

	/// <summary>
	/// Also true on the frame UpdatePad has just reloaded the countdown, while it still exactly
	/// equals the array value. btn must be Up to Left, because repeat_index has four entries.
	/// </summary>
	public bool CheckArrowRepeat( PadData.eBtn btn ) {
		int btn_num = (int)btn;
		if ( GetKeyDown ( btn ) ) {
			return true;
		}
	
		if ( ArrowRepeatTime[btn_num] == RepeatTimeArray[repeat_index[btn_num]] ) { 
			return true;
		}
		return false;
	}
	
	public void UpdatePad( 
		 float analogLX, float analogLY
		,float analogRX, float analogRY
		,bool Up	
		,bool Right	
		,bool Down	
		,bool Left	
		,bool A	
		,bool B	
		,bool Y	
		,bool X	
		,bool L	
		,bool R	
		,bool Plus	
		,bool Minus
		)
	{
		AnalogL.x  = analogLX;
		AnalogL.y  = analogLY;
		AnalogR.x  = analogRX;
		AnalogR.y  = analogRY;
		
		// Keyをコピーして前回の状態とする
		for( int c1 = 0; c1 < (int)eBtn.Max; ++c1 )
		{
			KeyPre[c1] = Key[c1];
		}
		
		Key[(int)eBtn.Up]     = Up;
		Key[(int)eBtn.Right]  = Right;
		Key[(int)eBtn.Down]   = Down;
		Key[(int)eBtn.Left]   = Left;
		Key[(int)eBtn.A]      = A;
		Key[(int)eBtn.B]      = B;
		Key[(int)eBtn.Y]      = Y;
		Key[(int)eBtn.X]      = X;
		Key[(int)eBtn.L]      = L;
		Key[(int)eBtn.R]      = R;
		Key[(int)eBtn.Plus]  = Plus;
		Key[(int)eBtn.Minus] = Minus;

		
		// Set after the digital directions, because CheckArrow returns true for a held digital key
		// as well as the stick, so AUp and the others mean key or stick.
		Key[(int)eBtn.AUp]    = CheckArrow(eBtn.Up);
		Key[(int)eBtn.ARight] = CheckArrow(eBtn.Right);
		Key[(int)eBtn.ADown]  = CheckArrow(eBtn.Down);
		Key[(int)eBtn.ALeft]  = CheckArrow(eBtn.Left);


		for ( int btn_num = 0; btn_num < (int)eBtn.Max; ++btn_num ) {
			eBtn btn = (eBtn)btn_num;
			if ( btn_num >= (int)eBtn.Max ) {
				continue;
			}

			if ( btn == eBtn.None ) {
				continue;
			}

			//ボタンが押されていない
			if ( 0 > RepeatTime[btn_num] ) {
				//押された
				if ( GetKeyDown(btn) ) {
					RepeatTime[btn_num] = RepeatTimeNow;
				}
			}
			//ボタン押している
			else if ( GetKeyPress( btn ) ) { 
				//時間をおく
				RepeatTime[btn_num] += Time.deltaTime;
			}
			//押されていない
			else {
				RepeatTime[btn_num] = -1;
			}

			if ( (int)PadData.eBtn.Up <= (int)btn && (int)btn <= (int)PadData.eBtn.Left ) {
				int btn_idx = (int)btn;
				
				if ( CheckArrow( btn ) ) {
					// A finished countdown, or the -1 left by a release, steps to the next shorter
					// delay, clamped at the last entry, and reloads.
					if ( ArrowRepeatTime[btn_num] <= 0 ) {
						repeat_index[btn_idx]++;
						if ( repeat_index[btn_idx] >= RepeatTimeArray.Length ) {
							repeat_index[btn_idx] = RepeatTimeArray.Length - 1;
						}
						ArrowRepeatTime[btn_num] = RepeatTimeArray[repeat_index[btn_idx]];
					}
					else {
						ArrowRepeatTime[btn_num] -= Time.deltaTime;
					}
				}
				else {
					// Releasing both the key and the stick restarts the sequence from the start.
					ArrowRepeatTime[btn_num] = -1;
					repeat_index[btn_idx] = 0;
				}
			}
		}
	}
	
	//ボタンを無理やり上げる
	public void SetKeyUp(eBtn key) {
		// GetKeyUp reads true and GetKeyDown false until the next UpdatePad overwrites both
		// arrays.
		KeyPre[(int)key] = true;
		Key[(int)key] = false;
	}
	
	/// 入力を下げる
	public void SetKeyDown(eBtn key) {
		KeyPre[(int)key] = false;
		Key[(int)key] = true;
	}

	public string GetPadAnalogValue() {
		return string.Format( "RX:{0} RY:{1} LX:{2} LY:{3}", AnalogR.x, AnalogR.y, AnalogL.x, AnalogL.y );
	}

}
