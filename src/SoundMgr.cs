/*
 * Plays background music, sound effects and voices by bank and cue name. The cabinet has no
 * sound output here, so each request is logged with the volume it would play at; the volumes are
 * kept as set by the options and the cabinet settings.
 */
using UnityEngine;

/// <summary>Background music tracks that scenes preload by name.</summary>
public enum eBgm
{
	B_Title,
	B_Charaselect,
	B_Battle_Normal,
	B_Story_School,
	B_Story_Battle,
	B_Story_Town,
	B_Story_Park,
	B_Story_Sea,
}

/// <summary>Sound banks that scenes preload by name.</summary>
public enum eSeq { chara_voice_common, drama_se }

public enum eAcb { chara_voice_common }

public enum eCueSheet { chara_voice_common }

public enum eSheet { chara_voice_common }

public class SoundMgr : SingletonMonoBehaviour<SoundMgr>
{
	public enum eBGM { B_Battle_Normal }

	public enum eVoice
	{
		Win,
		Lose,
		Rensa_1, Rensa_2, Rensa_3, Rensa_4, Rensa_5, Rensa_6, Rensa_7, Rensa_8,
		Title,
		Distube_1, Distube_2, Distube_3,
		WallOpen,
		GameStart,
		Pinchi,
		Logo,
		CharaSelect,
	}

	public float MasterVolume = 1.0f;
	public float BgmVolume = 1.0f;
	public float SeVolume = 1.0f;
	public float SystemSEVolume = 1.0f;
	public float VoiceVolume = 1.0f;

	private string m_BgmName = "";

	public bool IsloadedBank(string bank)
	{
		return true;
	}

	public void PlaySE(string bank, string name, bool loop = false, float delay = 0f, bool is_system = false)
	{
		float vol = MasterVolume * (is_system ? SystemSEVolume : SeVolume);
		Debug.Log("[sound] se " + bank + "/" + name + " vol " + vol);
	}

	public void PlayVoice(int room, eVoice voice, int chara, int delay_ms = 0)
	{
		PlayVoiceCore(room, GameDefine.GetSoundBankVoiceChara(chara), voice.ToString(), delay_ms);
	}

	public void PlayVoice(int room, eVoice voice, eCueSheet sheet, int sheet_no)
	{
		PlayVoiceCore(room, sheet.ToString(), voice.ToString(), 0);
	}

	public void PlayVoiceCore(int room, string sheet, string cue, int delay_ms)
	{
		Debug.Log("[sound] voice " + sheet + "/" + cue + " vol " + MasterVolume * VoiceVolume);
	}

	public void PlayBGM(string name, float volume, float fade_time = 0f, float delay = 0f)
	{
		m_BgmName = name;
		Debug.Log("[sound] bgm " + name + " vol " + MasterVolume * BgmVolume * volume);
	}

	public void StopBGM(float fade_time, bool is_clear = false)
	{
		if (m_BgmName.Length > 0) { Debug.Log("[sound] bgm stop " + m_BgmName); }
		m_BgmName = "";
	}

	public void CreateBGMCopyAudioClipCache(string name) {}

	public static AudioClip CreateCopyClip(AudioClip clip)
	{
		return new AudioClip { name = clip.name, length = clip.length };
	}
}
