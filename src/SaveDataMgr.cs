/*
 * Keeps one SaveData record of volumes, language, difficulty and score, stored as JSON through
 * Apm3SaveData under a fixed file name. Load reads that record or creates defaults, then sends the
 * volumes to SoundMgr and the master volume to Apm3Module. Setters change the record, and the
 * volume setters change SoundMgr at once; both raise a dirty flag. Save writes only while that
 * flag is set and then clears it, so setters alone never touch storage. SetHihgScore saves at once
 * on a new record, while OverWriteAPM3Savedata copies score fields from an uploaded record without
 * marking it dirty.
 */
using UnityEngine;
using System;
using static ABaaSGs;


/// <summary>
/// セーブとか，セッティングデータとかをここでいろいろまとめて
/// </summary>
public class SaveDataMgr : SingletonMonoBehaviour<SaveDataMgr>
{
    /// <summary>
    /// Stored with JsonUtility, which writes this class's public fields.
    /// </summary>
    [Serializable]
    public class SaveData
    {
        public SaveData()
        {
            Version = 0;
            // Five sixths of full volume, about 0.833; the field initializers of 0 are overridden
            // here because the constructor body runs after them.
            BGMVolume = 1.0f/6.0f * 5.0f;       //サウンドの数値調整
            SEVolume = 1.0f / 6.0f * 5.0f;
            VOICEVolume = 1.0f / 6.0f * 5.0f;
            Langage = (int)SaveDataMgr.eLangage.JP;
            use_ranking = (int)eRanking.Yes;
            high_score = 0;
            play_time = 3599999999.0;
            max_combo = 0;
            MasterVolume = 1.0f;
            SpeedDifficulty = (int)eSpeedDifficulty.Normal;
            AttackDifficulty = (int)eAttackDiffculty.Normal;
            MatchingScope = 1;

        }

        public int Version;
        //サウンド用データ
        public float BGMVolume = 0;
        public float SEVolume = 0;

        public float VOICEVolume = 0;


	//言語
	public int Langage = 0;

        
        public int use_ranking = (int)eRanking.Yes;

        public int high_score;
        public int max_combo;

        public int user_chara;

        public double play_time = 3599999999.0;

        //すべて0-1f

        //20180320ゲーム全体の音の大きさ
        public float MasterVolume;

        //ゲームの難易度
        public int SpeedDifficulty;

        //攻撃のマスクかどうか
        public int AttackDifficulty;

        //対戦ランダムの検索範囲
        public int MatchingScope;


    }

    /// <summary>
    /// Only FileName is passed to Apm3SaveData; MountName is not read in this class.
    /// </summary>
    private const string MountName = "MySave";
    private const string FileName = "MySaveData";
    /// <summary>
    /// Dirty flag: setters raise it and Save clears it after writing.
    /// </summary>
    private bool m_isChange = false;

    [SerializeField]
    [Custom.Disable]
    private SaveData m_SaveData;

    public enum eLangage
    {
        None,
        JP,
        EN,
        CN,
        TW,
        Max,
    }

    public enum eRanking
    {
        No,
        Yes,
        Max
    }

    public enum eSpeedDifficulty
    {
        Easy,
        Normal,
        Hard,
        Hell,
    }

    /// <summary>
    /// Values run from Hard at 0 up to easier levels, the opposite order to eSpeedDifficulty.
    /// </summary>
    public enum eAttackDiffculty
    {
        Hard = 0,
        Normal = 1,
        Easy = 2,
        VeryEasy = 3,
    }

    public eLangage Langage
    {
        get { return (eLangage)m_SaveData.Langage; }
        set
        {
            if (m_SaveData.Langage != (int)value)
            {
                m_SaveData.Langage = (int)value;
                m_isChange = true;
            }
        }
    }

    /// <summary>
    /// Clamped to 0-1, so 1.4 becomes 1; a value equal to the stored one neither updates SoundMgr
    /// nor marks the data dirty.
    /// </summary>
    public float SEVolume
    {
        get { return m_SaveData.SEVolume; }
        set
        {
            var newSEVol = Mathf.Clamp(value, 0, 1);
            if (m_SaveData.SEVolume != newSEVol)
            {
                //反映
                SingletonMonoBehaviour<SoundMgr>.Instance.SeVolume = newSEVol;
                m_SaveData.SEVolume = newSEVol;
                m_isChange = true;
            }
        }
    }

