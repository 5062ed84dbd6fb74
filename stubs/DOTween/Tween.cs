// Stand-in for DOTween: Tween, Tweener and Sequence, played on the engine clock, with eases and loops.
using System;
using System.Collections.Generic;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public enum LoopType { Restart, Yoyo, Incremental }
	public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
	public enum Ease
	{
		Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
		InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
		InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce,
		Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
	}

	public abstract class Tween
	{
		internal object m_Target;
		internal float m_Duration, m_Elapsed;
		internal int m_Loops = 1, m_CompletedLoops;
		internal LoopType m_LoopType = LoopType.Restart;
		internal Ease m_Ease = Ease.OutQuad;
		internal bool m_Relative;
		internal bool m_Active = true, m_Playing = true, m_Started, m_Completed;
		internal Sequence m_Owner;
		internal TweenCallback onStart, onComplete;

		internal float FullDuration => m_Duration * (m_Loops < 0 ? 1 : m_Loops);
		internal bool TargetGone => m_Target is UnityEngine.Object o && o == null;

		internal abstract void Startup();
		internal abstract void Render(float pos);
		internal virtual void Rewind() { m_Completed = false; m_CompletedLoops = 0; if (m_Started) Render(0f); }

		/// <summary>Moves the tween to the given time since it was started; true once every loop has run.</summary>
		internal bool Goto(float t)
		{
			m_Elapsed = t;
			if (!m_Started) { m_Started = true; Startup(); onStart?.Invoke(); }
			bool done = m_Duration <= 0f || (m_Loops >= 0 && t >= m_Duration * m_Loops);
			int loop; float local;
			if (done) { loop = Math.Max(m_Loops, 1) - 1; local = m_Duration; }
			else { loop = (int)(t / m_Duration); local = t - loop * m_Duration; }
			while (m_CompletedLoops < loop)
			{
				m_CompletedLoops++;
				if (m_LoopType == LoopType.Restart) LoopRestart();
			}
			Render(m_LoopType == LoopType.Yoyo && loop % 2 == 1 ? m_Duration - local : local);
			if (done && !m_Completed) { m_Completed = true; onComplete?.Invoke(); }
			return done;
		}
		internal virtual void LoopRestart() { }

		internal void DoKill()
		{
			if (!m_Active) return;
			m_Active = false;
		}

		internal static float Evaluate(Ease ease, float t)
		{
			if (t <= 0f) return 0f;
			if (t >= 1f) return 1f;
			if (ease == Ease.Unset) ease = Ease.OutQuad;
			if (ease < Ease.InSine || ease > Ease.InOutBounce) return t;
			int family = (ease - Ease.InSine) / 3, kind = (ease - Ease.InSine) % 3;
			if (kind == 0) return In(family, t);
			if (kind == 1) return 1f - In(family, 1f - t);
			return t < 0.5f ? In(family, t * 2f) * 0.5f : 1f - In(family, 2f - t * 2f) * 0.5f;
		}

		static float In(int family, float t)
		{
			switch (family)
			{
				case 0: return 1f - (float)Math.Cos(t * Math.PI / 2);
				case 1: case 2: case 3: case 4: return (float)Math.Pow(t, family + 1);
				case 5: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
				case 6: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
				case 7: return t <= 0f || t >= 1f ? t : -(float)(Math.Pow(2, 10 * (t - 1)) * Math.Sin((t - 1.075) * 2 * Math.PI / 0.3));
				case 8: return t * t * (2.70158f * t - 1.70158f);
				default: return 1f - BounceOut(1f - t);
			}
		}

		static float BounceOut(float t)
		{
			if (t < 1 / 2.75f) return 7.5625f * t * t;
			if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
			if (t < 2.5 / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
			t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
		}
	}

	/// <summary>A tween of one value: Startup reads the start value, Render writes the eased value.</summary>
	public class Tweener : Tween
	{
		internal Action<bool> m_Init;
		internal Action<float> m_Apply;

		internal Tweener(object target, float duration) { m_Target = target; m_Duration = duration; }
		internal override void Startup() { m_Init?.Invoke(m_Relative); }
		internal override void Render(float pos)
		{
			if (TargetGone) return;
			m_Apply?.Invoke(m_Duration <= 0f ? 1f : Evaluate(m_Ease, pos / m_Duration));
		}
	}

	/// <summary>A timeline of nested tweens and callbacks, each at its start time.</summary>
	public sealed class Sequence : Tween
	{
		internal sealed class Item { public float at; public Tween tween; public TweenCallback call; public bool fired; }
		internal readonly List<Item> m_Items = new List<Item>();
		float m_LastStart;

		internal Sequence() { m_Ease = Ease.Linear; }

		internal Sequence Add(float at, Tween t, TweenCallback call)
		{
			if (t != null)
			{
				if (!t.m_Active || t.m_Owner != null) return this;
				t.m_Owner = this;
				DOTween.s_Tweens.Remove(t);
			}
			var item = new Item { at = at, tween = t, call = call };
			int i = m_Items.Count;
			while (i > 0 && m_Items[i - 1].at > at) i--;
			m_Items.Insert(i, item);
			if (t != null) { m_LastStart = at; m_Duration = Math.Max(m_Duration, at + t.FullDuration); }
			return this;
		}

		public Sequence Append(Tween t) { return Add(m_Duration, t, null); }
		public Sequence Join(Tween t) { return Add(m_LastStart, t, null); }
		public Sequence Insert(float atPosition, Tween t) { return Add(atPosition, t, null); }
		public Sequence AppendInterval(float interval) { m_Duration += interval; return this; }
		public Sequence AppendCallback(TweenCallback callback) { return Add(m_Duration, null, callback); }
		public Sequence PrependInterval(float interval)
		{
			foreach (Item it in m_Items) it.at += interval;
			m_Duration += interval; m_LastStart += interval;
			return this;
		}

		internal override void Startup()
		{
			if (m_Relative) foreach (Item it in m_Items) if (it.tween != null) it.tween.m_Relative = true;
		}

		internal override void Render(float pos)
		{
			if (m_Ease != Ease.Linear && m_Duration > 0f) pos = Evaluate(m_Ease, pos / m_Duration) * m_Duration;
			foreach (Item it in m_Items)
			{
				if (!m_Active) return;
				if (it.call != null) { if (!it.fired && pos >= it.at) { it.fired = true; it.call(); } continue; }
				Tween t = it.tween;
				float local = pos - it.at;
				if (!t.m_Active || t.TargetGone || (local < 0f && !t.m_Started) || (t.m_Completed && local >= t.FullDuration)) continue;
				t.Goto(Math.Min(Math.Max(local, 0f), t.FullDuration));
			}
		}

		internal override void LoopRestart()
		{
			for (int i = m_Items.Count - 1; i >= 0; i--)
			{
				m_Items[i].fired = false;
				if (m_Items[i].tween != null && !m_Items[i].tween.TargetGone) m_Items[i].tween.Rewind();
			}
		}
		internal override void Rewind() { base.Rewind(); LoopRestart(); }
	}
}
