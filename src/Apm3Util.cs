/*
 * Static helpers that read environment variables to build the SDK folder path, compute safe-zone
 * corner positions on a 1920x1080 layout, convert native pointers to structs or UTF-16 strings
 * with fallbacks for a zero pointer, and split a code string into space-separated groups of four.
 */
using System;
using UnityEngine;

/// <summary>
/// APMv3のユーティリティクラス
/// </summary>
public class Apm3Util
{
	/// <summary>
	/// システム環境変数からキーを指定して取得
	/// </summary>
	/// <returns>The environment value.</returns>
	/// <param name="env_key">Env key.</param>
	public static string GetEnvironmentValue( string env_key )
	{
		return System.Environment.GetEnvironmentVariable( env_key );
	}

	/// <summary>
	/// SDKフォルダのパスを作成
	/// </summary>
	/// <returns>The d folder path.</returns>
	public static string GetSDKFolderPath()
	{
		// A missing variable gives null, which string concatenation treats as empty, so the result
		// can degrade to just "/".
		string prj_path = Apm3Util.GetEnvironmentValue( "APMv3_SDK_DIR" );
		string dist_date = Apm3Util.GetEnvironmentValue( "APMv3_LIBDATE" );

		return( prj_path + "/" + dist_date);
	}

	/// <summary>
	/// 全画面のセーフゾーン内コーナー座標を左上から取得
	/// </summary>
	/// <returns>The coner safe zone position.</returns>
	/// <param name="coner_idx">Coner index.</param>
	/// <param name="Recommendation_pos">If set to <c>true</c> recommendation position.</param>
	public static Vector2 GetConerSafeZonePos( int coner_idx , bool Recommendation_pos = false )
	{
		Vector2 ret = Vector2.zero;

		float safe_rate = 0.95f;
		if(Recommendation_pos){
			safe_rate = 0.95f;
		}

		// With a 0.95 rate the margins are about 96 pixels horizontally and 54 vertically.
		float w_safe_z = 1920 - (1920 * safe_rate );
		float h_safe_z = 1080 - (1080 * safe_rate );

		// Half-extents 960 and 540 put the origin at the screen centre with y pointing up.
		float w = 1920 / 2;
		float h = 1080 / 2;


		// Corners run clockwise from top-left: 0 gives about (-864, 486) and 2 about (864, -486);
		// any other index returns (0, 0).
		switch ( coner_idx ) {
		case 0:
			ret = new Vector2(-w + w_safe_z ,  h - h_safe_z);
			break;
		case 1:
			ret = new Vector2( w - w_safe_z , h - h_safe_z);
			break;
		case 2:
			ret = new Vector2(w - w_safe_z , -h + h_safe_z);
			break;
		case 3:
			ret = new Vector2(-w + w_safe_z , -h + h_safe_z);
			break;
		}

		return ret;
	}


	/// <summary>
	/// Intptrのポインタから 構造体型を取得します
	/// </summary>
	/// <returns>The intptr strct.</returns>
	/// <param name="strptr">Strptr.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static T GetIntptrStrct<T>( IntPtr strptr ) where T : struct
	{
		// A zero pointer logs and returns a default-initialised struct instead of reading memory.
		if ( strptr == System.IntPtr.Zero ) {
			Debug.Log( "INTPTRより構造体を取得できませんでした" );
			// 型指定してインスタンスが生成できれば、どんな型でも返して良し
			return new T();// or Activator.CreateInstance<T>();
		}
		return System.Runtime.InteropServices.Marshal.PtrToStructure<T>(strptr);
	}

	/// <summary>
	/// Intptrのポインタから 文字列型を取得します
	/// </summary>
	/// <returns>The intptr string.</returns>
	/// <param name="strptr">Strptr.</param>
	public static String GetIntptrString( IntPtr strptr )
	{
		// A zero pointer returns an empty string without logging, since it is expected when there
		// is no file.
		if ( strptr == System.IntPtr.Zero ) {
			//ファイルなしのときの為　ログを非表示にしておく
			return "";
		}

		return System.Runtime.InteropServices.Marshal.PtrToStringUni( strptr );
	}

	/// <summary>
	/// aimeのコードを分割
	/// </summary>
	/// <returns>The split aime code.</returns>
	/// <param name="code">Code.</param>
	public static string GetSplitAimeCode(string code)
	{
		// Reads the first 20 characters as five groups of four, e.g. "12345678901234567890"
		// becomes "1234 5678 9012 3456 7890"; input shorter than 20 characters throws once the
		// index passes its end.
		string ret = "";
		int j = 0;
        for (int i = 0; i < 5; i++){
            string code_il = "";
            for (int ii = 0; ii < 4; ii++){
                code_il += code[j].ToString();
		        j++;
            }
            ret += code_il;
		    if(i < 4){
                ret += " ";
		    }
		}
		return ret;
	}
}
