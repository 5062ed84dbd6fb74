/*
 * Character select for online play. Once both selections are made, it stores the chosen character
 * and resets the connection module's work data. It then records the 1P character as the online
 * character, switches StageMgr to online versus mode and opens the matching scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static GameDefine;

// P2P通信でオンライン対戦するためのキャラセレ
public class SceneOnlineCharaSelect : SceneCharaSelectTokoton
{
    public SceneOnlineCharaSelect()
    {
        // このシーンが使用するバンクのみ指定する
        m_UseBankList = new GameDefine.eBank[]
        {
                GameDefine.eBank.CharaSelect,
                GameDefine.eBank.Str_JP,
                GameDefine.eBank.Title,
        };

        // このシーンが使用するBGMを指定する
        m_UseBgmList = new string[]
        {
            "B_Charaselect",
        };

        m_UseSeList = new string[]
        {
            "chara_voice_common",
        };

    }

    // 双方が決定を終えたら
    protected override void OnAllDecideProc()
    {
        StartCoroutine(AllDecide());
    }

    IEnumerator AllDecide()
    {
        // Nothing is stored until 1.3 seconds after both decisions.
        yield return new WaitForSeconds(1.3f);
        SetDecideChara();
        SingletonMonoBehaviour<OnlineVSModule>.Instance.InitWork();
        // The matching scene reads OnlineVSUseChara to build its packet and to restore P1 after a
        // continue.
        SingletonMonoBehaviour<StageMgr>.Instance.OnlineVSUseChara = SingletonMonoBehaviour<StageMgr>.Instance.Get1PChara();
        SingletonMonoBehaviour<StageMgr>.Instance.InitVSStage();
        SingletonMonoBehaviour<StageMgr>.Instance.SetPlayMode(StageMgr.ePlayMode.OnlineVersus);

        GameMgr.Instance.ChangeScene(eScene.OnlineMatchingTokoton);
    }
}
