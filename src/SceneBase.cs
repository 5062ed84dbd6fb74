/*
 * Base of every scene component. The scene registers itself with GameMgr when it starts; GameMgr
 * then calls Init, SetInitDone and, each frame, UpdateExec, and Exit before the next scene loads.
 * m_UseBankList, m_UseBgmList and m_UseSeList name the sprite banks and sounds Init needs.
 * IsFastInit false makes GameMgr wait for m_isInitDone before it fades the scene in.
 */
using UnityEngine;

public class SceneBase : MonoBehaviour
{
	protected GameDefine.eBank[] m_UseBankList = new GameDefine.eBank[0];
	protected string[] m_UseBgmList = new string[0];
	protected string[] m_UseSeList = new string[0];
	protected bool m_isInitDone = false;

	public bool IsInitDone { get { return m_isInitDone; } }

	protected virtual void Start()
	{
		GameMgr.Instance.EntryScene(this);
	}

	public virtual void Init() {}

	public virtual void UpdateExec() {}

	public virtual void Exit() {}

	public virtual void SetInitDone()
	{
		m_isInitDone = true;
	}

	public virtual bool IsFastInit()
	{
		return true;
	}
}
