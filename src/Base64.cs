/*
 * Converts between objects, JSON, UTF-8 bytes and Base64 text. GetByteData serialises with
 * JsonUtility and then encodes as UTF-8, while Encorde64 and Decode64 wrap Convert's Base64 around
 * UTF-8 strings.
 */
using UnityEngine;

using System;
using System.Text;

public class Base64
{
    public static byte[] GetByteData<T>(T src_data)
    {
        string s = JsonUtility.ToJson( src_data );
        return Encoding.UTF8.GetBytes( s );
    }

    public static string GetByteArrayToString(byte[] src_data)
    {
        return Encoding.UTF8.GetString( src_data );
    }

    /// <summary>
    /// エンコード
    /// </summary>
    /// <param name="src">エンコードする文字列</param>
    /// <returns>エンコードされた文字列</returns>
    public static string Encorde64(string src)
    {
	    return System.Convert.ToBase64String( Encoding.UTF8.GetBytes( src ) );
    }

    /// <summary>
    /// デコード
    /// </summary>
    /// <param name="src64">デコードする文字列</param>
    /// <returns>デコードされた文字列</returns>
    public static string Decode64(string src64)
    {
    	//ダブルコートが入っていてもデコードできるようにした
		src64 = src64.Replace("\"", "");
        // Because double quotes are removed first, a Base64 value still wrapped in JSON quotes
        // decodes the same as the bare value.
        return Encoding.UTF8.GetString( System.Convert.FromBase64String( src64 ) );
    }
}
