// Stand-in for the Unity player: the object registry, life-cycle messages, the fixed 1/60 s player loop,
// coroutines, Invoke, deferred Destroy, Instantiate's copying, scene loading and the input script.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal class Invocation { public string method; public double at; public float repeat; }

		static readonly List<GameObject> s_Roots = new List<GameObject>();
		static readonly List<(Object obj, double at)> s_PendingDestroy = new List<(Object, double)>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
		internal static double s_Time;
		internal static int s_Frame;
		internal static bool s_Quit;
		internal static string s_PendingScene;
		internal static string s_ActiveScene = "";
		static bool s_Initialized;

		/// <summary>
		/// Each Step advances the clock by exactly this amount, however long the frame really took,
		/// whereas Unity's frame time follows real time.
		/// </summary>
		public const float FrameTime = 1f / 60f;
		/// <summary>Called when a scene's object is built, before its components wake: the scene file's part.</summary>
		public static event Action<string, GameObject> SceneBuilding;
		/// <summary>Input-script commands that the engine itself does not handle (coin, card ...).</summary>
		public static event Action<string[]> Command;
		public static bool QuitRequested => s_Quit;

		// ---- registry ----
		internal static void Register(GameObject go) { s_TreeVersion++; if (!s_Roots.Contains(go)) s_Roots.Add(go); }
		internal static void Unroot(GameObject go) { s_TreeVersion++; s_Roots.Remove(go); }
		/// <summary>Bumped by every change of which objects and components are live and active, so the walk of them is redone only then.</summary>
		internal static int s_TreeVersion;
		static int s_ActiveVersion = -1;
		static GameObject[] s_Active;
		static MonoBehaviour[] s_Behaviours;
		internal static IEnumerable<GameObject> Roots() { return s_Roots.Where(g => !g.m_Destroyed && !g.m_IsAsset).ToArray(); }
		/// <summary>The objects active in the hierarchy: inactive branches are not walked.</summary>
		internal static IEnumerable<GameObject> ActiveObjects()
		{
			if (s_ActiveVersion != s_TreeVersion)
			{
				s_ActiveVersion = s_TreeVersion;
				s_Active = Roots().SelectMany(g => g.SelfAndDescendants(false)).ToArray();
				s_Behaviours = s_Active.SelectMany(g => g.Live.OfType<MonoBehaviour>()).ToArray();
			}
			return s_Active;
		}
		/// <summary>Set while a prefab is built: its objects are assets and do not wake.</summary>
		internal static bool s_BuildingAsset;
		/// <summary>Takes a built object out of the scene as an asset (a prefab): it never wakes or updates.</summary>
		public static GameObject MakeAsset(GameObject go) { s_TreeVersion++; go.m_IsAsset = true; return go; }

		// ---- messages ----
		internal static MethodInfo FindMethod(Type type, string name)
		{
			if (s_Methods.TryGetValue((type, name), out MethodInfo m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod)
					.OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			return s_Methods[(type, name)] = m;
		}

		internal static bool Invoke(MonoBehaviour mb, string name, object arg = null)
		{
			MethodInfo m = FindMethod(mb.GetType(), name);
			if (m == null) return false;
			try
			{
				object r = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
				if (r is IEnumerator e && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			return true;
		}

		static void Wake(MonoBehaviour mb)
		{
			if (mb.m_Destroyed || !mb.gameObject.activeInHierarchy) return;
			if (!mb.m_Awoken) { mb.m_Awoken = true; Invoke(mb, "Awake"); }
			if (!mb.m_Destroyed && mb.enabled && !mb.m_OnEnabled && mb.gameObject.activeInHierarchy) { mb.m_OnEnabled = true; Invoke(mb, "OnEnable"); }
		}

		static void Sleep(MonoBehaviour mb, bool stopCoroutines)
		{
			if (mb.m_OnEnabled) { mb.m_OnEnabled = false; Invoke(mb, "OnDisable"); }
			if (stopCoroutines) mb.StopAllCoroutines();
		}

		internal static void ComponentAdded(Component c) { if (c is MonoBehaviour mb) Wake(mb); }

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			foreach (GameObject g in go.SelfAndDescendants(true).ToArray())
				foreach (MonoBehaviour mb in g.Live.OfType<MonoBehaviour>().ToArray())
				{
					if (nowActive) Wake(mb);
					else if (!g.activeInHierarchy) Sleep(mb, true);
				}
		}

		internal static void EnabledChanged(Behaviour b, bool value)
		{
			if (!(b is MonoBehaviour mb) || !b.gameObject.activeInHierarchy) return;
			if (value) Wake(mb); else Sleep(mb, false);
		}

		// ---- destroy ----
		internal static void Destroy(Object obj, float t)
		{
			if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
			s_PendingDestroy.Add((obj, s_Time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
			s_TreeVersion++;
			if (obj is GameObject go)
			{
				foreach (GameObject g in go.SelfAndDescendants(true).Reverse().ToArray())
				{
					foreach (Component c in g.Live.ToArray()) KillComponent(c);
					g.m_Destroyed = true;
				}
				if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
				s_Roots.Remove(go);
			}
			else if (obj is Transform) DestroyNow(((Component)obj).gameObject);
			else if (obj is Component c) { KillComponent(c); c.gameObject.m_Components.Remove(c); }
			else obj.m_Destroyed = true;
		}

		static void KillComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				Sleep(mb, true);
				mb.CancelInvoke();
				if (mb.m_Awoken) Invoke(mb, "OnDestroy");
			}
			c.m_Destroyed = true;
		}

		static void FlushDestroys(bool all)
		{
			foreach (var p in s_PendingDestroy.ToArray())
				if (all || p.at <= s_Time + 1e-9) { s_PendingDestroy.Remove(p); DestroyNow(p.obj); }
		}

		// ---- Instantiate: a copy of the hierarchy with references inside it pointed at the copies ----
		internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(original, null)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null) return original.CloneShallow();
			var map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(src, map);
			foreach (Object o in map.Values) if (o is Component c && !(c is Transform)) Remap(c, map);
			copy.transform.SetParent(parent, worldPositionStays);
			copy.m_IsAsset = false; s_TreeVersion++;
			if (src.activeSelf) copy.SetActive(true);
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name);
			go.m_ActiveSelf = false;
			go.tag = src.tag; go.layer = src.layer;
			map[src] = go;
			var st = (RectTransform)src.transform; var dt = (RectTransform)go.transform;
			dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
			dt.anchorMin = st.anchorMin; dt.anchorMax = st.anchorMax; dt.pivot = st.pivot; dt.sizeDelta = st.sizeDelta;
			map[st] = dt;
			foreach (Component c in src.Live.ToArray())
			{
				if (c is Transform) continue;
				var n = (Component)c.CloneShallow();
				if (n is MonoBehaviour mb) { mb.m_Awoken = mb.m_Started = mb.m_OnEnabled = false; mb.m_Coroutines = new List<Coroutine>(); mb.m_Invokes = new List<Invocation>(); }
				map[c] = n;
				go.Attach(n);
			}
			foreach (Transform child in st.m_Children.ToArray())
			{
				GameObject cc = CopyTree(child.gameObject, map);
				cc.m_ActiveSelf = child.gameObject.activeSelf; s_TreeVersion++;
				cc.transform.m_Parent = dt; Transform.s_Version++; dt.m_Children.Add(cc.transform); s_Roots.Remove(cc);
			}
			return go;
		}

		static void Remap(Component c, Dictionary<Object, Object> map)
		{
			for (Type t = c.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly && f.DeclaringType.Assembly == typeof(Engine).Assembly) continue;
					object v = f.GetValue(c);
					if (v is Object o) { if (map.TryGetValue(o, out Object n)) f.SetValue(c, n); }
					else if (v is Array a && f.FieldType.IsArray)
					{
						var b = (Array)a.Clone();
						for (int i = 0; i < b.Length; i++) if (b.GetValue(i) is Object e && map.TryGetValue(e, out Object n)) b.SetValue(n, i);
						f.SetValue(c, b);
					}
					else if (v is IList l && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
					{
						var b = (IList)Activator.CreateInstance(f.FieldType);
						foreach (object e in l) b.Add(e is Object eo && map.TryGetValue(eo, out Object n) ? n : e);
						f.SetValue(c, b);
					}
				}
		}

		// ---- the player loop ----
		static void Init()
		{
			if (s_Initialized) return;
			s_Initialized = true;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				foreach (Type t in SafeTypes(a))
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null) m.Invoke(null, null);
		}

		static IEnumerable<Type> SafeTypes(Assembly a)
		{
			try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
		}

		static IEnumerable<MonoBehaviour> Behaviours()
		{
			ActiveObjects();
			return s_Behaviours;
		}

		/// <summary>Runs one frame of 1/60 s: input, FixedUpdate, Start, Update, coroutines, LateUpdate, end of frame, destroys, scene load.</summary>
		public static void Step()
		{
			Init();
			s_Frame++;
			s_Time += FrameTime;
			RunInput();
			// FixedUpdate runs exactly once per frame here, whereas Unity runs it zero or more
			// times a frame as fixed-step time builds up.
			foreach (MonoBehaviour mb in Behaviours()) if (mb.m_Started && mb.isActiveAndEnabled) Invoke(mb, "FixedUpdate");
			foreach (MonoBehaviour mb in Behaviours())
				if (!mb.m_Started && mb.isActiveAndEnabled && !mb.m_Destroyed) { mb.m_Started = true; Invoke(mb, "Start"); }
			foreach (MonoBehaviour mb in Behaviours()) if (mb.m_Started && mb.isActiveAndEnabled) Invoke(mb, "Update");
			foreach (MonoBehaviour mb in Behaviours()) RunInvokes(mb);
			foreach (MonoBehaviour mb in Behaviours()) RunCoroutines(mb, false);
			foreach (MonoBehaviour mb in Behaviours()) if (mb.m_Started && mb.isActiveAndEnabled) Invoke(mb, "LateUpdate");
			foreach (MonoBehaviour mb in Behaviours()) RunCoroutines(mb, true);
			FlushDestroys(false);
			if (s_PendingScene != null) LoadPendingScene();
		}

		/// <summary>Runs frames until the given count is reached or the game quits; with maxFps above 0, no faster than that many frames a wall-clock second, as the player runs in real time.</summary>
		public static void Run(int frames, double maxFps = 0)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			double next = 0;
			for (int i = 0; i < frames && !s_Quit; i++)
			{
				Step();
				if (maxFps <= 0) continue;
				// A slow frame is not made up for by a burst of fast ones after it.
				next = System.Math.Max(next + 1 / maxFps, clock.Elapsed.TotalSeconds - 1 / maxFps);
				double ahead = next - clock.Elapsed.TotalSeconds;
				if (ahead > 0) System.Threading.Thread.Sleep(System.TimeSpan.FromSeconds(ahead));
			}
			if (!s_Quit) Quit();
		}

		internal static void Quit()
		{
			if (s_Quit) return;
			s_Quit = true;
			foreach (MonoBehaviour mb in Behaviours()) Invoke(mb, "OnApplicationQuit");
		}

		static void RunCoroutines(MonoBehaviour mb, bool endOfFrame)
		{
			foreach (Coroutine co in mb.m_Coroutines.ToArray())
			{
				if (co.m_Done || mb.m_Destroyed || !mb.gameObject.activeInHierarchy) continue;
				if (co.Ready(endOfFrame)) co.Step();
			}
			mb.m_Coroutines.RemoveAll(c => c.m_Done);
		}

		static void RunInvokes(MonoBehaviour mb)
		{
			foreach (Invocation inv in mb.m_Invokes.ToArray())
			{
				if (inv.at > s_Time + 1e-9 || mb.m_Destroyed) continue;
				if (inv.repeat > 0) inv.at += inv.repeat; else mb.m_Invokes.Remove(inv);
				Invoke(mb, inv.method);
			}
		}

		// ---- scenes ----
		internal static void RequestScene(string name)
		{
			s_PendingScene = name;
		}

		static void LoadPendingScene()
		{
			string name = s_PendingScene;
			s_PendingScene = null;
			foreach (GameObject g in Roots()) if (!g.m_Keep) DestroyNow(g);
			FlushDestroys(true);
			s_ActiveScene = name;
			var go = new GameObject(name);
			go.m_ActiveSelf = false; s_TreeVersion++;
			Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes)
				.FirstOrDefault(t => t.Name == "Scene" + name && typeof(MonoBehaviour).IsAssignableFrom(t));
			if (type != null) go.AddComponent(type);
			SceneBuilding?.Invoke(name, go);
			go.SetActive(true);
			SceneManagement.SceneManager.OnLoaded(name);
		}

		// ---- the input script: lines "FRAME command args" ----
		static readonly SortedDictionary<int, List<string[]>> s_Script = new SortedDictionary<int, List<string[]>>();
		static readonly HashSet<string> s_Held = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		static readonly HashSet<string> s_Down = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		static readonly HashSet<string> s_Up = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Reads an input script; blank lines and lines starting with # are skipped.</summary>
		public static void LoadInput(TextReader reader)
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (w.Length < 2 || w[0].StartsWith("#")) continue;
				if (!int.TryParse(w[0], out int frame)) { Debug.LogWarning("input: bad line '" + line + "'"); continue; }
				if (!s_Script.TryGetValue(frame, out var list)) s_Script[frame] = list = new List<string[]>();
				list.Add(w.Skip(1).ToArray());
			}
		}

		public static bool KeyHeld(string key) { return s_Held.Contains(key); }
		public static bool KeyDown(string key) { return s_Down.Contains(key); }
		public static bool KeyUp(string key) { return s_Up.Contains(key); }

		static void RunInput()
		{
			s_Down.Clear(); s_Up.Clear();
			if (!s_Script.TryGetValue(s_Frame, out var list)) return;
			s_Script.Remove(s_Frame);
			foreach (string[] w in list)
			{
				switch (w[0].ToLowerInvariant())
				{
					case "down": if (w.Length > 1 && s_Held.Add(w[1])) s_Down.Add(w[1]); break;
					case "up": if (w.Length > 1 && s_Held.Remove(w[1])) s_Up.Add(w[1]); break;
					case "dump": Dump(Console.Out); break;
					case "quit": Quit(); break;
					case "click": if (w.Length > 1) Click(w[1]); break;
					default: Command?.Invoke(w); break;
				}
			}
		}

		/// <summary>A pointer click on the first active, interactable button of that name.</summary>
		static void Click(string name)
		{
			UI.Button button = ActiveObjects().Where(g => g.name == name).Select(g => g.GetComponent<UI.Button>()).FirstOrDefault(b => b != null && b.interactable);
			if (button != null) button.onClick.Invoke();
		}

		/// <summary>Prints the active objects' tree with what each component shows (a Text's string, an Image's sprite).</summary>
		public static void Dump(TextWriter o)
		{
			o.WriteLine("[dump] frame " + s_Frame + " scene " + s_ActiveScene);
			foreach (GameObject g in Roots()) DumpTree(o, g, 1);
		}

		static void DumpTree(TextWriter o, GameObject g, int depth)
		{
			if (!g.activeInHierarchy) return;
			var parts = g.Live.Select(c => c.Describe()).Where(d => !string.IsNullOrEmpty(d));
			o.WriteLine(new string(' ', depth * 2) + g.name + string.Concat(parts.Select(p => " " + p)));
			foreach (Transform c in g.transform.m_Children.ToArray()) DumpTree(o, c.gameObject, depth + 1);
		}
	}
}