    public float BGMVolume
    {
        get { return m_SaveData.BGMVolume; }
        set
        {
            var newBGMVol = Mathf.Clamp(value, 0, 1);
            if (m_SaveData.BGMVolume != newBGMVol)
            {
                //反映
                SingletonMonoBehaviour<SoundMgr>.Instance.BgmVolume = newBGMVol;
                m_SaveData.BGMVolume = newBGMVol;
                m_isChange = true;
            }
        }
    }

    public float VoiceVolume
    {
        get { return m_SaveData.VOICEVolume; }
        set
        {
            var newVOICEVol = Mathf.Clamp(value, 0, 1);
            if (m_SaveData.VOICEVolume != newVOICEVol)
            {
                //反映
                SingletonMonoBehaviour<SoundMgr>.Instance.VoiceVolume = newVOICEVol;
                m_SaveData.VOICEVolume = newVOICEVol;
                m_isChange = true;
            }
        }
    }

    /// <summary>
    /// The getter returns Yes whatever is stored; the setter still stores the value and marks the
    /// data dirty.
    /// </summary>
    public int UseRanking
    {
        get { return (int)eRanking.Yes; }
        set
        {
            m_SaveData.use_ranking = value;
            m_isChange = true;
        }
    }

    /// <summary>
    /// This setter marks the data dirty even when the value is unchanged, unlike the volume
    /// setters.
    /// </summary>
    public eSpeedDifficulty SpeedDifficuly
    {
        get { return (eSpeedDifficulty)m_SaveData.SpeedDifficulty; }
        set
        {
            m_SaveData.SpeedDifficulty = (int)value;
            m_isChange = true;
        }
    }

    public eAttackDiffculty AttackDiffculty
    {
        get { return (eAttackDiffculty)m_SaveData.AttackDifficulty; }
        set
        {
            m_SaveData.AttackDifficulty = (int)value;
            m_isChange = true;
        }
    }

    /// <summary>
    /// Clamped and stored only; unlike the other volumes it reaches nothing until the next Load
    /// passes it to Apm3Module.
    /// </summary>
    public float GameMasterVolume
    {
        get { return m_SaveData.MasterVolume; }
        set
        {
            var newVol = Mathf.Clamp(value, 0, 1);
            if (m_SaveData.MasterVolume != newVol)
            {
                m_SaveData.MasterVolume = newVol;
                m_isChange = true;
            }
        }
    }

    /// <summary>
    /// 20180501ガチャUIとか共通
    /// 0:ローカル，1：サード，2:グローバル
    /// </summary>
    public int MatchingScope
    {
        // Returns 2 whatever value the setter stored.
        get
        {
            return 2;
        }
        set
        {
            m_SaveData.MatchingScope = value;
            m_isChange = true;
        }
    }

    public SaveData saveData {  get { return m_SaveData; } }


    //ロード
    public void Load()
    {
        // Missing or empty JSON creates defaults and saves them at once; otherwise the JSON
        // replaces the record. SoundMgr's master volume is forced to 1 in both cases, while the
        // stored MasterVolume goes to Apm3Module as VolumeCoefficient.
        string json = SingletonMonoBehaviour<Apm3SaveData>.Instance.Load(FileName);
        Debug.Log(json == null ? "null" : json);

        if (string.IsNullOrEmpty(json))
        {
            Apm3Debug.AddLog("セーブデータを新規作成");
            InitSaveData();
        }
        else
        {
            Apm3Debug.AddLog("セーブデータを読み込み成功");
            m_SaveData = JsonUtility.FromJson<SaveData>(json);
        }

        //ロード時に読み込んだらサウンドに反映させる
        SingletonMonoBehaviour<SoundMgr>.Instance.SeVolume = m_SaveData.SEVolume;
        SingletonMonoBehaviour<SoundMgr>.Instance.BgmVolume = m_SaveData.BGMVolume;

        SingletonMonoBehaviour<SoundMgr>.instance.VoiceVolume = m_SaveData.VOICEVolume;
        SingletonMonoBehaviour<SoundMgr>.instance.MasterVolume = 1;

        SingletonMonoBehaviour<Apm3Module>.Instance.VolumeCoefficient = m_SaveData.MasterVolume;
    }

