// Stand-in for UnityEngine: the base object with names, life-time, Instantiate, Destroy and lookups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		static int s_NextId = 1;
		int m_Id = s_NextId++;
		string m_Name = "";
		internal bool m_Destroyed;

		public virtual string name { get { return m_Name; } set { m_Name = value ?? ""; } }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() { return m_Id; }
		internal Object CloneShallow() { var o = (Object)MemberwiseClone(); o.m_Id = s_NextId++; o.m_Destroyed = false; return o; }
		/// <summary>
		/// Unity names the type with its namespace here (for example "UnityEngine.GameObject"), but
		/// this stub gives only the short class name, so logged object strings differ from Unity's.
		/// </summary>
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null) || a.m_Destroyed, bn = ReferenceEquals(b, null) || b.m_Destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !(o == null); }
		public override bool Equals(object o) { return o is Object u ? this == u : (o == null && this == null); }
		public override int GetHashCode() { return m_Id; }

		public static void Destroy(Object obj, float t = 0f) { Engine.Destroy(obj, t); }
		/// <summary>
		/// The allowDestroyingAssets flag is ignored. Unity refuses to destroy an asset unless it
		/// is true, but this stub passes every object straight to Engine.DestroyNow.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) { Engine.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.m_Keep = true;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, false); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Clone(original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Engine.Clone(original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			T o = (T)Engine.Clone(original, null, false);
			Transform t = (o as GameObject)?.transform ?? (o as Component)?.transform;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return o;
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			T o = (T)Engine.Clone(original, parent, false);
			Transform t = (o as GameObject)?.transform ?? (o as Component)?.transform;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return o;
		}
		public static Object Instantiate(Object original) { return Engine.Clone(original, null, false); }
		public static Object Instantiate(Object original, Transform parent) { return Engine.Clone(original, parent, false); }

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var list = new List<Object>();
			foreach (GameObject go in Engine.ActiveObjects())
			{
				if (type.IsInstanceOfType(go)) list.Add(go);
				foreach (Component c in go.m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
			}
			return list.ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
	}
}
