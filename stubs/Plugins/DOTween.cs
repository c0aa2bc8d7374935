// Stand-in for DOTween (DG.Tweening): tweens run in memory, driven each frame by the plugin stand-ins' hidden object (StandInDriver).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	// Eases other than these are not needed by the game.
	public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic }
	public enum LoopType { Restart, Yoyo, Incremental }
	public enum PathType { Linear, CatmullRom }

	public abstract class Tween
	{
		public object target;
		public TweenCallback onComplete;
		internal UnityEngine.Object owner;   // the object whose destruction ends the tween

		internal float duration, delay;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal Ease ease = Ease.OutQuad;
		internal bool killed;
		internal bool started;
		internal float delayElapsed, elapsed;

		// Reads the start value and hands back a function that applies a position along the
		// tween (0..1, beyond 1 for incremental loops).
		internal abstract Action<float> Startup();
		internal Action<float> apply;

		// Advances by dt seconds; true when the tween is over.
		internal bool Advance(float dt)
		{
			if (killed) return true;
			if (!started)
			{
				delayElapsed += dt;
				if (delayElapsed < delay) return false;
				dt = delayElapsed - delay;
				apply = Startup();
				started = true;
			}
			elapsed += dt;
			if (duration <= 0f)
			{
				Finish(true);
				return true;
			}
			int done = (int)(elapsed / duration);
			if (loops >= 0 && done >= loops)
			{
				Finish(true);
				return true;
			}
			float t = (elapsed - done * duration) / duration;
			bool back = loopType == LoopType.Yoyo && done % 2 == 1;
			float e = Eases.Evaluate(ease, back ? 1f - t : t);
			apply(loopType == LoopType.Incremental ? e + done : e);
			return false;
		}

		// Jumps to the end (the start for a yoyo with an even number of loops) and ends the tween.
		internal void Finish(bool withCallbacks)
		{
			if (killed) return;
			if (!started)
			{
				apply = Startup();
				started = true;
			}
			int n = Math.Max(1, loops);
			if (loopType == LoopType.Incremental) apply(n);
			else apply(loopType == LoopType.Yoyo && n % 2 == 0 ? 0f : 1f);
			killed = true;
			if (withCallbacks && onComplete != null) onComplete();
		}
	}

	public class Tweener : Tween
	{
		readonly Func<Action<float>> startup;

		internal Tweener(object target, float duration, Func<Action<float>> startup)
		{
			this.target = target;
			this.duration = duration;
			this.startup = startup;
		}

		internal override Action<float> Startup() { return startup(); }
	}

	static class Eases
	{
		public static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
				case Ease.OutSine: return Mathf.Sin(t * Mathf.PI * 0.5f);
				case Ease.InOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
				case Ease.InQuad: return t * t;
				case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
				case Ease.InCubic: return t * t * t;
				case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
				case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
				default: return -t * (t - 2f);   // OutQuad, DOTween's default
			}
		}
	}

	// The tweens running; StandInDriver's hidden object advances them each frame.
	static class TweenManager
	{
		internal static readonly List<Tween> tweens = new List<Tween>();

		internal static void Add(Tween t)
		{
			StandInDriver.Live();
			tweens.Add(t);
		}

		internal static void Advance(float dt)
		{
			foreach (Tween t in tweens.ToArray())
			{
				if (t.killed) continue;
				if ((t.target is UnityEngine.Object o && o == null) || (!ReferenceEquals(t.owner, null) && t.owner == null))
				{
					t.killed = true;
					continue;
				}
				try
				{
					t.Advance(dt);
				}
				catch (Exception e)
				{
					// DOTween's safe mode: a tween whose target or callback fails is killed and reported
					t.killed = true;
					Debug.LogWarning("DOTween: a tween was killed after an error: " + e);
				}
			}
			tweens.RemoveAll(t => t.killed);
		}
	}

	public static class DOTween
	{
		// A tween of the alpha of a colour reached through a getter and setter.
		public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			Tweener tw = Create(null, duration, () => {
				float from = getter().a;
				return x => {
					Color c = getter();
					c.a = from + (endValue - from) * x;
					setter(c);
				};
			});
			// a setter into a destroyed component ends the tween
			tw.owner = setter.Target as UnityEngine.Object;
			return tw;
		}

		// Kills the tweens of a target; with complete they jump to their end first.
		public static int Kill(object target, bool complete = false)
		{
			int n = 0;
			foreach (Tween t in TweenManager.tweens.ToArray())
			{
				if (t.killed || !Equals(t.target, target)) continue;
				t.Kill(complete);
				n++;
			}
			return n;
		}

		public static int KillAll(bool complete = false)
		{
			int n = 0;
			foreach (Tween t in TweenManager.tweens.ToArray())
			{
				if (t.killed) continue;
				t.Kill(complete);
				n++;
			}
			return n;
		}

		internal static Tweener Create(object target, float duration, Func<Action<float>> startup)
		{
			Tweener t = new Tweener(target, duration, startup);
			TweenManager.Add(t);
			return t;
		}

		internal static Vector3 Lerp(Vector3 a, Vector3 b, float x, bool snapping)
		{
			Vector3 v = a + (b - a) * x;
			return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return DOTween.Create(target, duration, () => {
				Vector3 from = target.position;
				return x => target.position = DOTween.Lerp(from, endValue, x, snapping);
			});
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return DOTween.Create(target, duration, () => {
				Vector3 from = target.localPosition;
				return x => target.localPosition = DOTween.Lerp(from, endValue, x, snapping);
			});
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return DOTween.Create(target, duration, () => {
				Vector3 from = target.localScale;
				return x => target.localScale = DOTween.Lerp(from, new Vector3(endValue, endValue, endValue), x, false);
			});
		}

		// Moves through the waypoints from the current position, at an even speed along the path.
		public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear)
		{
			return DOTween.Create(target, duration, () => {
				List<Vector3> pts = new List<Vector3> { target.position };
				pts.AddRange(path);
				float[] len = new float[pts.Count];
				for (int i = 1; i < pts.Count; i++) len[i] = len[i - 1] + Vector3.Distance(pts[i - 1], pts[i]);
				return x => target.position = PathPoint(pts, len, pathType, x);
			});
		}

		static Vector3 PathPoint(List<Vector3> pts, float[] len, PathType type, float x)
		{
			int last = pts.Count - 1;
			if (last == 0 || len[last] <= 0f) return pts[last];
			float d = Mathf.Clamp01(x) * len[last];
			int i = 1;
			while (i < last && len[i] < d) i++;
			float seg = len[i] - len[i - 1];
			float u = seg > 0f ? (d - len[i - 1]) / seg : 1f;
			Vector3 p1 = pts[i - 1], p2 = pts[i];
			if (type == PathType.Linear) return p1 + (p2 - p1) * u;
			Vector3 p0 = i >= 2 ? pts[i - 2] : p1, p3 = i + 1 <= last ? pts[i + 1] : p2;
			float u2 = u * u, u3 = u2 * u;
			return 0.5f * ((2f * p1) + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
		}

		// Completes the tweens of this target; returns how many.
		public static int DOComplete(this Component target, bool withCallbacks = false)
		{
			int n = 0;
			foreach (Tween t in TweenManager.tweens.ToArray())
			{
				if (t.killed || t.loops < 0 || !Equals(t.target, target)) continue;
				t.Finish(withCallbacks);
				n++;
			}
			return n;
		}
	}

	public static class TweenExtensions
	{
		// Jumps to the end; a tween with infinite loops cannot be completed.
		public static void Complete(this Tween t, bool withCallbacks)
		{
			if (t != null && t.loops >= 0) t.Finish(withCallbacks);
		}

		public static void Kill(this Tween t, bool complete = false)
		{
			if (t == null || t.killed) return;
			if (complete) t.Complete(true);
			t.killed = true;
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease == Ease.Unset ? Ease.OutQuad : ease;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			if (!t.started) t.delay = delay;
			return t;
		}

		// loops -1 = forever.
		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
		{
			if (!t.started)
			{
				t.loops = loops < 0 ? -1 : Math.Max(1, loops);
				t.loopType = loopType;
			}
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}
	}
}
