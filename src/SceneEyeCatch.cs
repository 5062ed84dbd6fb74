/*
 * Routes the story to its next step on the first update once the scene has faded in (GameMgr
 * ignores a scene change asked for during the fade-in). It advances the stage and, if the
 * story has ended, sends the drama to Credit and the credits on to Logo; otherwise the drama
 * returns to Puzzle. It then opens Drama.
 */
using UnityEngine;

public class SceneEyeCatch : SceneBase
{
	private SceneEyeCatch.eStep now_step;
	
	enum eStep
	{
		Next=0,
		NextDone,
	}

	public override void Init()
	{
		now_step = SceneEyeCatch.eStep.Next;
	}

	public override void UpdateExec()
	{
		SceneEyeCatch.eStep step = now_step;
		if (step == SceneEyeCatch.eStep.Next && GameMgr.Instance.Mode == GameMgr.eMode.Main)
		{
			// The step is moved on first, so later frames never advance the stage a second time.
			now_step = SceneEyeCatch.eStep.NextDone;
			StageMgr.Instance.SetNextStage();
			if (StageMgr.Instance.IsEndStory())
			{
				SceneDrama.BackScene = GameDefine.eScene.Credit;
				SceneCredit.back_scene = GameDefine.eScene.Logo;
			}
			else
			{
				SceneDrama.BackScene = GameDefine.eScene.Puzzle;
			}
			GameMgr.Instance.ChangeScene(GameDefine.eScene.Drama, GameMgr.eFade.ImageFade);
		}
	}
}
