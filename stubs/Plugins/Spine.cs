// Stand-in for the Spine runtime and spine-unity (Skeleton, AnimationState, TrackEntry, SkeletonRenderer, SkeletonAnimation): animation tracks timed in memory, nothing drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
	// Skeleton data is unknown: an animation is known by its name and lasts DefaultDuration.
	public class Animation
	{
		public const float DefaultDuration = 1f;

		public string Name { get; private set; }
		public float Duration { get; set; }

		public Animation(string name, float duration)
		{
			Name = name;
			Duration = duration;
		}
	}

	public class TrackEntry
	{
		public int TrackIndex { get; internal set; }
		public Animation Animation { get; internal set; }
		public bool Loop { get; set; }
		public float Delay { get; set; }
		public float TrackTime { get; set; }
		public float TimeScale { get; set; } = 1f;
		internal TrackEntry next;
	}

	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);

		public event TrackEntryDelegate Complete;
		public float TimeScale { get; set; } = 1f;

		readonly List<TrackEntry> tracks = new List<TrackEntry>();

		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex >= 0 && trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		// Plays the animation now on the track, dropping what was queued there.
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			TrackEntry entry = NewEntry(trackIndex, animationName, loop);
			SetCurrent(trackIndex, entry);
			return entry;
		}

		// Queues the animation after the track's last entry; delay <= 0 means when that one ends
		// (for a looping one, at the end of its current loop) plus delay.
		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			TrackEntry entry = NewEntry(trackIndex, animationName, loop);
			TrackEntry last = GetCurrent(trackIndex);
			if (last == null)
			{
				entry.Delay = Mathf.Max(0f, delay);
				SetCurrent(trackIndex, entry);
				return entry;
			}
			while (last.next != null) last = last.next;
			if (delay <= 0f)
			{
				float duration = last.Animation.Duration;
				if (duration > 0f)
					delay += last.Loop ? duration * (1 + (int)(last.TrackTime / duration)) : Mathf.Max(duration, last.TrackTime);
				else
					delay = last.TrackTime;
			}
			entry.Delay = delay;
			last.next = entry;
			return entry;
		}

		public void ClearTracks()
		{
			for (int i = 0; i < tracks.Count; i++) ClearTrack(i);
		}

		public void ClearTrack(int trackIndex)
		{
			if (GetCurrent(trackIndex) != null) tracks[trackIndex] = null;
		}

		// Advances every track: runs delays, fires Complete at the end of each loop (once for a
		// non-looping entry) and moves on to queued entries.
		public void Update(float delta)
		{
			delta *= TimeScale;
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry e = tracks[i];
				if (e == null) continue;
				float d = delta * e.TimeScale;
				if (e.Delay > 0f)
				{
					e.Delay -= d;
					if (e.Delay > 0f) continue;
					d = -e.Delay;
					e.Delay = 0f;
				}
				float last = e.TrackTime;
				e.TrackTime += d;
				float duration = e.Animation.Duration;
				if (duration > 0f)
				{
					int completes = e.Loop ? (int)(e.TrackTime / duration) - (int)(last / duration)
						: (last < duration && e.TrackTime >= duration ? 1 : 0);
					for (int c = 0; c < completes && GetCurrent(i) == e; c++)
						if (Complete != null) Complete(e);
				}
				TrackEntry next = e.next;
				if (GetCurrent(i) == e && next != null && e.TrackTime >= next.Delay)
				{
					next.TrackTime = e.TrackTime - next.Delay;
					next.Delay = 0f;
					SetCurrent(i, next);
				}
			}
		}

		TrackEntry NewEntry(int trackIndex, string animationName, bool loop)
		{
			return new TrackEntry {
				TrackIndex = trackIndex,
				Animation = new Animation(animationName, Animation.DefaultDuration),
				Loop = loop
			};
		}

		void SetCurrent(int index, TrackEntry entry)
		{
			while (tracks.Count <= index) tracks.Add(null);
			tracks[index] = entry;
		}
	}

	public class Skeleton
	{
		public float r = 1f, g = 1f, b = 1f, a = 1f;

		public string Skin { get; private set; }

		public void SetColor(Color color)
		{
			r = color.r;
			g = color.g;
			b = color.b;
			a = color.a;
		}

		public void SetSkin(string skinName) { Skin = skinName; }
	}
}

namespace Spine.Unity
{
	public class SkeletonRenderer : MonoBehaviour
	{
		public string initialSkinName;
		[System.NonSerialized] public Skeleton skeleton;
		[System.NonSerialized] public bool valid;

		protected virtual void Awake() { Initialize(false); }

		public virtual void Initialize(bool overwrite)
		{
			if (valid && !overwrite) return;
			skeleton = new Skeleton();
			if (!string.IsNullOrEmpty(initialSkinName)) skeleton.SetSkin(initialSkinName);
			valid = true;
		}
	}

	public class SkeletonAnimation : SkeletonRenderer
	{
		[System.NonSerialized] public Spine.AnimationState state;
		[SerializeField] protected string _animationName;
		public bool loop;
		public float timeScale = 1f;

		public Spine.AnimationState AnimationState
		{
			get
			{
				Initialize(false);
				return state;
			}
		}

		// The animation on track 0; setting it plays it there with the loop flag.
		public string AnimationName
		{
			get
			{
				if (!valid) return _animationName;
				TrackEntry entry = state.GetCurrent(0);
				return entry == null ? null : entry.Animation.Name;
			}
			set
			{
				_animationName = value;
				if (!valid) return;
				if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
				else state.SetAnimation(0, value, loop);
			}
		}

		public override void Initialize(bool overwrite)
		{
			if (valid && !overwrite) return;
			base.Initialize(overwrite);
			state = new Spine.AnimationState();
			if (!string.IsNullOrEmpty(_animationName)) state.SetAnimation(0, _animationName, loop);
		}

		protected virtual void Update()
		{
			if (valid) state.Update(Time.deltaTime * timeScale);
		}
	}
}
