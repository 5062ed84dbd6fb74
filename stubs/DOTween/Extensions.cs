// Stand-in for DOTween: the Transform, Graphic and CanvasGroup shortcuts and the settings and control methods the game chains on tweens.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		static Tweener Make(Transform target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end, Func<Vector3, Vector3> mask = null)
		{
			var t = new Tweener(target, duration);
			Vector3 from = Vector3.zero, to = end;
			t.m_Init = rel => { from = get(); to = rel ? from + end : end; if (mask != null) to = mask(to); };
			t.m_Apply = k => set(Vector3.LerpUnclamped(from, to, k));
			return DOTween.Register(t);
		}

		static Tweener Fade(object target, float duration, Func<float> get, Action<float> set, float end)
		{
			var t = new Tweener(target, duration);
			float from = 0f, to = end;
			t.m_Init = rel => { from = get(); to = rel ? from + end : end; };
			t.m_Apply = k => set(from + (to - from) * k);
			return DOTween.Register(t);
		}

		/// <summary>Fades the graphic's colour alpha.</summary>
		public static Tweener DOFade(this UnityEngine.UI.Graphic target, float endValue, float duration)
		{
			return Fade(target, duration, () => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue);
		}
		public static Tweener DOFade(this UnityEngine.CanvasGroup target, float endValue, float duration)
		{
			return Fade(target, duration, () => target.alpha, a => target.alpha = a, endValue);
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Make(target, duration, () => target.position, v => target.position = v, endValue);
		}
		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Make(target, duration, () => target.localPosition, v => target.localPosition = v, endValue);
		}
		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			var t = new Tweener(target, duration);
			float from = 0f, to = endValue;
			t.m_Init = rel => { from = target.localPosition.x; to = rel ? from + endValue : endValue; };
			t.m_Apply = k => { Vector3 p = target.localPosition; p.x = from + (to - from) * k; target.localPosition = p; };
			return DOTween.Register(t);
		}
		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			var t = new Tweener(target, duration);
			float from = 0f, to = endValue;
			t.m_Init = rel => { from = target.localPosition.y; to = rel ? from + endValue : endValue; };
			t.m_Apply = k => { Vector3 p = target.localPosition; p.y = from + (to - from) * k; target.localPosition = p; };
			return DOTween.Register(t);
		}
		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return Make(target, duration, () => target.localScale, v => target.localScale = v, endValue);
		}
		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
		}

		/// <summary>Turns the local Euler angles; Fast takes the short way round, FastBeyond360 turns the full given angles.</summary>
		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			var t = new Tweener(target, duration);
			Vector3 from = Vector3.zero, to = endValue;
			t.m_Init = rel =>
			{
				from = target.localEulerAngles;
				to = rel || mode == RotateMode.LocalAxisAdd || mode == RotateMode.WorldAxisAdd ? from + endValue : endValue;
				if (mode == RotateMode.Fast && !rel)
					for (int i = 0; i < 3; i++) to[i] = from[i] + (Mathf.Repeat(to[i] - from[i] + 180f, 360f) - 180f);
			};
			t.m_Apply = k => target.localRotation = Quaternion.Euler(Vector3.LerpUnclamped(from, to, k));
			return DOTween.Register(t);
		}

		/// <summary>Jolts the local position vibrato times a second by up to strength, fading out, then puts it back.</summary>
		public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
		{
			var t = new Tweener(target, duration) { m_Ease = Ease.Linear };
			var rnd = new System.Random(target.GetInstanceID());
			Vector3 start = Vector3.zero, offset = Vector3.zero;
			int step = -1, steps = Math.Max(1, (int)(vibrato * duration));
			t.m_Init = rel => start = target.localPosition;
			t.m_Apply = k =>
			{
				int s = (int)(k * steps);
				if (k >= 1f) offset = Vector3.zero;
				else if (s != step)
				{
					float f = fadeOut ? 1f - k : 1f;
					offset = new Vector3(strength.x * f * (float)(rnd.NextDouble() * 2 - 1), strength.y * f * (float)(rnd.NextDouble() * 2 - 1), strength.z * f * (float)(rnd.NextDouble() * 2 - 1));
				}
				step = s;
				target.localPosition = start + offset;
			};
			return DOTween.Register(t);
		}
		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
		{
			return DOShakePosition(target, duration, new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut);
		}

		public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.m_Ease = ease; return t; }
		public static T SetLoops<T>(this T t, int loops) where T : Tween { return SetLoops(t, loops, t != null ? t.m_LoopType : LoopType.Restart); }
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			if (t == null || t.m_Started) return t;
			t.m_Loops = loops < 0 ? -1 : Math.Max(loops, 1);
			t.m_LoopType = loopType;
			if (t.m_Owner != null) t.m_Owner.m_Duration = Math.Max(t.m_Owner.m_Duration, t.FullDuration);
			return t;
		}
		public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { if (t != null && !t.m_Started) t.m_Relative = isRelative; return t; }
		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStart = action; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
	}

	public static class TweenExtensions
	{
		public static bool IsActive(this Tween t) { return t != null && t.m_Active; }
		public static bool IsPlaying(this Tween t) { return t != null && t.m_Active && t.m_Playing && !t.m_Completed; }
		public static T Play<T>(this T t) where T : Tween { if (t != null && t.m_Active) t.m_Playing = true; return t; }
		public static T Pause<T>(this T t) where T : Tween { if (t != null && t.m_Active) t.m_Playing = false; return t; }

		/// <summary>Jumps to the end (firing OnComplete) and kills it; infinite loops are left alone.</summary>
		public static void Complete(this Tween t)
		{
			if (t == null || !t.m_Active || t.m_Owner != null || t.m_Loops < 0) return;
			if (!t.m_Completed) t.Goto(t.FullDuration);
			t.DoKill();
		}

		/// <summary>Stops it for good; with complete it first jumps to the end and fires OnComplete.</summary>
		public static void Kill(this Tween t, bool complete = false)
		{
			if (t == null || !t.m_Active) return;
			if (complete && t.m_Loops >= 0 && !t.m_Completed) t.Goto(t.FullDuration);
			t.DoKill();
		}
	}
}
