/*
 * Debug menu of the drama preview scene. SceneDramaTest finds it on its DBGDramaTestCanvas child
 * and calls Init once; the motions themselves are chosen through the scene's own menu.
 */
using UnityEngine;

public class DbgDramaTest : MonoBehaviour
{
	public void Init()
	{
		gameObject.SetActive(true);
	}
}
