/*
 * Debug scene for previewing a character's Spine motions and outfit changes. Init draws a black
 * full-screen backdrop, starts the debug menu and loads two skeletons into an off-screen Spine
 * root: the character chosen by chara_idx, and a hidden second one from chara_10. Menu buttons
 * call OnClickAnime, which starts one coroutine per action. UpdateExec watches for B to go back to
 * the title scene. The skeletons are assigned only inside the load callbacks, so the handlers rely
 * on _lspine being set before a button is pressed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Threading.Tasks;

public class SceneDramaTest : SceneBase
{
	public Transform spine_root;

	private LayoutSpine _lspine = null;
	private LayoutSpine _lspine_sub = null;

	private DbgDramaTest drama_test_menu;

	[SerializeField]
	[Custom.Disable]
	int m_Index = 0;
	LayoutImage m_BG;
	LayoutImage[] m_MenuList;
	LayoutImage m_Cursor;
	LayoutImage m_Info;

	int[] m_MenuNum;

	string[] anime_name = {
			"game_1", "game_2", "game_3", "game_4",
			"game_5", "game_6", "game_7", "game_8", "game_wait"
	};


	/// <summary>
	/// Appended to "chara_" to pick the main skeleton, so the default 1 loads "chara_1".
	/// </summary>
	public int chara_idx = 1;

	int now_skin_id = 1;
	public SceneDramaTest()
	{
		m_UseBankList = new GameDefine.eBank[1];

		m_UseBgmList = new string[]{};
	}

	public override void Init()
	{
		m_BG = LayoutImage.CreateNullNode("", 0, 0, 1920, 1080, LayoutReproduction.eAnchor.LU, CanvasMgr.eDispSort.BG);
		m_BG.SetColor(Color.black);

		drama_test_menu = transform.Find("DBGDramaTestCanvas").GetComponent<DbgDramaTest>();
		drama_test_menu.Init();

		var sp_wroot_go = SingletonMonoBehaviour<OffScreenSpineMgr>.Instance.CreateSpineRootObj(spine_root);
		SingletonMonoBehaviour<OffScreenSpineMgr>.Instance.SetEnableRoom(new bool[4] {true, true, false, false });

		SingletonMonoBehaviour<SpineDataMgr>.Instance.Load(string.Format("chara_{0}", chara_idx), (spdata) =>
		{
			var lspine = LayoutSpine.CreateSkeltonAnime(0, "test_spine", sp_wroot_go.transform, spdata);
			lspine.SetSkin(SingletonMonoBehaviour<SpineDataMgr>.Instance.GetSkinName(1));
			lspine.SetAnimation("game_wait" ,true);

			// Both skeletons get this same position, so the second one sits behind the first and
			// stays unseen because its alpha is zero.
			var pos = new Vector3(-660, -1060, -1f);
			lspine.SetPos(pos);
			this._lspine = lspine;

			// Turning off raycasts keeps the rendered skeleton image from catching pointer clicks.
			lspine.RawImg.raycastTarget = false;
		});
		SingletonMonoBehaviour<SpineDataMgr>.Instance.Load(string.Format("chara_{0}", 10), (spdata) =>
		{
			var lspine = LayoutSpine.CreateSkeltonAnime(0, "test_spine_sub", sp_wroot_go.transform, spdata);
			lspine.SetSkin(SingletonMonoBehaviour<SpineDataMgr>.Instance.GetSkinName(1));
			lspine.SetAnimation("game_wait", true);

			var pos = new Vector3(-660, -1060, -1f);
			lspine.SetPos(pos);
			lspine.cGroup.alpha = 0f;
			this._lspine_sub = lspine;

			lspine.RawImg.raycastTarget = false;
		});
	}

	private void OnDestroy()
	{
		GameObject.Destroy(m_BG.gameObject);
		m_BG = null;

		if (this._lspine != null)
		{
			this._lspine.DestroySelf();
			GameObject.Destroy(this._lspine.gameObject);
		}
		this._lspine = null;
	}

	public override void UpdateExec()
	{
		// The do/while(false) runs its body once per frame; B on pad 0 changes to the title scene
		// with an image fade.
		do
		{
			if(SingletonMonoBehaviour< PadMgr>.Instance.GetPad(0).GetKeyDown(PadData.eBtn.B))
			{
				GameMgr.Instance.ChangeScene(GameDefine.eScene.Title, GameMgr.eFade.ImageFade);
			}
		}
		while (false);
	}

	/// <summary>
	/// A negative index plays "adv_sad" and then "game_wait"; 1 runs the combo, 2 cycles skins; 3
	/// to 6 call ChangeSkinAsync with (use_task, bug_test) set to false/false, true/false,
	/// false/true and true/true; 0 and values above 6 do nothing.
	/// </summary>
	public void OnClickAnime(int anime_idx)
	{
		if (anime_idx < 0)
		{
			_lspine.SetGameEffectAnime("adv_sad", "game_wait");
			return;
		}

		if (anime_idx == 1)
		{
			StartCoroutine(DbgComboAnime());
			return;
		}

		if (anime_idx == 2)
		{
			StartCoroutine(DbgSkinChange());
			return;
		}

		if(anime_idx == 3)
		{
			StartCoroutine(ChangeSkinAsync(false, false));
			return;
		}
		if (anime_idx == 4)
		{
			StartCoroutine(ChangeSkinAsync(true, false));
			return;
		}
		if (anime_idx == 5)
		{
			StartCoroutine(ChangeSkinAsync(false, true));
			return;
		}
		if (anime_idx == 6)
		{
			StartCoroutine(ChangeSkinAsync(true, true));
			return;
		}
	}


	/// <summary>
	/// Plays the eight combo motions 1.8 seconds apart, about 14.4 seconds in all; even indexes
	/// such as game_1 return to "game_pinch", odd ones to "game_wait".
	/// </summary>
	IEnumerator DbgComboAnime()
	{
		yield return null;

		string[] combo_anime = {
			"game_1", "game_2", "game_3", "game_4",
			"game_5", "game_6", "game_7", "game_8"
		};

		int max = combo_anime.Length;
		for (int i = 0; i < max; ++i)
		{
			this._lspine.SetGameEffectAnime(combo_anime[i], i % 2 == 1 ? "game_wait" : "game_pinch");

			yield return new WaitForSeconds(1.2f + 0.6f);

		}
		yield break;
	}

	/// <summary>
	/// Polls track 0 each frame until it shows an idle motion, then swaps the skin so the change
	/// does not land mid-motion.
	/// </summary>
	IEnumerator DbgSkinChange()
	{
		this._lspine.SetGameEffectAnime("game_1", "game_pinch");

		do
		{
			var tracks = _lspine._animeState.Tracks;
			if (tracks.Items[0] != null && (tracks.Items[0].Animation.Name == "game_wait" || tracks.Items[0].Animation.Name == "game_pinch"))
			{
				break;
			}
			yield return null;

			Debug.Log("モーション中");
		} while (true);

		// The skin id cycles 1 to 2, then 2 wraps to 0, then 0 goes back to 1.
		now_skin_id = now_skin_id + 1;
		if(now_skin_id > 2)
		{
			now_skin_id = 0;
		}
		_lspine.SetSkin(SingletonMonoBehaviour<SpineDataMgr>.Instance.GetSkinName(now_skin_id));
		_lspine.InitSkin();

		yield return null;
	}

	int _stage_bg_id = 0;

	/// <summary>
	/// Fades the main skeleton out over 0.1 seconds, applies the next stage's skin to both
	/// skeletons, then starts the fade back in without waiting for it. With use_task the skin work
	/// runs on a task that is polled each frame.
	/// </summary>
	IEnumerator ChangeSkinAsync(bool use_task, bool bug_test)
	{
		// Steps through stages 1 to 8: the first call turns 0 into 1, and 8 wraps to 1 instead of
		// 9.
		_stage_bg_id++;
		if(_stage_bg_id > 8)
		{
			_stage_bg_id = 1;
		}
		float fade_time = 0.1f;
		_lspine.cGroup.DOFade(0f, fade_time);
		yield return new WaitForSeconds(fade_time);

		int next_skin_id = SingletonMonoBehaviour<StageMgr>.Instance.GetSkinIDbyStageID(_stage_bg_id);

		if(use_task)
		{
			var task = Task.Run(()=>
			{
				_lspine.SetSkin(SingletonMonoBehaviour<SpineDataMgr>.Instance.GetSkinName(next_skin_id));
				if(bug_test)
				{
					_lspine.BugTest();
				}else 
				{
					_lspine.InitSkin();
				}
				if (_lspine_sub != null)
				{
					_lspine_sub.SetSkin(SingletonMonoBehaviour<SpineDataMgr>.Instance.GetSkinName(next_skin_id));
					if (bug_test)
					{
						_lspine_sub.BugTest();
					}
					else
					{
						_lspine_sub.InitSkin();
					}
				}


			});
			while (!task.IsCompleted)
			{
				yield return null;
			}
		}else
		{
			_lspine.SetSkin(SingletonMonoBehaviour<SpineDataMgr>.Instance.GetSkinName(next_skin_id));
			_lspine.InitSkin();
			if (_lspine_sub != null)
			{
				_lspine_sub.SetSkin(SingletonMonoBehaviour<SpineDataMgr>.Instance.GetSkinName(next_skin_id));
				_lspine_sub.InitSkin();
			}
		}

		_lspine.cGroup.DOFade(1f, fade_time);

		yield return null;
	}
}
