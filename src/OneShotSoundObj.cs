/*
 * Plays a clip at a position through the AudioSource on the same object, then destroys the object
 * once playback stops or the source is gone. Init must run before the first Update, because a null
 * source there removes the object at once.
 */
using UnityEngine;

public class OneShotSoundObj : MonoBehaviour 
{
	//=========================================================================
	//	内部データ
	//=========================================================================
	private AudioSource m_Source;						// サウンドソース

	//=========================================================
	//	初期化
	//=========================================================
	public void Init(AudioClip Clip, Vector3 Pos)
	{
		// 位置設定
		transform.position = Pos;
		
		// ソース取得
		m_Source = gameObject.GetComponent< AudioSource >();
		
		// クリップ設定
		m_Source.clip = Clip;

		// 再生
		m_Source.Play();
	}
	
	//=========================================================
	//	毎フレーム更新
	//=========================================================
	void Update()
	{
		// ソースがなくなっていたら自殺
		if( m_Source == null )
		{
			Destroy( gameObject );
			return;
		}

		// 再生が終わっていたら自殺
		if( ! m_Source.isPlaying )
		{
			Destroy( gameObject );
			return;
		}
	}
}
