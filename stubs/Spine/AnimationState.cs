// Stand-in for the Spine runtime: tracks of queued animations on the engine clock, each one second long unless the code cuts it, with Start/Complete/End events.
using System;
using System.Collections.Generic;

namespace Spine
{
	/// <summary>Spine's list whose backing array the caller reads directly.</summary>
	public class ExposedList<T>
	{
		public T[] Items = new T[0];
		public int Count;
		internal void Resize(int size)
		{
			if (Items.Length < size) Array.Resize(ref Items, size);
			Count = size;
		}
	}

	/// <summary>A named animation; without the art every animation lasts one second.</summary>
	public class Animation
	{
		internal const float DefaultDuration = 1f;
		readonly string m_Name;
		internal readonly float m_Duration;
		internal Animation(string name, float duration) { m_Name = name; m_Duration = duration; }
		public string Name => m_Name;
		public override string ToString() { return m_Name; }
	}

	public class TrackEntry
	{
		internal Animation m_Animation;
		internal bool m_Loop;
		// Times add up in double so that 60 frames of 1/60 s make a full second.
		internal double m_Delay, m_TrackTime, m_TrackLast = -1, m_TrackEnd = double.MaxValue;
		internal TrackEntry m_Next;

		public Animation Animation => m_Animation;
		/// <summary>Seconds into the animation where playing starts (0) and where a pass ends (the animation's length).</summary>
		public float AnimationStart { get; set; }
		public float AnimationEnd { get; set; }
		/// <summary>Kept only: the stand-in switches animations without blending.</summary>
		public float MixDuration { get; set; }

		public event AnimationState.TrackEntryDelegate Start, Complete, End;
		internal void OnStart() { Start?.Invoke(this); }
		internal void OnComplete() { Complete?.Invoke(this); }
		internal void OnEnd() { End?.Invoke(this); }

