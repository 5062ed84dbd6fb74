/*
 * Lists the member names of a class type through reflection and returns them as a string array in
 * whatever order reflection supplies.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;


// リフレクション実行用の便利ユーティリティ
public class ReflectionUtil
{
	//指定のクラスからフィールドメンバー名を列挙 フィールドのみ。 
	//使い方：ReflectionUtil.GetAllFields<クラス>()
	//デフォルトはpublicかつインスタンス。
	public static string[] GetAllFields<C>(BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public) where C : class
	{
		// The default flags give public instance fields only; properties are not fields and are
		// not listed.
		MemberInfo[] arr = typeof(C).GetFields(bindingFlags);

		List<string> list;
		list = new List<string>();
		foreach (MemberInfo info in arr)
		{
			list.Add(info.Name);
		}

		return list.ToArray();
	}
	//指定のクラスからメソッドメンバー名を列挙 メソッドのみ。 
	//使い方：ReflectionUtil.GetAllMethods<クラス>()
	//publicメソッドを列挙する。
	public static string[] GetAllMethods<C>(BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public) where C : class
	{
		// The default flags give public instance methods, including inherited ones such as ToString
		// and property accessors.
		MemberInfo[] arr = typeof(C).GetMethods(bindingFlags);

		List<string> list;
		list = new List<string>();
		foreach (MemberInfo info in arr)
		{
			list.Add(info.Name);
		}
		return list.ToArray();
	}
}
