// Stand-in for DOTween: the DOTween entry points and the hidden component that ticks every tween each frame.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>Lives on the hidden "[DOTween]" object; its Update advances every playing tween.</summary>
	public class DOTweenComponent : MonoBehaviour
	{
		public void Update() { DOTween.Tick(Time.deltaTime); }
	}

	public static class DOTween
	{
		public static DOTweenComponent instance;
		internal static readonly List<Tween> s_Tweens = new List<Tween>();

		/// <summary>Registers a new top-level tween, creating the driver object on first use.</summary>
		internal static T Register<T>(T t) where T : Tween
		{
			if (instance == null)
			{
				var go = new GameObject("[DOTween]");
				go.hideFlags = HideFlags.HideAndDontSave;
				UnityEngine.Object.DontDestroyOnLoad(go);
				instance = go.AddComponent<DOTweenComponent>();
			}
			s_Tweens.Add(t);
			return t;
		}

		internal static void Tick(float dt)
		{
			foreach (Tween t in s_Tweens.ToArray())
			{
				if (!t.m_Active || t.m_Owner != null) continue;
				if (t.TargetGone) { t.DoKill(); continue; }
				if (!t.m_Playing) continue;
				if (t.Goto(t.m_Elapsed + dt)) t.DoKill();
			}
			s_Tweens.RemoveAll(t => !t.m_Active || t.m_Owner != null);
		}

		public static Sequence Sequence() { return Register(new Sequence()); }

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			var t = new Tweener(setter.Target, duration);
			float from = 0f, to = endValue;
			t.m_Init = rel => { from = getter(); to = rel ? from + endValue : endValue; };
			t.m_Apply = k => setter(from + (to - from) * k);
			return Register(t);
		}

		static int Each(Func<Tween, bool> match, Action<Tween> act)
		{
			int n = 0;
			foreach (Tween t in s_Tweens.ToArray()) if (t.m_Active && t.m_Owner == null && match(t)) { act(t); n++; }
			return n;
		}

		public static int Kill(object targetOrId, bool complete = false)
		{
			return Each(t => Equals(t.m_Target, targetOrId), t => t.Kill(complete));
		}
		public static int KillAll(bool complete = false) { return Each(t => true, t => t.Kill(complete)); }
		public static int PauseAll() { return Each(t => t.m_Playing, t => t.m_Playing = false); }
		public static int PlayAll() { return Each(t => !t.m_Playing, t => t.m_Playing = true); }
	}
}
