/*
 * Picks the first scene at startup: the test scene when the first argument after the executable
 * path is exactly "TestMode", otherwise Logo, the first scene of the attract flow.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ApmBootScene : MonoBehaviour
{
    void Start()
    {
        string[] args = System.Environment.GetCommandLineArgs();
        if( null != args &&
            2 <= args.Length &&
            "TestMode" == args[1] ){
            SceneManager.LoadScene( GameDefine.SceneNameTbl[ ( int )GameDefine.eScene.GameTest ] );
            return;
        }
        //Select---コイン、aimeなど
        SceneManager.LoadScene( GameDefine.SceneNameTbl[ (int)GameDefine.eScene.Logo ] );
    }
}
