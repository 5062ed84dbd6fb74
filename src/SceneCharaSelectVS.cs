/*
 * Versus character select that reuses the shared selection logic as it is. It only declares its
 * sprite banks, its select BGM and the common voice sequence.
 */
using UnityEngine;

public class SceneCharaSelectVS : SceneCharaSelect
{
	public SceneCharaSelectVS()
	{
		m_UseBankList = new GameDefine.eBank[]
		{
			GameDefine.eBank.CharaSelect,
			GameDefine.eBank.Str_JP
		};

		m_UseBgmList = new string[]
		{
			eBgm.B_Charaselect.ToString(),
		};

		m_UseSeList = new string[]
		{
			eSeq.chara_voice_common.ToString(),
		};
	}
}
