// Stand-in for UnityEngine: Time, Debug, Application, Resources, assets and the editor attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime => Engine.FrameTime;
		public static float time => (float)Engine.s_Time;
		public static int frameCount => Engine.s_Frame;
	}

	public static class Debug
	{
		/// <summary>
		/// Always true here, whereas Unity gives true only in the editor or in a development build.
		/// </summary>
		public static bool isDebugBuild => true;
		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Console.WriteLine(message); }
		public static void LogFormat(string format, params object[] args) { Console.WriteLine(format, args); }
		public static void LogWarning(object message) { Console.WriteLine("[warning] " + message); }
		public static void LogError(object message) { Console.WriteLine("[error] " + message); }
		public static void LogException(Exception e) { Console.WriteLine("[exception] " + e); }
		/// <summary>
		/// Empty, where Unity pauses the editor.
		/// </summary>
		public static void Break() { }
		public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
	}


	public static class Application
	{
		/// <summary>
		/// A fixed string, where Unity returns the version set in the project.
		/// </summary>
		public static string version => "1.0";
		public static bool isEditor => false;
		public static void Quit() { Engine.Quit(); }
		/// <summary>
		/// The exit code is dropped, unlike Unity, which hands it to the process.
		/// </summary>
		public static void Quit(int exitCode) { Engine.Quit(); }
	}

	public static class Cursor { public static bool visible { get; set; } = true; }

	// ---- assets ----
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		public TextAsset(byte[] bytes) { m_Bytes = bytes; }
		public string text => Encoding.UTF8.GetString(m_Bytes);
		public byte[] bytes => m_Bytes;
	}
	public class Texture : Object { public int width { get; set; } = 1; public int height { get; set; } = 1; }
	public class Texture2D : Texture { public Texture2D(int w, int h) { width = w; height = h; } }
	/// <summary>A blank placeholder for art: only its name and size.</summary>
	public class Sprite : Object
	{
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
	}
	/// <summary>A silent placeholder for sound: only its name and length.</summary>
	public class AudioClip : Object { public float length { get; set; } = 1f; }
	public class Font : Object { }
	public class Material : Object { }
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
	}

	/// <summary>
	/// Loads by name from src/Resources/ (copied beside the program): text and bytes as TextAsset, prefabs from
	/// the project's prefab build methods marked [PrefabBuilder("path")], art and sound as blank placeholders.
	/// </summary>
	public static class Resources
	{
		static Dictionary<string, MethodInfo> s_Builders;
		static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
		static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type type)
		{
			// Sprites, clips, fonts and textures come back as blank objects for any path, even one
			// with no file. Unity returns null for a missing asset.
			if (type == typeof(Sprite)) return new Sprite { name = Path.GetFileName(path) };
			if (type == typeof(AudioClip)) return new AudioClip { name = Path.GetFileName(path) };
			if (type == typeof(Font)) return new Font { name = Path.GetFileName(path) };
			if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(1, 1) { name = Path.GetFileName(path) };
			if (type != typeof(TextAsset))
			{
				GameObject prefab = LoadPrefab(path);
				if (prefab != null || type == typeof(GameObject)) return prefab;
			}
			string file = FindFile(path);
			// An untyped load of a name without a slash that finds no file gives a Font here,
			// where Unity gives null.
			if (file == null) return type == typeof(Object) && IsFontName(path) ? new Font { name = path } : null;
			return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
		}
		static bool IsFontName(string path) { return !path.Contains("/"); }
		public static Object GetBuiltinResource(Type type, string path) { return Load(path, type); }

		static string FindFile(string path)
		{
			string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			string stem = Path.GetFileName(path);
			return Directory.GetFiles(dir).Where(f => !f.EndsWith(".cs")).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == stem || Path.GetFileName(f) == stem);
		}

		static GameObject LoadPrefab(string path)
		{
			if (s_Prefabs.TryGetValue(path, out GameObject go) && go != null) return go;
			if (s_Builders == null)
			{
				s_Builders = new Dictionary<string, MethodInfo>();
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types; try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
					foreach (Type t in types)
						foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
							foreach (PrefabBuilderAttribute at in m.GetCustomAttributes<PrefabBuilderAttribute>()) s_Builders[at.Path] = m;
				}
			}
			if (!s_Builders.TryGetValue(path, out MethodInfo b)) return null;
			bool building = Engine.s_BuildingAsset;
			Engine.s_BuildingAsset = true;
			try { go = Engine.MakeAsset((GameObject)b.Invoke(null, b.GetParameters().Length == 1 ? new object[] { path } : null)); }
			finally { Engine.s_BuildingAsset = building; }
			go.name = Path.GetFileName(path);
			Engine.Unroot(go);
			return s_Prefabs[path] = go;
		}
	}

	/// <summary>Marks a static method that builds the prefab that Resources.Load finds under the given path; a method with one string parameter gets the path.</summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class PrefabBuilderAttribute : Attribute { public readonly string Path; public PrefabBuilderAttribute(string path) { Path = path; } }

	// ---- attributes ----
	[AttributeUsage(AttributeTargets.Method)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	public class PropertyAttribute : Attribute { }
	public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type t) { } }
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }
	public struct Scene { public string name { get; internal set; } public bool IsValid() { return !string.IsNullOrEmpty(name); } }

	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static void LoadScene(string name) { Engine.RequestScene(name); }
		/// <summary>
		/// The mode is ignored: an Additive load goes through the same request as Single, and
		/// OnLoaded always reports Single.
		/// </summary>
		public static void LoadScene(string name, LoadSceneMode mode) { Engine.RequestScene(name); }
		internal static void OnLoaded(string name) { sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single); }
	}
}
