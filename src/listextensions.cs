/*
 * JavaScript-style collection helpers. The list extensions add peek, pop, push, concat, indexOf,
 * shift and unshift, and a List subclass adds a length property. Two dictionary types keyed by
 * object return a default value for a missing key instead of throwing, and add or replace on set.
 * JSArray wraps such a table and creates it on first use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

[Serializable]
public class JSArray2<T> : List<T> {
	public int length {
		get {
			return base.Count;
		}
	}
}

public static class ListExtensions
{
	/// <summary>
	/// インデックス0の要素取得
	/// </summary>
	/// <returns>The peek.</returns>
	/// <param name="self">Self.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static T peek<T>(this IList<T> self) {
		// Reads the front without removing it, so peek and shift pair with push as a queue, while
		// pop pairs with push as a stack; an empty list throws.
		return self[0];
	}

	/// <summary>
	/// 配列のインデックス末端の要素取得＋削除
	/// </summary>
	/// <returns>The pop.</returns>
	/// <param name="self">Self.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static T pop<T>(this IList<T> self)
	{
		// Takes and removes the last element; an empty list throws.
		T result = self[ self.Count - 1 ];
		self.RemoveAt( self.Count - 1 );
		return result;
	}

	/// <summary>
	/// リスト追加を行う
	/// </summary>
	/// <param name="self">Self.</param>
	/// <param name="item">Item.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static void push<T>(this IList<T> self, T item)
	{
		self.Add( item );
	}

	/// <summary>
	/// 配列を結合
	/// </summary>
	/// <param name="self">Self.</param>
	/// <param name="item">Item.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static void concat<T>(this IList<T> self , T[] item)
	{
		// Appends in order; unlike the List overload, a null array is not checked.
		for(int i = 0 ; i < item.Length ; i++){
			self.Add(item[i]);
		}
	}
	/// <summary>
	/// リストを結合
	/// </summary>
	/// <param name="self">Self.</param>
	/// <param name="item">Item.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
	public static void concat<T>(this IList<T> self , List<T> item)
	{
        // A null list is ignored and leaves self unchanged.
        if(item == null){
            return;
        }
		for(int i = 0 ; i < item.Count ; i++){
			self.Add(item[i]);
		}
	}

    /// <summary>
    /// インデックスを取得する
    /// </summary>
    /// <param name="self"></param>
    /// <param name="item"></param>
    /// <typeparam name="T"></typeparam>
    public static int indexOf<T>(this IList<T> self , T item)
    {
        for(int i = 0 ; i < self.Count ; i++){
            // Compares with each element's Equals, so the list's elements must be non-null;
            // returns -1 when nothing matches.
            if(self[i].Equals(item)){
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// インデックス0の要素を返し、要素の配列から削除
    /// </summary>
    /// <param name="self"></param>
    /// <typeparam name="T"></typeparam>
    public static T shift<T>(this IList<T> self)
    {
        T result = self[0];
        // Removing index 0 moves every later element down one place.
        self.RemoveAt(0);
		return result;
    }    

    /// <summary>
    /// 引数で指定された値を配列の先頭に追加し、数値型の配列の長さを返す
    /// </summary>
    /// <param name="self"></param>
    /// <param name="item"></param>
    /// <typeparam name="T"></typeparam>
    public static int unshift<T>(this IList<T> self, T item){
        // Returns the new count, e.g. 3 items become 4.
        self.Insert(0, item);
        return self.Count;
    }

}

/// <summary>
/// Dictionary of objects whose indexer returns null for a missing key instead of throwing.
/// </summary>
public class Hashtable : Dictionary<object,object>
{
	public object this[object key] {
		get {
			object ret = null;
			TryGetValue (key, out ret);
			return ret;
		}
		set {
			// Setting a missing key adds it; setting an existing key replaces its value.
			if (this.ContainsKey (key)) {
				base [key] = value;
			} else {
				this.Add (key, value);
			}
		}
	}
	
	public int length {
		get {
			return this.Keys.Count;
		}
	}
	
	public Hashtable (int x) : base (x)
	{
		
	}

	public Hashtable () : base ()
	{
		
	}

	public System.Object Clone() 
	{
		// Returns a plain Dictionary copy of the entries, so the copy loses the null-on-missing
		// indexer and shares the same value objects.
		return new Dictionary<object, object>(this);
	}

	/// <summary>
	/// 指定した文字列を含むキーが存在するならシンクしたキーの値を返す
	/// </summary>
	/// <param name="key"></param>
	/// <returns>指定した比較文字列を含む配列</returns>
	public object FindObjectWithKeyContains(string key)
	{
		// Non-string keys are skipped; returns the value of the first key, in enumeration order,
		// that contains the substring, or null.
		foreach(KeyValuePair<object,object>v in this){
			string k = v.Key as string;
			if(null != k){
				if(k.Contains(key))return v.Value;
			}
		}
		return null;
	}

    /// <summary>
    /// Objct項目 値の配列に へんかん
    /// </summary>
    /// <returns>The T o array.</returns>
	public object[] ToArray()
	{
		// Holds values only, in the dictionary's enumeration order.
		object[] ret = new object[this.Count];
		int i=0;
		foreach(KeyValuePair<object,object>v in this){
			ret[i] = v.Value;
			i++;
		}
		return ret;
	}
}

	

/// <summary>
/// Typed version of Hashtable; a missing key reads as default(T).
/// </summary>
public class MHashtable<T> : Dictionary<object,T>
{
	public T this[object key] {
		get {
			T ret = default( T );
			TryGetValue (key, out ret);
			return ret;
		}
		set {
			if (this.ContainsKey (key)) {
				base [key] = value;
			} else {
				this.Add (key, value);
			}
		}
	}
	
	
	public MHashtable (int x) : base (x)
	{
		
	}
	
	public MHashtable () : base ()
	{
		
	}
	
	public System.Object Clone() 
	{
		return new Dictionary<object, T>(this);
	}

	/// <summary>
	/// 指定した文字列を含むキーが存在するならシンクしたキーの値を返す
	/// </summary>
	/// <param name="key"></param>
	/// <returns>指定した比較文字列を含む配列</returns>
	public T FindObjectWithKeyContains(string key)
	{
		foreach(KeyValuePair<object,T>v in this){
			string k = v.Key as string;
			if(null != k){
				if(k.Contains(key))return v.Value;
			}
		}
		return default( T );
	}

    /// <summary>
    /// 配列項目 配列に へんかん
    /// </summary>
    /// <returns>The T o array.</returns>
	public T[] ToArray()
	{
		T[] ret = new T[this.Count];
		int i=0;
		foreach(KeyValuePair<object,T>v in this){
			ret[i] = v.Value;
			i++;
		}
		return ret;
	}

	/// <summary>
	/// Walks every key to reach the last one in enumeration order, removes it and returns its value
	/// boxed as object; an empty table returns null.
	/// </summary>
	public object pop( )
	{
		if (Count == 0) {
			return null;
		}
		Dictionary<System.Object , T>.KeyCollection KeyCol;
		KeyCol = this.Keys;
		// Count is above zero here, so the loop always replaces this placeholder with a real key.
		System.Object KeyColItem = new System.Object();
		foreach (System.Object KEY in KeyCol) {
			KeyColItem = KEY;
		}
		T value = this[KeyColItem];
		this.Remove( KeyColItem );
		
		return value;
	}
}

public class JSArray{
	private Hashtable _customProperties;

	/// <summary>
	/// Created on first access, so reading through the indexer also creates the table.
	/// </summary>
	public Hashtable customProperties
			{
				get
				{
					if (this._customProperties == null)
					{
						this._customProperties = new Hashtable();
					}
					return this._customProperties;
				}
			}

	public JSArray(){
						
	}

	/// <summary>
	/// Copies each entry into a new table; the values themselves are shared with the source.
	/// </summary>
	public JSArray(JSArray copy)
			{
				if (copy._customProperties != null)
				{
					foreach (KeyValuePair<object, object> current in copy._customProperties)
					{
						this.customProperties[current.Key] = current.Value;
					}
				}
			}
	
	public object this[object i]{
		get{
			return customProperties[i];
		}
		set{
			customProperties[i] = value;
		}
	}

	/// <summary>
	/// Checks the field directly so that asking does not create an empty table.
	/// </summary>
	public bool IsKeyExist(object key)
	{
		if (this._customProperties == null)
		{
			return false;
		}
		return this.customProperties.ContainsKey(key);
	}
}
