/*
 * Startup logo. Once all fades have finished, it starts caching a copy of the battle BGM clip,
 * loads the ONNX model through StageMgr, and plays the logo voice, each a single time. After 2 s,
 * and only once the model has loaded, it fades to white; on the next frame it changes to Title.
 * With enough credit for one play, the Plus button shortens the wait, but it still waits for the
 * model.
 */
using UnityEngine;

public class SceneLogo : SceneBase
{
	private const float LOGO_WAIT_TIME = 2.0f;
	private const float LOGO_FADE_TIME = 0.5f;

	private LayoutImage m_Base = null;

	[SerializeField, Custom.Disable]
	private int m_Step = 0;

	[SerializeField, Custom.Disable]
	private float m_Timer = 0;
	private bool logo_call_voice = false;
	private bool is_load_onnx = false;

	public SceneLogo()
	{
		m_UseBankList = new GameDefine.eBank[1];

		m_UseBgmList = new string[]
		{
			eBgm.B_Battle_Normal.ToString()
		};

		m_UseSeList = new string[]
		{
			eSeq.chara_voice_common.ToString(),
		};
	}

	public override void Init()
	{
		m_Base = LayoutImage.Create( "logo_1", 0, 0, LayoutReproduction.eAnchor.LU, CanvasMgr.eDispSort.UI, null );

		m_Step = 0;
	}

	void OnDestroy()
	{
		GameObject.Destroy(m_Base.gameObject);
		m_Base = null;
	}

	public override void UpdateExec()
	{
		if( GameMgr.Instance.Mode != GameMgr.eMode.Main )
		{
			return;
		}

		if( ! GameMgr.Instance.IsAllFadeFinish() )
		{
			return;
		}

		if( ! ScreenFader.isFadeEnd )
		{
			return;
		}

		// The flags keep the model load and the voice from starting again on later frames.
		if (!is_load_onnx)
		{
			SoundMgr.Instance.CreateBGMCopyAudioClipCache(SoundMgr.eBGM.B_Battle_Normal.ToString());
			StartCoroutine(StageMgr.Instance.LoadOnnx());
			is_load_onnx = true;
		}

		// ロゴのボイスを再生する
		if ( ! logo_call_voice)
		{
			SoundMgr.Instance.PlayVoice( (int)( eAcb.chara_voice_common ), SoundMgr.eVoice.Logo, eCueSheet.chara_voice_common, (int)( eSheet.chara_voice_common ) );
			logo_call_voice = true;
		}

		if ( m_Step == 0 )
		{
			// Both conditions are required, so a slow model load keeps the logo up longer than 2
			// s.
			if( LOGO_WAIT_TIME < m_Timer && StageMgr.Instance.IsOnnxLoadEnd)
			{
				ScreenFader.Instance.SetFadeOut( Color.white, LOGO_FADE_TIME );
				m_Timer = 0;
				m_Step++;
			}
		}
		else if ( m_Step == 1 )
		{
			// Step 1 is reached only the frame after the fade-out starts, and moving to step 2
			// stops further scene changes.
			GameMgr.Instance.ChangeScene(GameDefine.eScene.Title, true, Color.white, 0.5f, GameMgr.eFade.ColorFade );
			m_Step++;
		}

		m_Timer += Time.deltaTime;

		// Plusボタンでロゴ表示を飛ばす。
		if (Apm3Module.Instance.IsGameCostEnough(1) && PadMgr.Instance.GetPad(0).GetKeyDown(PadData.eBtn.Plus))
		{
			// Adds the full wait in one go: for example, a timer at 0.3 s becomes 2.3 s, so the
			// next frame passes the 2 s check as long as the model has loaded.
			m_Timer += LOGO_WAIT_TIME;
		}
	}
}
