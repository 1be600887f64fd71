// Stand-in for DOTween (DG.Tweening): tweens, sequences and the shortcuts the game calls.
// Every ease is linear. A tween reads its start value at its first tick, the frame after it is made,
// and moves by Time.deltaTime x timeScale; a hidden MonoBehaviour ticks the running tweens.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public enum Ease { Linear }
	public enum LoopType { Restart, Yoyo }

	public static class DOTween
	{
		static readonly List<Tween> running = new List<Tween>();
		static Runner runner;

		public static Sequence Sequence() => Play(new Sequence());

		internal static T Play<T>(T t) where T : Tween
		{
			if (runner == null) {
				running.Clear();
				var go = new GameObject("[DOTween]");
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<Runner>();
			}
			running.Add(t);
			return t;
		}

		internal static void Nest(Tween t) => running.Remove(t);

		internal class Runner : MonoBehaviour
		{
			void Update()
			{
				// Tweens made during this frame wait for the next one; a tween whose target was destroyed
				// is dropped and no longer plays.
				foreach (var t in running.ToArray()) {
					if (t.born == Time.time) continue;
					if (t.Gone) t.complete = true;
					else t.Goto(t.elapsed + Time.deltaTime * t.timeScale);
					if (t.complete) running.Remove(t);
				}
			}
		}
	}

	public abstract class Tween
	{
		public float timeScale = 1;
		internal float duration, elapsed, born = Time.time;
		internal int loops = 1;
		internal LoopType loopType;
		internal bool started, complete;
		internal TweenCallback onComplete;

		internal float Full => loops < 0 ? float.PositiveInfinity : duration * loops;
		internal abstract bool Gone { get; }
		internal abstract void Render(float loopTime, int loop);

		public bool IsPlaying() => !complete;

		// Moves to time t (all loops together) on this tween's own clock.
		internal void Goto(float t)
		{
			started = true;
			elapsed = t = Math.Min(t, Full);
			int k = duration > 0 ? (int)(t / duration) : 0;
			if (loops > 0) k = Math.Min(k, loops - 1);
			float lt = Math.Min(t - k * duration, duration);
			Render(loopType == LoopType.Yoyo && k % 2 == 1 ? duration - lt : lt, k);
			if (t >= Full && !complete) {
				complete = true;
				onComplete?.Invoke();
			}
		}

		internal virtual void Rewind()
		{
			elapsed = 0;
			complete = false;
		}
	}

	public class Tweener : Tween
	{
		internal UnityEngine.Object target;
		internal Func<Action<float>> startup;
		Action<float> apply;

		internal override bool Gone => target == null;

		internal override void Render(float lt, int k)
		{
			if (target != null)
				(apply ??= startup())(duration > 0 ? lt / duration : 1);
		}

		internal override void Rewind()
		{
			base.Rewind();
			if (apply != null && target != null) apply(0);
		}
	}

	public class Sequence : Tween
	{
		class Item { public float at; public Tween tween; public TweenCallback callback; public bool fired; }
		readonly List<Item> items = new List<Item>();
		float lastStart;
		int loop;

		internal override bool Gone => items.Exists(i => i.tween != null && i.tween.Gone);

		Sequence Add(float at, Tween t, TweenCallback cb)
		{
			if (t != null) {
				DOTween.Nest(t);
				duration = Math.Max(duration, at + t.Full);
			}
			items.Add(new Item { at = at, tween = t, callback = cb });
			return this;
		}

		public Sequence Append(Tween t) => Add(lastStart = duration, t, null);
		public Sequence Join(Tween t) => Add(lastStart, t, null);
		public Sequence AppendCallback(TweenCallback cb) => Add(duration, null, cb);

		public Sequence AppendInterval(float interval)
		{
			duration += interval;
			return this;
		}

		internal override void Render(float lt, int k)
		{
			for (; loop < k; loop++) {
				Play(duration);
				if (loopType == LoopType.Restart) Rewind(false);
			}
			Play(lt);
		}

		void Play(float to)
		{
			foreach (var i in items) {
				if (i.at > to && (i.tween == null || !i.tween.started)) continue;
				if (i.tween != null)
					i.tween.Goto(Math.Max(0, to - i.at));
				else if (!i.fired) {
					i.fired = true;
					i.callback();
				}
			}
		}

		internal override void Rewind() => Rewind(true);

		void Rewind(bool all)
		{
			if (all) { base.Rewind(); loop = 0; }
			for (int n = items.Count - 1; n >= 0; n--) {
				items[n].fired = false;
				items[n].tween?.Rewind();
			}
		}
	}

	public static class TweenSettingsExtensions
	{
		/// <summary>
		/// The ease argument is ignored here, so every tween moves linearly. DOTween applies the
		/// ease it is given, and uses its default ease, OutQuad, when none is set.
		/// </summary>
		public static T SetEase<T>(this T t, Ease ease) where T : Tween => t;

		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
		{
			t.loops = loops;
			t.loopType = loopType;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}
	}

	public static class ShortcutExtensions
	{
		static Tweener To(UnityEngine.Object target, float duration, Func<Action<float>> startup) =>
			DOTween.Play(new Tweener { target = target, duration = duration, startup = startup });

		static Func<Action<float>> Lerp(Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end) => () => {
			Vector3 from = get(), to = end(from);
			return p => set(from + (to - from) * p);
		};

		public static Tweener DOLocalMoveX(this Transform t, float to, float duration) =>
			To(t, duration, Lerp(() => t.localPosition, v => t.localPosition = v, v => new Vector3(to, v.y, v.z)));

		public static Tweener DOLocalMoveY(this Transform t, float to, float duration) =>
			To(t, duration, Lerp(() => t.localPosition, v => t.localPosition = v, v => new Vector3(v.x, to, v.z)));

		public static Tweener DOScale(this Transform t, Vector3 to, float duration) =>
			To(t, duration, Lerp(() => t.localScale, v => t.localScale = v, v => to));

		public static Tweener DOScale(this Transform t, float to, float duration) =>
			t.DOScale(new Vector3(to, to, to), duration);

		// Swings vibrato times along one direction (randomness: degrees of random turn from
		// horizontal), fading out if asked, and ends at the start; snapping is not used.
		public static Tweener DOShakePosition(this Transform t, float duration, float strength, int vibrato,
			float randomness, bool snapping, bool fadeOut) => To(t, duration, () => {
			Vector3 from = t.localPosition;
			float a = UnityEngine.Random.Range(-randomness, randomness) * MathF.PI / 180;
			var dir = new Vector3(MathF.Cos(a), MathF.Sin(a), 0);
			return p => t.localPosition = p >= 1 ? from
				: from + dir * (strength * (fadeOut ? 1 - p : 1) * MathF.Sin(2 * MathF.PI * vibrato * p));
		});

		public static Tweener DOFade(this Graphic g, float to, float duration) => To(g, duration, () => {
			float from = g.color.a;
			return p => {
				Color c = g.color;
				c.a = from + (to - from) * p;
				g.color = c;
			};
		});
	}
}
