/*
 * Operator test mode. It stops the BGM, creates the test-mode prefab on the front canvas layer,
 * and hides the all-UI overlay and the credit text if those singletons exist. Each frame it
 * updates the test mode once that has been created.
 */
using System;
using UnityEngine;

public class SceneGameTest : SceneBase
{
	public GameObject apm3_gametest_prefab;

	Apm3GameTestMode _gametest;

	public override void Init()
	{
		SoundMgr.Instance.StopBGM( 1.0f, true );
		base.Init();

		GameObject _hier_obj = UnityEngine.Object.Instantiate(apm3_gametest_prefab);
		_gametest = _hier_obj.GetComponent<Apm3GameTestMode>();
		_gametest.Init();

		CanvasMgr.Instance.EntryDispObj(_hier_obj, CanvasMgr.eDispSort.Front);

		if (Apm3AllDotNetUI.IsValidInstance)
		{
			Apm3AllDotNetUI.Instance.gameObject.SetActive(false);
		}

		if (Apm3Module.IsValidInstance)
		{
			Apm3Module.Instance.SetCreditTextObjectVisible(false);
		}
	}

	public override void UpdateExec()
	{
		if (_gametest != null)
		{
			_gametest.UpdateSelf();
		}
	}
	
	public override void Exit()
	{
		base.Exit();
	}
}