    /// <summary>
    /// タイトル遷移などのタイミングでセーブ
    /// </summary>
    public void Save()
    {
        // Nothing is written unless something changed since the last save.
        if (m_isChange)
        {
            SingletonMonoBehaviour<Apm3SaveData>.Instance.Save(FileName, JsonUtility.ToJson(m_SaveData));
            m_isChange = false;
        }
    }

    //デバッグ用---------------
    public string getjson()
    {
        return JsonUtility.ToJson(m_SaveData);
    }

    /// <summary>
    /// Resets to defaults, applies them to SoundMgr, and forces a write by marking the data dirty
    /// before Save.
    /// </summary>
    public void InitSaveData()
    {
        m_SaveData = new SaveData();
        SingletonMonoBehaviour<SoundMgr>.Instance.SeVolume = m_SaveData.SEVolume;
        SingletonMonoBehaviour<SoundMgr>.Instance.BgmVolume = m_SaveData.BGMVolume;

        SingletonMonoBehaviour<SoundMgr>.Instance.VoiceVolume = m_SaveData.VOICEVolume;
        SingletonMonoBehaviour<SoundMgr>.Instance.MasterVolume = 1.0f; //audio filterが動かないからMasterVolumeは1

        m_isChange = true;
        Save();
    }

    private eLangage GetDefaultLang()
    {
        return SaveDataMgr.eLangage.JP;
    }

    /// <summary>
    /// Maps the stored language number: JP 1, EN 2, CN 3 and TW 4 pick their string banks, and None
    /// or any other value falls back to JP.
    /// </summary>
    public GameDefine.eBank GetLanageSprite()
    {
        switch (m_SaveData.Langage)
        {
            case 1: return GameDefine.eBank.Str_JP;
            case 2: return GameDefine.eBank.Str_EN;
            case 3: return GameDefine.eBank.Str_CH;
            case 4: return GameDefine.eBank.Str_TW;
        }

        ///デフォルトJP
        return GameDefine.eBank.Str_JP;
    }

    /// <summary>
    /// Every language returns the name unchanged.
    /// </summary>
    public string GetLangSpineName(string spine_file_name)
    {
        switch (m_SaveData.Langage)
        {
            case 1: return spine_file_name;
            case 2: return spine_file_name;
            case 3: return spine_file_name;
            case 4: return spine_file_name;
        }

        return spine_file_name;
    }

    /// <summary>
    /// Returns false with nothing changed when Apm3Module's data check fails. Only a strictly
    /// higher score counts: with 1200 stored, 1200 is ignored, while 1201 replaces score, play time
    /// and max combo together and saves at once. Returns true only in that case.
    /// </summary>
    public bool SetHihgScore(int last_score, double play_time, int combo)
    {
        if (SingletonMonoBehaviour<Apm3Module>.Instance.IsValidABaaSGsData(true) == false)
        {
            return false;
        }

        bool change_t = false;

        if (m_SaveData.high_score < last_score)
        {
            change_t = true;
        }

        if (change_t)
        {
            m_SaveData.high_score = last_score;
            m_SaveData.play_time = play_time;                                   //合計秒数はセーブして良い　 グローバルはともかく
            m_SaveData.max_combo = combo;
            m_isChange = true;
            //保存はしておく．　apm3側の上書きでセーブデータを上書きする．
            Save();
            return true;
        }

        return false;
    }

    //ABaaSGs.SaveDataでも一応呼ばれるかも
    //セーブデータを上書きする
    public void OverWriteAPM3Savedata(SendUploadUserData_SaveData apm_save_data)
    {
        //更新　apmp3側のセーブデータに合わせて修正
        m_SaveData.high_score = apm_save_data.high_score;
        // These copies, together with high_score just above, do not mark the data dirty, so a
        // later Save writes them only if some other change was also made.
        m_SaveData.max_combo = apm_save_data.max_combo;
        m_SaveData.user_chara = apm_save_data.use_chara;
    }
}
