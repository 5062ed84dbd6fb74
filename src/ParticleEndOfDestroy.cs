/*
 * Destroys its GameObject once no particle system found at Start, on it or its children, is still
 * alive. If none were found, the flag stays true and the object goes on the first Update.
 */
using UnityEngine;

public class ParticleEndOfDestroy : MonoBehaviour 
{
	/// <summary>
	/// パーティクル
	/// </summary>
	ParticleSystem[] m_Particle;

	void Start () {

		m_Particle = gameObject.GetComponentsInChildren<ParticleSystem>();
	}

	void Update () 
	{
		if( m_Particle == null )
		{
			//パーティクルが無いので削除
			GameObject.Destroy( gameObject );
			return;
		}

		//パーティクルが再生中のものがあるかをチェック
		bool is_particle_ended = true;

		for( int i = 0; i < m_Particle.Length; ++i )
		{
			if( m_Particle[ i ].IsAlive() )
			{
				//パーティクルは再生中だった
				is_particle_ended = false;
			}
		}

		//再生中のパーティクルがもう無い
		if( is_particle_ended )
		{
			//もう全部終わってたので削除
			GameObject.Destroy( gameObject );
		}
	}
}
