// Stand-in for the arcade platform library (apm.dll): DllManager hands out its functions by delegate type name, backed by a small simulated cabinet (switches from the engine's keys, coins and credits, play sequence, the bookkeeping in a file in the system folder); authentication is never granted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine;

public class DllManager : IDisposable
{
	/// <summary>The cabinet switches in the platform's order (Test, Service, Up, Down, Left, Right, Start, Push01..08, Home) as input-script key names.</summary>
	public static readonly string[] SwitchKeys = { "F1", "F2", "UpArrow", "DownArrow", "LeftArrow", "RightArrow", "Return", "Z", "X", "C", "V", "A", "S", "D", "F", "Escape" };

	static uint s_Credit;
	static Delegate s_CoinHook;
	static bool s_Playing;
	static readonly IntPtr s_Bookkeeping = System.Runtime.InteropServices.Marshal.AllocHGlobal(4);
	static readonly Dictionary<string, Func<object[], object>> s_Functions = new Dictionary<string, Func<object[], object>>();
	static readonly Dictionary<string, IntPtr> s_Strings = new Dictionary<string, IntPtr>();

	static DllManager()
	{
		Engine.Command += w => { if (w[0].Equals("coin", StringComparison.OrdinalIgnoreCase)) InsertCoin(); };
		Func<object[], string> key = a => SwitchKeys[Convert.ToInt32(a[0])];
		Add("Core_execute", a => null);
		Add("Core_isExitNeeded", a => Engine.QuitRequested);
		Add("Core_exitGame", a => { Application.Quit(); return true; });
		Add("Input_isOn", a => Engine.KeyHeld(key(a)));
		Add("Input_isOnNow", a => Engine.KeyDown(key(a)));
		Add("Input_isOffNow", a => Engine.KeyUp(key(a)));
		Add("Input_isFlipNow", a => Engine.KeyDown(key(a)) || Engine.KeyUp(key(a)));
		Add("Credit_getCredit", a => s_Credit);
		Add("Credit_getRemain", a => 0u);
		Add("Credit_getCoinToCredit", a => 1u);
		Add("Credit_getCoinMultipliers", a => 1u);
		Add("Credit_getAddableCoin", a => 99u - s_Credit);
		Add("Credit_isFreePlay", a => false);
		Add("Credit_isZero", a => s_Credit == 0);
		Add("Credit_isGameCostEnough", a => s_Credit >= Convert.ToUInt64(a[0]));
		Add("Credit_payGameCost", a => Pay(Convert.ToUInt64(a[0])));
		Add("Credit_setCoinInHook", a => s_CoinHook = (Delegate)a[0]);
		Add("Credit_resetCoinInHook", a => s_CoinHook = null);
		Add("Credit_toString", a => Text(s_Credit.ToString(), true));
		Add("Error_isOccurred", a => false);
		Add("AllnetAuth_isGood", a => false);
		Add("Sequence_beginPlay", a => s_Playing ? false : (s_Playing = Pay(Convert.ToUInt64(a[3]))));
		Add("Sequence_continuePlay", a => s_Playing && Pay(Convert.ToUInt64(a[3])));
		Add("Sequence_endPlay", a => { bool was = s_Playing; s_Playing = false; if (was) Games++; return was; });
		Add("Sequence_getBookkeeping", a => { System.Runtime.InteropServices.Marshal.WriteInt32(s_Bookkeeping, (int)Games); return s_Bookkeeping; });
		Add("Sequence_clearBackup", a => { Games = 0; return true; });
		Add("ApmSystem_getKeychipId", a => Text("A00E-00000000000"));
		Add("ApmSystem_isDevelop", a => false);
		Add("ApmSystem_getAppRootPath", a => Text(AppRootPath, true));
		Add("Input_isGamepadDetect", a => false);
		Add("Input_setGamepadConfig", a => true);
	}

	/// <summary>The system folder: beside the program, or where the APM_ROOT_PATH setting points; it ends with a separator.</summary>
	static string AppRootPath
	{
		get
		{
			string path = System.IO.Path.GetFullPath(Environment.GetEnvironmentVariable("APM_ROOT_PATH") ?? AppContext.BaseDirectory);
			System.IO.Directory.CreateDirectory(path);
			return path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? path : path + System.IO.Path.DirectorySeparatorChar;
		}
	}

	/// <summary>The bookkeeping's play count, kept in bookkeeping.txt in the system folder.</summary>
	static uint Games
	{
		get { string f = AppRootPath + "bookkeeping.txt"; return System.IO.File.Exists(f) ? uint.Parse(System.IO.File.ReadAllText(f)) : 0u; }
		set { System.IO.File.WriteAllText(AppRootPath + "bookkeeping.txt", value.ToString()); }
	}

	static void Add(string name, Func<object[], object> f) { s_Functions[name] = f; }

	static bool Pay(ulong cost)
	{
		if (s_Credit < cost) return false;
		s_Credit -= (uint)cost;
		return true;
	}

	/// <summary>Keeps each string the library hands out as a native pointer, as the real library does.</summary>
	static IntPtr Text(string s, bool utf16 = false)
	{
		string key = (utf16 ? "W:" : "A:") + s;
		if (!s_Strings.TryGetValue(key, out IntPtr p))
			s_Strings[key] = p = utf16 ? System.Runtime.InteropServices.Marshal.StringToHGlobalUni(s) : System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(s);
		return p;
	}

	/// <summary>A coin drops in: one credit, and the game's coin hook is told to sound it.</summary>
	public static void InsertCoin()
	{
		s_Credit++;
		Debug.Log("[cabinet] coin, credit " + s_Credit);
		if (s_CoinHook != null)
		{
			Type sound = s_CoinHook.GetType().GetMethod("Invoke").GetParameters()[0].ParameterType;
			s_CoinHook.DynamicInvoke(Enum.ToObject(sound, 1));
		}
	}

	public DllManager(string path) { }

	public bool IsValid() { return true; }

	public void Dispose() { }

	/// <summary>The function named like the delegate type, or null when the cabinet does not have it.</summary>
	public T GetDelegate<T>() where T : Delegate
	{
		if (!s_Functions.ContainsKey(typeof(T).Name)) return null;
		MethodInfo invoke = typeof(T).GetMethod("Invoke");
		ParameterExpression[] ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
		ParameterExpression args = Expression.Variable(typeof(object[]), "args");
		var body = new List<Expression>
		{
			Expression.Assign(args, Expression.NewArrayInit(typeof(object), ps.Select(p => (Expression)Expression.Convert(p, typeof(object))))),
		};
		ParameterExpression result = Expression.Variable(typeof(object), "result");
		body.Add(Expression.Assign(result, Expression.Invoke(Expression.Constant(s_Functions[typeof(T).Name]), args)));
		for (int i = 0; i < ps.Length; i++)
			if (ps[i].IsByRef) body.Add(Expression.Assign(ps[i], Expression.Convert(Expression.ArrayIndex(args, Expression.Constant(i)), ps[i].Type)));
		if (invoke.ReturnType != typeof(void)) body.Add(Expression.Convert(result, invoke.ReturnType));
		return Expression.Lambda<T>(Expression.Block(invoke.ReturnType, new[] { args, result }, body), ps).Compile();
	}
}
