// Stand-in for UnityEngine: GameObject with its components, active flags, tags, layers and lookups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_Keep, m_IsAsset;
		internal bool m_ActiveSelf = true;
		RectTransform m_Transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_IsAsset = Engine.s_BuildingAsset;
			// Every object gets a RectTransform here, whereas Unity gives a plain Transform to
			// objects that are not UI.
			m_Transform = new RectTransform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			Engine.Register(this);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform => m_Transform;
		public GameObject gameObject => this;
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed) return false;
				Transform t = m_Transform;
				for (; t.m_Parent is Transform p; t = p) if (!t.m_GameObject.m_ActiveSelf) return false;
				return t.m_GameObject.m_ActiveSelf && !t.m_GameObject.m_IsAsset;
			}
		}
		/// <summary>
		/// An undefined tag here just gives false, whereas Unity reports an error for a tag it does
		/// not know.
		/// </summary>
		public bool CompareTag(string t) { return tag == t; }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value; Engine.s_TreeVersion++;
			if (was != activeInHierarchy) Engine.ActiveChanged(this, !was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform) || type == typeof(RectTransform)) return m_Transform;
			return Attach((Component)Activator.CreateInstance(type, true));
		}
		internal Component Attach(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c); Engine.s_TreeVersion++;
			if (c is Collider2D col) Collider2D.s_All.Add(col);
			Engine.ComponentAdded(c);
			return c;
		}

		internal IEnumerable<Component> Live => m_Components.Where(c => !c.m_Destroyed);
		public Component GetComponent(Type type) { return Live.FirstOrDefault(type.IsInstanceOfType); }
		public T GetComponent<T>() { return Live.OfType<T>().FirstOrDefault(); }
		public Component GetComponent(string type) { return Live.FirstOrDefault(c => c.GetType().Name == type); }
		public bool TryGetComponent<T>(out T c) { c = GetComponent<T>(); return c != null; }
		public T[] GetComponents<T>() { return Live.OfType<T>().ToArray(); }
		public Component[] GetComponents(Type type) { return Live.Where(type.IsInstanceOfType).ToArray(); }
		public void GetComponents<T>(List<T> list) { list.Clear(); list.AddRange(Live.OfType<T>()); }

		internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
		{
			// Collected into one list in a single walk: a nested iterator per level costs a step per
			// ancestor for every object, which a full board of pieces makes slow.
			var list = new List<GameObject>();
			AddSelfAndDescendants(list, includeInactive);
			return list;
		}
		void AddSelfAndDescendants(List<GameObject> list, bool includeInactive)
		{
			if (m_Destroyed || (!includeInactive && !m_ActiveSelf)) return;
			list.Add(this);
			foreach (Transform c in m_Transform.m_Children) c.gameObject.AddSelfAndDescendants(list, includeInactive);
		}
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public Component GetComponentInChildren(Type type, bool includeInactive = false) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return new T[0];
			return SelfAndDescendants(includeInactive).SelectMany(g => g.Live.OfType<T>()).ToArray();
		}
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return GetComponentsInChildren<Component>(includeInactive).Where(type.IsInstanceOfType).ToArray();
		}
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> list) { list.Clear(); list.AddRange(GetComponentsInChildren<T>(includeInactive)); }
		public T GetComponentInParent<T>() { return GetComponentsInParent<T>().FirstOrDefault(); }
		public T GetComponentInParent<T>(bool includeInactive) { return GetComponentsInParent<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			for (Transform t = m_Transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.Live.OfType<T>());
			return list.ToArray();
		}

		public void SendMessage(string method) { SendMessage(method, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, object value) { SendMessage(method, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, SendMessageOptions options) { SendMessage(method, null, options); }
		public void SendMessage(string method, object value, SendMessageOptions options)
		{
			bool found = false;
			foreach (Component c in Live.ToArray())
				if (c is MonoBehaviour mb) found |= Engine.Invoke(mb, method, value);
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + method + " has no receiver!");
		}
		public void BroadcastMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			// The options argument is ignored, so nothing is logged when no object has a receiver,
			// whereas Unity logs an error for RequireReceiver.
			foreach (GameObject g in SelfAndDescendants(false).ToArray()) g.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string path = name.TrimStart('/');
				int i = path.IndexOf('/');
				string root = i < 0 ? path : path.Substring(0, i);
				foreach (GameObject g in Engine.Roots())
					if (g.name == root && g.activeInHierarchy)
					{
						if (i < 0) return g;
						Transform t = g.transform.Find(path.Substring(i + 1));
						if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
					}
				return null;
			}
			return Engine.ActiveObjects().FirstOrDefault(g => g.name == name);
		}
	}
}
