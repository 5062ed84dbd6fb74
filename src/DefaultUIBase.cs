/*
 * Base of the screen-wide UI objects that GameMgr keeps across scenes (FadeSwitchin, LoadingText).
 * DispZ names the CanvasMgr layer the object is shown on; Init sets it up once and UpdateExec runs
 * each frame from GameMgr.
 */
using UnityEngine;

public class DefaultUIBase : MonoBehaviour
{
	public virtual CanvasMgr.eDispSort DispZ { get { return CanvasMgr.eDispSort.UI; } }

	public virtual void Init() {}

	public virtual void UpdateExec() {}
}
