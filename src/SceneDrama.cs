/*
 * Story drama playback. Init stops the BGM, builds the drama layout, attaches the DramaController
 * prefab, and gives it the two background layers and the left, right and center balloon sprites
 * for five balloon types. It also registers the end action and loads load_drama_file, and the load
 * callback marks the scene as initialized. Every frame in Main mode, pad 0 either toggles auto
 * mode or, once all fades are done, skips, and the pad is then passed on to the controller. The
 * static fields are set by the previous scene, as SceneEyeCatch does, before it changes to this
 * one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SceneDrama : SceneBase
{
	private LayoutReproduction m_Base = null;
	private LayoutImage auto_image_off;
	private LayoutImage auto_image_on;
	
	/// <summary>
	/// Static, so it must be assigned before changing to this scene; otherwise the last value, at
	/// first "drama_00", is played.
	/// </summary>
	public static string load_drama_file = "drama_00";
	/// <summary>
	/// The scene the end action returns to; Logo and Credit get a 0.5 s white color fade, and every
	/// other scene gets an image fade.
	/// </summary>
	public static GameDefine.eScene BackScene = GameDefine.eScene.None;

	float m_BalloonTimer;
	int m_BalloonStep;

	DramaController dramaController;

	public SceneDrama()
	{
		m_UseBankList = new GameDefine.eBank[]
		{
			GameDefine.eBank.Drama,
			GameDefine.eBank.GameAndDorama,
			GameDefine.eBank.Str_JP
		};

		m_UseBgmList = new string[]
		{
			eBgm.B_Story_School.ToString(),
			eBgm.B_Story_Battle.ToString(),
			eBgm.B_Story_Town.ToString(),
			eBgm.B_Story_Park.ToString(),
			eBgm.B_Story_Sea.ToString()
		};

		List<string> SeqList = new List<string>();
		SeqList.Add(eSeq.drama_se.ToString());
		m_UseSeList = SeqList.ToArray();
	}

	/// <summary>
	///  吹き出しの画像を設定する
	/// </summary>
	/// <param name="fuki_type">吹き出しの表示タイプ</param>
	/// <param name="name_table">表示画像の名前リスト</param>
	private void InitDramaFukidasi(DramaController.FukidasiType fuki_type, string[] name_table)
	{
		// name_table is indexed by eFukidasiFileIDX, so it must hold at least three names in left,
		// right, center order.
		dramaController.SetFukidasiSprite(fuki_type, DramaController.Side.L, SpriteBankMgr.Instance.GetSprite(GameDefine.eBank.Drama, name_table[(int)eFukidasiFileIDX.Left]));
		dramaController.SetFukidasiSprite(fuki_type, DramaController.Side.R, SpriteBankMgr.Instance.GetSprite(GameDefine.eBank.Drama, name_table[(int)eFukidasiFileIDX.Right]));
		dramaController.SetFukidasiSprite(fuki_type, DramaController.Side.Center, SpriteBankMgr.Instance.GetSprite(GameDefine.eBank.Drama, name_table[(int)eFukidasiFileIDX.Center]));
	}

	public override void Init()
	{
		SoundMgr.Instance.StopBGM( 1.0f, true );

		m_Base = LayoutReproduction.Create(Vector2.zero, "layout_drama", CanvasMgr.eDispSort.UI, null);
		// Turns on all four off-screen Spine rooms for the drama's characters; Exit destroys them
		// all again.
		OffScreenSpineMgr.Instance.SetEnableRoom(new bool[] { true, true, true, true });

		auto_image_off = m_Base.GetObjectByName("adv_auto");
		auto_image_on = m_Base.GetObjectByName("adv_auto_on");
		// auto_flag is static, so auto mode carries over between drama scenes; the on and off
		// images are always set as opposites.
		auto_image_on.image.enabled = DramaController.auto_flag;
		auto_image_off.image.enabled = !auto_image_on.image.enabled;

		GameObject drama_ui_go = GameMgr.Instance.GetSubGamePrefab(GameMgr.SubGamePrefab.Dorama);
		// Passing false keeps the prefab's local layout when it is attached to the group.
		drama_ui_go.transform.SetParent(m_Base.GetObjectByName("DramaControolerGroup").transform, false);

		dramaController = drama_ui_go.GetComponent<DramaController>();

		Transform spine_root = m_Base.GetObjectByName("SpineRoot").transform;

		m_Base.GetObjectByName("OptionGroup").gameObject.SetActive(false);
		m_Base.GetObjectByName("BtnGroup").gameObject.SetActive(false);

		dramaController.Init(spine_root);

		// 背景
		var _bg_img = m_Base.GetObjectByLabel("bg_1");
		dramaController.SetBgImageRef(_bg_img.image, DramaController.DEFAULT_BG_LAYERS.bg_1);
		_bg_img = m_Base.GetObjectByLabel("bg_2");
		dramaController.SetBgImageRef(_bg_img.image, DramaController.DEFAULT_BG_LAYERS.bg_2);

		// 吹き出し
		InitDramaFukidasi(DramaController.FukidasiType.N, new string[] {"serif_frame_left_1", "serif_frame_right_1", "serif_frame_both_1" });
		InitDramaFukidasi(DramaController.FukidasiType.M, new string[] {"serif_frame_left_2", "serif_frame_right_2", "serif_frame_both_2" });
		InitDramaFukidasi(DramaController.FukidasiType.K, new string[] {"serif_frame_left_3", "serif_frame_right_3", "serif_frame_both_3" });
		InitDramaFukidasi(DramaController.FukidasiType.T, new string[] {"serif_frame_left_4", "serif_frame_right_4", "serif_frame_both_4" });
		InitDramaFukidasi(DramaController.FukidasiType.P, new string[] {"serif_frame_left_5", "serif_frame_right_5", "serif_frame_both_1" }); //モーノローグ吹き出しは存在しない

		dramaController.SetEndAction(()=> 
		{
			SoundMgr.Instance.StopBGM( 1.0f, true );
			if ( BackScene == GameDefine.eScene.Logo || BackScene == GameDefine.eScene.Credit )
			{
				GameMgr.Instance.ChangeScene(BackScene, true, Color.white, 0.5f, GameMgr.eFade.ColorFade );
			}
			else
			{
				GameMgr.Instance.ChangeScene(BackScene, GameMgr.eFade.ImageFade );
			}
		});

		// m_isInitDone is set only after the drama file has loaded, which is why SetInitDone is
		// overridden as empty.
		dramaController.Load(load_drama_file, () => 
		{
			m_isInitDone = true;
		}, false);
	}

	public override void SetInitDone()
	{
		
	}

	void OnDestroy()
	{
		// Null checks guard the case where Init did not get as far as creating these.
		if ( dramaController != null )
		{
			dramaController.OnEnd();
		}

		if ( m_Base != null )
		{
			GameObject.Destroy(m_Base.gameObject);
			m_Base = null;
		}
	}
	
	public override void Exit()
	{
		base.Exit();
		OffScreenSpineMgr.Instance.AllDestroy();
		// Kills every active DOTween tween without completing it, not just this scene's tweens.
		DG.Tweening.DOTween.KillAll(false);
	}

	IEnumerator InitWait()
	{
		var pad_data = new PadData();
		do
		{
			dramaController.UpdateSelf(pad_data);
			yield return null;
		}while( ! dramaController.IsInitCmdDone );

		yield return null;

		m_isInitDone = true;
	}

	public override void UpdateExec()
	{
		if ( GameMgr.Instance.Mode != GameMgr.eMode.Main )
		{
			return;
		}

		PadData pad_data = PadMgr.Instance.GetPad(0);

		if ( TorretroPad.IsDramaAutoBtn(pad_data) )
		{
			// Flips the on image, mirrors the off image, and stores the result in the static flag
			// used by the controller.
			auto_image_on.image.enabled = !auto_image_on.image.enabled;
			auto_image_off.image.enabled = !auto_image_on.image.enabled;
			DramaController.auto_flag = auto_image_on.image.enabled;
		}
		else if ( TorretroPad.IsDramaSkipBtn(pad_data) && GameMgr.Instance.IsAllFadeFinish())
		{
			dramaController.Skip();
		}
		// The controller gets the pad every frame, whether or not a button was handled above.
		dramaController.UpdateSelf(pad_data);
	}

	/// <summary>
	/// The order sets the indices into the balloon name tables: 0 is left, 1 is right and 2 is
	/// center.
	/// </summary>
	private enum eFukidasiFileIDX
	{
		Left,
		Right,
		Center
	}
}
