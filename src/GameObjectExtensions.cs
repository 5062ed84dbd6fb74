/*
 * GameObject helpers for setting a layer on a whole hierarchy, searching upward for a component,
 * searching downward for a named object, and reparenting with a reset local transform.
 */
using UnityEngine;

public static class GameObjectExtensions
{
    /// <summary>
    /// 自身～配下のゲームオブジェクトのLayerを再帰的に設定する
    /// </summary>
    /// <param name="self">GameObject isntance</param>
    /// <param name="layer">Layer Number</param>
    public static void SetLayerRecursively(this GameObject self, int layer)
    {
        self.layer = layer;
        // Depth-first recursion, so every descendant at any depth gets the layer, not only direct
        // children.
        foreach (Transform t in self.transform) {
            SetLayerRecursively (t.gameObject, layer);
        }
    }

	/// <summary>
	/// self以下から指定したクラスの親クラスを探します
	/// </summary>
	/// <returns>The parent object.</returns>
	/// <param name="self">Self.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static T FindParentObject<T>(this GameObject self)
	{
		GameObject gobj = self;
	    T component = default( T );
		
		// Checks self first, then each ancestor up to the root, and returns the first match or the
		// default value.
		while (gobj != null && component == null)
		{
			component = gobj.GetComponent<T>();

			if (gobj.transform.parent != null)
		        gobj = gobj.transform.parent.gameObject;
		    else
		        gobj = null;
		}
	
		return component;
	}

	/// <summary>
	/// self以下から指定された名前のゲームオブジェクトを探します
	/// </summary>
	/// <returns>The descendant.</returns>
	/// <param name="self">Self.</param>
	/// <param name="Name">Name.</param>
	public static GameObject FindDescendant(this GameObject self, string Name)
	{	
		// Direct children are checked before recursing, so a child with the name wins over a
		// deeper match; the search goes depth-first into each child and returns null when nothing
		// matches.
		Transform child = self.transform.Find (Name);
		
		if (child != null)
			return child.gameObject;

		foreach (Transform child2 in self.transform)
		{
			GameObject go = FindDescendant (child2.gameObject, Name);
		    if (go != null)
		        return go;
		}
		
		return null;
	}

    /// <summary>
    /// 指定したゲームオブジェクトのParentを設定する
    /// </summary>
    /// <param name="self">Seldでisntance化したGameObject</param>
    /// <param name="parent">親にする予定のオブジェクト</param>
    public static void SafeSetParent(this GameObject self, GameObject parent)
	{
		var t = self.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		// Only this object takes the parent's layer; its children keep their own.
		self.layer = parent.layer;
	}

	/// <summary>
	/// 親コードを作る場合に親にしたい関数を指定
	/// </summary>
	/// <param name="self">self.</param>
	/// <param name="parent">親</param>
	public static void SafeSetParent(this GameObject self, Component parent)
	{
		self.SafeSetParent(parent.gameObject);
	}
}
