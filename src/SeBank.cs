/*
 * Caches audio clips by name, copied from AudioSources on descendant objects. Init must run first
 * to create the dictionary. GetAudioClip finds and copies one clip the first time a name is asked
 * for. Create4chCache copies every source's clip at once and puts the copy back on the source.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class SeBank : MonoBehaviour
{
    Dictionary<string, AudioClip> m_AudioClip;

    /// <summary>
    /// 初期化
    /// </summary>
    public void Init()
    {
        m_AudioClip = new Dictionary<string, AudioClip>();
    }

    public AudioClip GetAudioClip(string Name)
    {
        // キャッシュ
        if (m_AudioClip.ContainsKey(Name))
        {
            return m_AudioClip[Name];
        }
        else
        {
            // The null entry goes in before the search, so a name that is not found stays cached
            // as null and is never searched for again.
            m_AudioClip.Add(Name, null);

            GameObject Obj = gameObject.FindDescendant(Name);
            if (Obj != null)
            {
                // 子孫のオブジェクトにAudioSourceがあれば、そのクリップのコピーを使う
                AudioSource AS = Obj.GetComponent<AudioSource>();
                if (AS != null)
                {
                    m_AudioClip[Name] = SoundMgr.CreateCopyClip(AS.clip);
                }
            }
            return m_AudioClip[Name];
        }
    }

    public void Create4chCache()
    {
        var AS_Arr = gameObject.transform.GetComponentsInChildren<AudioSource>();
        foreach (AudioSource AS in AS_Arr)
        {
            Debug.Log("コピー:" + AS.name);
            // A name that is already cached, for example after GetAudioClip or when two sources
            // share a name, is overwritten. GetComponentsInChildren also includes a source on
            // this object itself.
            m_AudioClip[AS.name] = null;
            AudioClip Ac = SoundMgr.CreateCopyClip(AS.clip);
            AS.clip = Ac;
            m_AudioClip[AS.name] = Ac;
        }
    }
}