		/// <summary>Length of one pass; an end set before the start counts as zero.</summary>
		internal float Duration => Math.Max(0f, AnimationEnd - AnimationStart);
		public override string ToString() { return m_Animation == null ? "<none>" : m_Animation.Name; }
	}

	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);

		static readonly Animation s_Empty = new Animation("<empty>", 0f);
		readonly SkeletonData m_Data;
		readonly ExposedList<TrackEntry> m_Tracks = new ExposedList<TrackEntry>();

		internal AnimationState(SkeletonData data) { m_Data = data; }

		public ExposedList<TrackEntry> Tracks => m_Tracks;

		/// <summary>Whether the skeleton data holds an animation of this name.</summary>
		public bool SucFindAnimation(string animationName) { return m_Data.FindAnimation(animationName) != null; }

		/// <summary>An unknown name still plays, as a one-second animation, since the art is not here.</summary>
		Animation Find(string animationName)
		{
			if (animationName == null) throw new ArgumentNullException(nameof(animationName));
			return m_Data.FindAnimation(animationName) ?? new Animation(animationName, Animation.DefaultDuration);
		}

		TrackEntry NewEntry(Animation animation, bool loop)
		{
			return new TrackEntry { m_Animation = animation, m_Loop = loop, AnimationEnd = animation.m_Duration };
		}

		TrackEntry Current(int trackIndex)
		{
			if (trackIndex < 0) throw new ArgumentOutOfRangeException(nameof(trackIndex));
			return trackIndex < m_Tracks.Count ? m_Tracks.Items[trackIndex] : null;
		}

		void SetCurrent(int trackIndex, TrackEntry entry)
		{
			if (m_Tracks.Count <= trackIndex) m_Tracks.Resize(trackIndex + 1);
			m_Tracks.Items[trackIndex] = entry;
			entry.OnStart();
		}

		/// <summary>Replaces the track's animation at once: the old entry ends and its queue is dropped.</summary>
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			return SetAnimation(trackIndex, Find(animationName), loop);
		}

		TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			TrackEntry current = Current(trackIndex);
			if (current != null)
			{
				current.m_Next = null;
				m_Tracks.Items[trackIndex] = null;
				current.OnEnd();
			}
			TrackEntry entry = NewEntry(animation, loop);
			SetCurrent(trackIndex, entry);
			return entry;
		}

		/// <summary>
		/// Queues an animation after the track's last one. A delay of 0 or less starts it when the last
		/// one's pass (or its current loop) ends, plus the delay.
		/// </summary>
		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			return AddAnimation(trackIndex, Find(animationName), loop, delay);
		}

		TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
		{
			TrackEntry last = Current(trackIndex);
			TrackEntry entry = NewEntry(animation, loop);
			if (last == null)
			{
				entry.m_Delay = Math.Max(0f, delay);
				SetCurrent(trackIndex, entry);
				return entry;
			}
			while (last.m_Next != null) last = last.m_Next;
			last.m_Next = entry;
			if (delay <= 0f)
			{
				float duration = last.Duration;
				if (duration != 0f)
				{
					if (last.m_Loop) delay += duration * (1 + (int)(last.m_TrackTime / duration));
					else delay += (float)Math.Max(duration, last.m_TrackTime);
				}
				else delay = (float)last.m_TrackTime;
			}
			entry.m_Delay = delay;
			return entry;
		}

		/// <summary>Clears the track: an empty animation that ends the track after mixDuration.</summary>
		public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
		{
			TrackEntry entry = SetAnimation(trackIndex, s_Empty, false);
			entry.MixDuration = mixDuration;
			entry.m_TrackEnd = mixDuration;
			return entry;
		}

		public TrackEntry AddEmptyAnimation(int trackIndex, float mixDuration, float delay)
		{
			if (delay <= 0f) delay -= mixDuration;
			TrackEntry entry = AddAnimation(trackIndex, s_Empty, false, delay);
			entry.MixDuration = mixDuration;
			entry.m_TrackEnd = mixDuration;
			return entry;
		}

		/// <summary>
		/// Advances every track by delta seconds: completes passes, moves on to queued entries and ends
		/// cleared tracks. The events fire after all tracks have moved, so a handler may set new animations.
		/// </summary>
		public void Update(float delta)
		{
			var events = new List<(TrackEntry entry, int kind)>();
			for (int i = 0; i < m_Tracks.Count; i++)
			{
				TrackEntry e = m_Tracks.Items[i];
				if (e == null) continue;
				double d = delta;
				if (e.m_Delay > 0f)
				{
					e.m_Delay -= d;
					if (e.m_Delay > 0f) continue;
					d = -e.m_Delay;
					e.m_Delay = 0f;
				}
				Advance(e, d, events);
				while (e.m_Next != null && e.m_TrackTime >= e.m_Next.m_Delay)
				{
					TrackEntry n = e.m_Next;
					double over = e.m_TrackTime - n.m_Delay;
					e.m_Next = null;
					n.m_Delay = 0f;
					m_Tracks.Items[i] = n;
					events.Add((e, 2));
					events.Add((n, 0));
					e = n;
					Advance(e, over, events);
				}
				if (e.m_Next == null && e.m_TrackTime >= e.m_TrackEnd)
				{
					m_Tracks.Items[i] = null;
					events.Add((e, 2));
				}
			}
			foreach (var (entry, kind) in events)
			{
				if (kind == 0) entry.OnStart();
				else if (kind == 1) entry.OnComplete();
				else entry.OnEnd();
			}
		}

		/// <summary>Moves one entry on; a pass completes when its time reaches the end of the pass (each loop for a looping entry).</summary>
		static void Advance(TrackEntry e, double d, List<(TrackEntry, int)> events)
		{
			double prev = e.m_TrackLast;
			e.m_TrackTime += d;
			e.m_TrackLast = e.m_TrackTime;
			double duration = e.Duration, t = e.m_TrackTime;
			bool complete;
			if (e.m_Loop) complete = duration == 0f || Math.Floor(Math.Max(prev, 0) / duration) < Math.Floor(t / duration);
			else complete = prev < duration && t >= duration;
			if (complete) events.Add((e, 1));
		}

		/// <summary>Poses the skeleton with each track's animation at its time; false when no track plays.</summary>
		public bool Apply(Skeleton skeleton)
		{
			var pose = new List<string>();
			for (int i = 0; i < m_Tracks.Count; i++)
			{
				TrackEntry e = m_Tracks.Items[i];
				if (e == null || e.m_Delay > 0f || e.m_Animation == s_Empty) continue;
				double duration = e.Duration, t = e.m_TrackTime;
				if (e.m_Loop && duration > 0) t %= duration;
				else t = Math.Min(t, duration);
				pose.Add(string.Format("{0}@{1:0.00}", e.m_Animation.Name, e.AnimationStart + t));
			}
			skeleton.m_Pose = string.Join(",", pose);
			return pose.Count > 0;
		}
	}
}
