/*
 * Controller setup prompt. Init switches the pad manager to title mode and shows the "lr_press"
 * text. Once the pad manager reports GameMain mode, the text blinks for 0.5 s and the scene
 * changes to Logo. Nothing runs until the screen fader has finished.
 */
using UnityEngine;

public class SceneControllerSetting : SceneBase
{
	private LayoutReproduction m_Base = null;
	private LayoutImage m_LR = null;	// 点滅させるLRの文字

	private int m_Step = 0;
	private float m_Timer = 0;

	public SceneControllerSetting()
	{
		m_UseBankList = new GameDefine.eBank[1];

		m_UseBgmList = new string[] { };
	}

	public override void Init()
	{
		new LayoutTextData("Push 'L'+'R' Start"
			, 64
			, Color.white
			, false
			, LayoutImage.eTextArigen.Center
			, "");
		m_Base = LayoutReproduction.Create(Vector2.zero, "layout_press_lr", CanvasMgr.eDispSort.UI, null);
		
		m_Base.GetObjectByName("lr_press_logo").gameObject.SetActive(false);
		
		m_LR = m_Base.GetObject("lr_press");
		
		PadMgr.Instance.SetTitleMode();
	}
	
	void OnDestroy()
	{
		GameObject.Destroy(m_Base.gameObject);
		m_Base = null;
	}

	public override void UpdateExec()
	{
		if( ! ScreenFader.isFadeEnd )
		{
			return;
		}

		switch ( m_Step )
		{
		case 0:
		{
			// Step 0 only waits: leaving title mode for GameMain is detected here, and the timer
			// restarts so the blink starts from zero.
			if( PadMgr.Instance.mode == PadMgr.eMode.GameMain )
			{
				m_Step++;
				m_Timer = 0;
			}
		}
			break;

		case 1:
		{
			float rate = m_Timer / 0.5f;
			// rate runs from 0 to 1 over 0.5 s, and floor(rate*10)%2 flips visibility every 0.05
			// s; for example, rate 0.12 gives 1, so the text is hidden.
			m_LR.gameObject.SetActive( Mathf.FloorToInt(rate*10)%2 == 0 );
			if( 1.0f <= rate )
			{
				GameMgr.Instance.ChangeScene(GameDefine.eScene.Logo, GameMgr.eFade.ColorFade);
				// Moving to step 2, which no case handles, makes sure ChangeScene is called only
				// once.
				m_Step++;
			}
		}
			break;
		}
		// The timer also runs during step 0, but it is reset when step 1 begins, so the 0.5 s
		// blink is measured correctly.
		m_Timer += Time.deltaTime;
	}
}
