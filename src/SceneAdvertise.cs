/*
 * Runs a demo match on top of the puzzle scene. It picks random characters for both sides, puts
 * both boards under computer control in versus mode, and loads the model data and Spine
 * background. The Plus button on pad 0 goes to the title, and game over waits two seconds before
 * returning to the logo. A credit callback is registered during setup and cleared on Exit.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;



public class SceneAdvertise : ScenePuzzle
{
	// 継承先の初期化(public初期化前処理)
	public override void Init()
	{
		//出るキャラクターをランダムに選ぶ
		SingletonMonoBehaviour<StageMgr>.Instance.SetAdvertiseStage();
		// The integer Random.Range excludes its upper bound, so each side gets a value from 1 to
		// 8.
		SingletonMonoBehaviour<StageMgr>.Instance.SetSelectData(StageMgr.Side.P1, UnityEngine.Random.Range(1, 9), 0);
		SingletonMonoBehaviour<StageMgr>.Instance.SetSelectData(StageMgr.Side.P2, UnityEngine.Random.Range(1, 9), 0);

		base.Init();
	}


	protected override void InitLastProc()
	{
		//1Pと対戦表示を消す
		layout_front.GetObjectByName("game_1p").image.enabled = false;
		layout_front.GetObjectByName("game_cpu").image.enabled = false;

		//両方のパズルカップ表示
		puzzle_cup_array[0].gameObject.SetActive(true);
		puzzle_cup_array[1].gameObject.SetActive(true);

		//クレジット投入イベントの登録
		SingletonMonoBehaviour<Apm3Module>.Instance.AddCreditCallback(CreditHock);

		// Both flags are set before AdvertiseInit calls InitGame.
		ENABLE_P2_BOARD = true;//2P側ボードを有効にする
		ALL_CPU_MODE = true;//両方CPU化

		SingletonMonoBehaviour<StageMgr>.Instance.SetPlayMode(StageMgr.ePlayMode.Versus);
		StartCoroutine(AdvertiseInit());


	}
	private IEnumerator AdvertiseInit()
	{
		int c_gid = 8;
		_cpu_onnx_data_obj = SingletonMonoBehaviour<StageMgr>.Instance.GetONNXData(c_gid);
		InitGame();

		//Spineを読み込む
		LoadSpine(layout_bg.GetObjectByLabel("spine_node_back").transform);
		// StartCoroutine runs up to this first yield immediately, so InitGame and LoadSpine
		// complete inside InitLastProc.
		yield return null;
	}
	public override void UpdateExec()
	{
		base.UpdateExec();

		if (SingletonMonoBehaviour<PadMgr>.Instance.GetPad(0).GetKeyDown(PadData.eBtn.Plus))
		{
			//プラスボタンでタイトルへ戻る
			GameMgr.Instance.ChangeScene(GameDefine.eScene.Title, GameMgr.eFade.ImageFade);
		}
	}

	// ゲームオーバー時処理
	protected override void OnGameoverProc(Board.State lose_case)
	{
		// lose_case is not examined, so every game over leads back to the logo.
		StartCoroutine(AdvertiseEnd());
	}

	private IEnumerator AdvertiseEnd()
	{
		//ゲームオーバー後しばらく待って
		yield return new WaitForSeconds(2.0f);

		//ロゴへ戻る
		GameMgr.Instance.ChangeScene(GameDefine.eScene.Logo, GameMgr.eFade.ImageFade);
	}

	public override void Exit()
	{
		// The credit callback is cleared after the base scene has exited.
		base.Exit();

		//コールバック登録を解除
		SingletonMonoBehaviour<Apm3Module>.Instance.ClearCreditCallback();
	}


	//クレジット投入イベント
	protected bool CreditHock(ApmDll.Credit.CreditSound sound)
	{

		// Reports every credit event as handled without doing anything else.
		return true;
	}
}
