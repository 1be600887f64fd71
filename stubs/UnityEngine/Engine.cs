// Engine is NOT Unity API: it is this stand-in's player loop (what the Unity player does each
// frame), driven by the host and the tests. Also the stand-in of UnityEngine.SceneManagement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	/// <summary>NOT Unity API: the player loop. Messages are found by name as Unity does.</summary>
	public static class Engine
	{
		/// <summary>Exceptions thrown by game code that the loop ran, logged as Unity's console does.</summary>
		public static List<Exception> Errors = new List<Exception>();
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<MonoBehaviour> starts = new List<MonoBehaviour>();
		internal static List<Object> toDestroy = new List<Object>();
		internal static string sceneToLoad;
		internal static double now;
		static int frame;
		static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>One frame: Time advances; pending Starts, Update, coroutines; then destroys and a pending scene load.</summary>
		public static void Frame(float dt = 1 / 30f)
		{
			frame++;
			now += dt;
			Time.deltaTime = dt;
			var pending = starts.ToArray();
			starts.Clear();
			foreach (var mb in pending)
			{
				mb.startQueued = false;
				// Not active now: queued again when it is.
				if (mb.destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
				mb.started = true;
				if (Send(mb, "Start") is IEnumerator e) mb.StartCoroutine(e);
			}
			foreach (var g in objects.ToArray())
				foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
					if (mb.started && mb.enabled && !mb.destroyed && g.activeInHierarchy) Send(mb, "Update");
			foreach (var c in coroutines.ToArray())
				if (!c.done && c.frame < frame && now >= c.until) Run(c);
			coroutines.RemoveAll(c => c.done);
			FlushDestroy();
			if (sceneToLoad == null) return;
			var scene = new SceneManagement.Scene { name = sceneToLoad };
			sceneToLoad = null;
			foreach (var g in objects.Where(g => g.transform.parent is null && !g.persistent).ToArray()) DestroyNow(g);
			FlushDestroy();
			SceneManagement.SceneManager.Raise(scene);
		}

		/// <summary>For tests: every GameObject is gone at once (no messages), Time, records, Errors and caches are cleared.</summary>
		public static void Reset()
		{
			foreach (var g in objects)
			{
				g.destroyed = true;
				g.components.ForEach(c => c.destroyed = true);
			}
			objects.Clear();
			coroutines.Clear();
			starts.Clear();
			toDestroy.Clear();
			sceneToLoad = null;
			now = frame = 0;
			Time.deltaTime = 0;
			Errors.Clear();
			AudioSource.Played.Clear();
			Application.OpenedURLs.Clear();
			PlayerPrefs.cache = null;
			Resources.cache.Clear();
		}

		internal static void Log(Exception e)
		{
			if (e is TargetInvocationException t) e = t.InnerException;
			Errors.Add(e);
			Console.WriteLine($"[error] {e.GetType().Name}: {e.Message} {e.StackTrace?.Split('\n')[0].Trim()}");
		}

		internal static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e) { Log(e); }
		}

		/// <summary>Calls the parameterless method of that name (public or not), if the type has one.</summary>
		internal static object Send(Object target, string message)
		{
			var key = (target.GetType(), message);
			if (!messages.TryGetValue(key, out var m))
			{
				for (var t = key.Item1; m == null && t != typeof(Object); t = t.BaseType)
					m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
				messages[key] = m;
			}
			try { return m?.Invoke(target, null); }
			catch (Exception e) { Log(e); return null; }
		}

		/// <summary>mb was added or enabled, or its GameObject became active in hierarchy.</summary>
		internal static void Enable(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Send(mb, "Awake");
			}
			if (!mb.enabled || mb.destroyed || !mb.gameObject.activeInHierarchy) return;
			Send(mb, "OnEnable");
			if (!mb.started && !mb.startQueued)
			{
				mb.startQueued = true;
				starts.Add(mb);
			}
		}

		/// <summary>g's activeInHierarchy became on: messages to the subtree's behaviours.</summary>
		internal static void Changed(GameObject g, bool on)
		{
			foreach (var go in Subtree(g, true).ToList())
				foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
				{
					if (on) Enable(mb);
					else
					{
						if (mb.enabled && mb.awoken) Send(mb, "OnDisable");
						Stop(mb);
					}
				}
		}

		static IEnumerable<GameObject> Subtree(GameObject g, bool activeOnly) =>
			g.transform.children.Where(c => !activeOnly || c.gameObject.active).SelectMany(c => Subtree(c.gameObject, activeOnly)).Prepend(g);

		static void Stop(MonoBehaviour mb) => coroutines.ForEach(c => c.done |= c.owner == mb);

		internal static void Run(Coroutine c)
		{
			while (c.stack.Count > 0 && !c.done)
			{
				var top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Log(e); break; }
				if (!more) c.stack.Pop();
				else if (top.Current is IEnumerator inner) c.stack.Push(inner);
				else
				{
					// null, WWW and the rest: the next frame.
					c.frame = frame;
					c.until = top.Current is WaitForSeconds w ? now + w.seconds : 0;
					return;
				}
			}
			c.done = true;
		}

		static void FlushDestroy()
		{
			while (toDestroy.Count > 0)
			{
				var list = toDestroy.ToArray();
				toDestroy.Clear();
				foreach (var o in list) DestroyNow(o);
			}
		}

		static void DestroyNow(Object o)
		{
			if (o.destroyed || o is Transform) return;
			if (o is GameObject g)
			{
				if (g.activeInHierarchy) Changed(g, false);
				var all = Subtree(g, false).ToList();
				foreach (var mb in all.SelectMany(x => x.components).OfType<MonoBehaviour>().ToArray())
					if (mb.awoken) Send(mb, "OnDestroy");
				g.transform.parent?.children.Remove(g.transform);
				foreach (var x in all)
				{
					x.destroyed = true;
					objects.Remove(x);
					x.components.ForEach(c => c.destroyed = true);
				}
				return;
			}
			if (o is MonoBehaviour mb1)
			{
				if (mb1.enabled && mb1.gameObject.activeInHierarchy) Send(mb1, "OnDisable");
				Stop(mb1);
				if (mb1.awoken) Send(mb1, "OnDestroy");
			}
			(o as Component)?.gameObject.components.Remove((Component)o);
			o.destroyed = true;
		}

		/// <summary>Object.Instantiate: copies the tree, then Awake/OnEnable at once when active; Start on the next frame.</summary>
		internal static T Clone<T>(T original, Transform parent) where T : Object
		{
			var map = new Dictionary<Object, Object>();
			var src = original as GameObject ?? ((Component)(Object)original).gameObject;
			var copy = CloneTree(src, map);
			copy.name = src.name + "(Clone)";
			copy.active = false;
			copy.transform.SetParent(parent);
			foreach (var kv in map)
				if (kv.Key is Component) Serial.CopyFields(kv.Key, kv.Value, map, 0);
			copy.SetActive(src.active);
			return (T)map[original];
		}

		static GameObject CloneTree(GameObject g, Dictionary<Object, Object> map)
		{
			var n = new GameObject(g.name) { active = g.active };
			map[g] = n;
			map[g.transform] = n.transform;
			foreach (var c in g.components.Skip(1))
			{
				var k = (Component)Activator.CreateInstance(c.GetType(), true);
				k.gameObject = n;
				n.components.Add(k);
				map[c] = k;
			}
			foreach (var ch in g.transform.children) CloneTree(ch.gameObject, map).transform.SetParent(n.transform);
			return n;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		/// <summary>At the end of the frame the scene's root objects (not DontDestroyOnLoad) are destroyed, then sceneLoaded is raised.</summary>
		public static void LoadScene(string sceneName) => Engine.sceneToLoad = sceneName;

		internal static void Raise(Scene scene) => Engine.Guard(() => sceneLoaded?.Invoke(scene, LoadSceneMode.Single));
	}
}
