/*
 * In GameMain mode, reads the cabinet switches each frame into a PadData. In Title mode it only
 * waits for Start and then switches to GameMain. Start creates nine PadData, and GetPad adds one
 * to the player number, so player 0 is m_Pad[1], the only one UpdateGameMain fills. There, Start
 * is mapped to Plus, Minus is always false and both sticks are zero.
 */
using UnityEngine;

public class PadMgr : SingletonMonoBehaviour<PadMgr>
{

	public enum eMode
	{
		 Invalid	// 終端値＆無効値
		,Title		// タイトル
		,GameMain	// ゲーム本編
	}

	/// <summary>
	/// Player ids for GetPad.
	/// </summary>
	public static class ePlayerConst
	{
		public const int Player1 = 0;
	}

	const float LimitTime = 5.0f;

	eMode	m_Mode;				// 状態
	int     m_PlayerNum = 1;	// プレイヤー人数
	
	int       m_MasterPadID;	// マスター
	int[]     m_NpadIds = new int[] {(0  ),(0  ),(0+1),(0+2),(0+3),(0+4),(0+5),(0+6),(0+7)};
	PadData[] m_Pad             = null;
	
	
	float[]	  m_InvalidTimer;	// 無効計測
	float[]	  m_InvalidLimit;	// 無効時間
	
	bool	  m_ResumeCheck;	//	復帰検査

	//パッドデータをゲット
	public PadData GetPad(int PlayerID) {
		// Index 0 is reached only with PlayerID -1, and 8 is the highest valid index.
		return m_Pad[PlayerID+1];
	}

	public eMode mode {
		get {
			return m_Mode;
		}
	}

	void Start()
	{
		// The Invalid value is overwritten straight away, so play begins in GameMain.
		m_Mode = eMode.Invalid;
		m_Mode = eMode.GameMain;
		
		m_MasterPadID = 0;
		m_Pad = new PadData[m_NpadIds.Length];
		m_InvalidTimer = new float[m_NpadIds.Length];
		m_InvalidLimit = new float[m_NpadIds.Length];
		for( int i = 0; i < m_Pad.Length; ++i )
		{
			m_Pad[i] = new PadData();
			m_InvalidTimer[i] = 0.0f;
			// A negative limit turns InvalidCheck off for that pad.
			m_InvalidLimit[i] = -1.0f;
		}
	}

	/// <summary>
	/// When the limit is zero or more, this is true while a resume is pending or once the timer
	/// reaches the limit. Both update paths clear the resume flag every frame.
	/// </summary>
	public bool InvalidCheck( int PadID )
	{
		if ( 0.0f <= m_InvalidLimit[PadID] ) {
			if ( m_ResumeCheck ) {
				return true;
			}
			if ( m_InvalidLimit[PadID] <= m_InvalidTimer[PadID] ) {
				return true;
			}
		}
		
		return false;
	}
	
	public void SetTitleMode()
	{
		m_Mode = eMode.Title;
	}

	/// <summary>
	/// Invalid mode matches no case, so no pad is updated.
	/// </summary>
	void Update()
	{
		switch( m_Mode )
		{
		case eMode.Title     : UpdateTitle(); break;
		case eMode.GameMain  : UpdateGameMain(); break;
		}
	}
	
	//タイトルアップデート
	void UpdateTitle()
	{

		if( ApmDll.Input.IsOnNow(ApmDll.Input.InputSwitch.Start) )
		{
			m_Mode = eMode.GameMain;

		}
		m_ResumeCheck = false;
	}
	
	private bool PushLRCheck( int Idx ) {
		return false;
	}
	
	void UpdateGameMain()
	{
		// パッドデータ更新
		m_Pad[1].UpdatePad( 0,0,0,0
							//Up
						   ,ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Up )
		                   //Right
						   ,ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Right )
		                   //Down
						   ,ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Down )
		                   //Left
						   ,ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Left )
		                   //Push6A
						   ,ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Push06 )
		                   //Push5B
						   ,ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Push05 )
		                   //Push1Y
						   ,ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Push01 )
		                   //Push2X
						   ,ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Push02 )
		                   //Push3L
						   ,ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Push03 )
		                   //Push7R
						   ,ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Push07 )
		                   //plus
						   ,ApmDll.Input.IsOn( ApmDll.Input.InputSwitch.Start )
						   ,false );

		m_ResumeCheck = false;
	}

	public bool SetPlayerNum(int PlayerNum)
	{
		m_PlayerNum = PlayerNum;
		m_MasterPadID = 1;
		
		return true;
	}
	
	public bool ShowControllerSupport(int PlayerNum)
	{
		return false;
	}
	
	public void Resume()
	{
		m_ResumeCheck = true;
	}
}
