/*
 * Writes a message to the Unity log only in development builds.
 */
using UnityEngine;


public class GAME_LOG
{
	public static void PRINT( string message )
	{
        if( Debug.isDebugBuild )
        {
            Debug.Log( message ) ;
        }
	}
}
