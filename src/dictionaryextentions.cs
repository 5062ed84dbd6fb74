/*
 * Adds a push extension to any dictionary that stores a value under a key and replaces an existing
 * value, where Add would throw on a duplicate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class DictionaryExtentions
{
    /// <summary>
    /// 辞書型に追加
    /// </summary>
    /// <param name="self">Self.</param>
    /// <param name="k">key</param>
    /// <param name="item">Item.</param>
    public static void push<Tkey ,Tvalue>(this IDictionary<Tkey , Tvalue> self, Tkey k, Tvalue item) {
		self[k] = item;
	}
}
