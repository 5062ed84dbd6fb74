/*
 * Runs the scene flow. Each scene registers itself when it starts; GameMgr initialises it, fades
 * it in and calls its UpdateExec every frame. ChangeScene fades out (the image switch-in or a
 * colour fade), lets the old scene exit, loads the next scene by its name in
 * GameDefine.SceneNameTbl and fades the new one in once it is ready. Requests made before the
 * next scene is loaded are ignored; one made by the new scene while it fades in is taken.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameMgr : SingletonMonoBehaviour<GameMgr>
{
	public enum eMode
	{
		Main,
		ChangeScene,
	}

	public enum eFade
	{
		ImageFade,
		ColorFade,
	}

	public enum SubGamePrefab
	{
		Dorama,
	}

	private const float FADE_TIME = 0.5f;

	public eMode Mode { get; private set; } = eMode.ChangeScene;
	public GameDefine.eScene Scene { get; private set; } = GameDefine.eScene.None;

	private SceneBase m_Scene;
	private bool m_isSceneReady = false;
	private bool m_isLeaving = false;
	// Layouts the scene built on the display layers, which outlive the scene object.
	private readonly System.Collections.Generic.List<GameObject> m_SceneLayouts = new System.Collections.Generic.List<GameObject>();
	private bool m_Booted = false;
	private eFade m_Fade = eFade.ImageFade;
	private float m_FadeTime = FADE_TIME;

	/// <summary>
	/// Starts what the game needs before its first scene: the save data, the stage and Spine
	/// tables and the cabinet library with its screens. It runs in the first frame's Update, once
	/// every manager has run its Start.
	/// </summary>
	void Boot()
	{
		Apm3Module.Instance.LoadDll();
		Apm3Module.Instance.InitUI();
		SingletonMonoBehaviour<SaveDataMgr>.Instance.Load();
		SingletonMonoBehaviour<StageMgr>.Instance.LoadXcelData();
		SingletonMonoBehaviour<SpineDataMgr>.Instance.LoadXcelData();
		Apm3Module.Instance.InitWork();
	}

	public bool IsAllFadeFinish()
	{
		return FadeSwitchin.isFadeEnd && LoadingText.isFadeEnd && ScreenFader.isFadeEnd;
	}

	public GameObject GetSubGamePrefab(SubGamePrefab type)
	{
		return Instantiate(Resources.Load<GameObject>("SubGame/" + type));
	}

	/// <summary>A layout built on a display layer while a scene runs is destroyed when the scene is left.</summary>
	public void EntrySceneLayout(GameObject layout)
	{
		if (m_Scene != null) { m_SceneLayouts.Add(layout); }
	}

	public void EntryScene(SceneBase scene)
	{
		m_Scene = scene;
		m_isSceneReady = false;
		string name = scene.GetType().Name.Substring("Scene".Length);
		Scene = (GameDefine.eScene)System.Array.IndexOf(GameDefine.SceneNameTbl, name);
		StartCoroutine(InitScene(scene));
	}

	public void ChangeScene(GameDefine.eScene next, eFade fade = eFade.ImageFade)
	{
		ChangeScene(next, true, Color.black, FADE_TIME, fade);
	}

	public void ChangeScene(GameDefine.eScene next, bool isFade, Color color, float time, eFade fade)
	{
		if (m_isLeaving) { return; }
		m_isLeaving = true;
		Mode = eMode.ChangeScene;
		// The scene that is left runs no more frames.
		m_isSceneReady = false;
		StartCoroutine(ChangeSceneProc(next, isFade, color, time, fade));
	}

	private IEnumerator ChangeSceneProc(GameDefine.eScene next, bool isFade, Color color, float time, eFade fade)
	{
		m_Fade = fade;
		m_FadeTime = isFade ? time : 0f;
		if (isFade)
		{
			if (fade == eFade.ImageFade) { FadeSwitchin.Instance.SetFadeOut(color, time); }
			else { ScreenFader.Instance.SetFadeOut(color, time); }
			yield return null;
			yield return new WaitUntil(IsAllFadeFinish);
		}
		if (m_Scene != null) { m_Scene.Exit(); }
		m_Scene = null;
		foreach (GameObject layout in m_SceneLayouts) { if (layout != null) { Destroy(layout); } }
		m_SceneLayouts.Clear();
		// Changed settings are written at scene changes, as SaveDataMgr.Save expects.
		SaveDataMgr.Instance.Save();
		Apm3Module.Instance.SetModuleStateFromScene(next);
		SceneManager.LoadScene(GameDefine.SceneNameTbl[(int)next]);
	}

	private IEnumerator InitScene(SceneBase scene)
	{
		m_isLeaving = false;
		scene.Init();
		scene.SetInitDone();
		m_isSceneReady = true;
		if (!scene.IsFastInit())
		{
			yield return new WaitUntil(() => scene == null || scene.IsInitDone);
		}
		if (m_isLeaving) { yield break; }
		if (m_Fade == eFade.ImageFade) { FadeSwitchin.Instance.SetFadeIN(m_FadeTime); }
		else { ScreenFader.Instance.SetFadeIn(m_FadeTime); }
		yield return null;
		if (!m_isLeaving) { Mode = eMode.Main; }
	}

	void Update()
	{
		if (!m_Booted) { m_Booted = true; Boot(); }
		if (FadeSwitchin.Instance != null) { FadeSwitchin.Instance.UpdateExec(); }
		if (LoadingText.Instance != null) { LoadingText.Instance.UpdateExec(); }
		if (m_Scene != null && m_isSceneReady) { m_Scene.UpdateExec(); }
	}
}
