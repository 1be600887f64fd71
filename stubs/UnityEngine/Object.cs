// Stand-in for Unity's object model: Object, GameObject, Component, Transform/RectTransform,
// Behaviour, MonoBehaviour, ScriptableObject, coroutines. The player loop is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string objName;
		public virtual string name { get => objName; set => objName = value; }

		static bool Alive(Object o) => o is not null && !o.destroyed;
		public static bool operator ==(Object a, Object b) => a is null || b is null ? !Alive(a) && !Alive(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => Alive(o);

		public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Clone(original, parent);

		/// <summary>Carried out at the end of the frame.</summary>
		public static void Destroy(Object obj)
		{
			if (obj && !Engine.toDestroy.Contains(obj)) Engine.toDestroy.Add(obj);
		}

		public static void DontDestroyOnLoad(Object target) => ((target as GameObject) ?? ((Component)target).gameObject).persistent = true;

		public static T[] FindObjectsOfType<T>() where T : Object =>
			Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.Prepend<Object>(g)).OfType<T>().ToArray();
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool active = true, persistent;

		public GameObject(string name = "New Game Object")
		{
			this.name = name;
			// Every GameObject gets a RectTransform in this stub, where Unity gives a plain
			// Transform to objects created this way.
			transform = new RectTransform { gameObject = this };
			components.Add(transform);
			Engine.objects.Add(this);
		}

		public Transform transform { get; }
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (active == value) return;
			var was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy) Engine.Changed(this, !was);
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public T AddComponent<T>() where T : Component
		{
			var c = Activator.CreateInstance<T>();
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour mb && activeInHierarchy) Engine.Enable(mb);
			return c;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component
	{
		Transform parentT;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get => parentT; set => SetParent(value); }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		public void SetAsLastSibling()
		{
			// On a root transform both calls do nothing in this stub. Unity moves a root object to
			// the end of the scene's root objects.
			parentT?.children.Remove(this);
			parentT?.children.Add(this);
		}

		public void SetParent(Transform p)
		{
			var was = gameObject.activeInHierarchy;
			parentT?.children.Remove(this);
			parentT = p;
			p?.children.Add(this);
			if (was != gameObject.activeInHierarchy) Engine.Changed(gameObject, !was);
		}

		/// <summary>Path of child names separated by '/'; inactive children are found too.</summary>
		public Transform Find(string path)
		{
			var t = this;
			foreach (var part in path.Split('/'))
				if ((t = t?.children.FirstOrDefault(c => c.gameObject.name == part)) is null) return null;
			return t;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition
		{
			get => new Vector2(localPosition.x, localPosition.y);
			set => localPosition = new Vector3(value.x, value.y, localPosition.z);
		}
		/// <summary>
		/// This stub takes the size from sizeDelta alone and ignores anchors. In Unity, sizeDelta
		/// equals the size only when the anchors coincide.
		/// </summary>
		public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour mb && gameObject.activeInHierarchy)
				{
					if (value) Engine.Enable(mb);
					else Engine.Send(mb, "OnDisable");
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, startQueued;

		/// <summary>Runs the routine to its first yield at once; it stops when the GameObject is deactivated or destroyed.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Engine.Log(new InvalidOperationException($"Coroutine couldn't be started because the the game object '{name}' is inactive!"));
				return null;
			}
			var c = new Coroutine { owner = this };
			c.stack.Push(routine);
			Engine.coroutines.Add(c);
			Engine.Run(c);
			return c;
		}

		public void StopCoroutine(Coroutine routine) => routine.done = true;
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal int frame;
		internal double until;
		internal bool done;
	}

	public sealed class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Engine.Send(so, "Awake");
			Engine.Send(so, "OnEnable");
			return so;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute { }
}
