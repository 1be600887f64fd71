// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events): plain
// components that hold what the game sets; nothing is drawn. UnityEngine.Networking is empty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() => enabled && gameObject.activeInHierarchy;
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public class UnityEvent
	{
		[Serializable]
		class PersistentCall
		{
			public Object target;
			public string methodName, argument;
			public bool hasArgument;

			public void Call()
			{
				var m = target.GetType().GetMethods().FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == (hasArgument ? 1 : 0))
					?? throw new MissingMethodException(target.GetType().Name, methodName);
				m.Invoke(target, hasArgument ? new[] { Convert.ChangeType(argument, m.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) } : null);
			}
		}

		[SerializeField] List<PersistentCall> persistentCalls = new List<PersistentCall>();
		List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) => listeners.Add(call);

		/// <summary>Not Unity API: stands for a listener wired in the scene, the public method methodName of
		/// target (with the argument, when given). Instantiate copies it and points it at the copy.</summary>
		public void AddPersistentListener(Object target, string methodName, object argument = null) =>
			persistentCalls.Add(new PersistentCall
			{
				target = target, methodName = methodName, hasArgument = argument != null,
				argument = Convert.ToString(argument, CultureInfo.InvariantCulture),
			});

		/// <summary>Wired listeners first, then added ones; an exception is logged and the rest still run.</summary>
		public void Invoke()
		{
			foreach (var c in persistentCalls.ToArray())
				if (c.target) Engine.Guard(c.Call);
			foreach (var l in listeners.ToArray()) Engine.Guard(() => l());
		}
	}
}

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public RectTransform rectTransform => (RectTransform)transform;
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class RawImage : Graphic
	{
		public Texture texture;
	}

	public class Button : UIBehaviour
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class InputField : UIBehaviour
	{
		public string text = "";
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;
	}

	public class CanvasScaler : UIBehaviour
	{
		public float scaleFactor = 1;
	}

	public class VerticalLayoutGroup : UIBehaviour
	{
		public RectOffset padding = new RectOffset();
	}

	public static class LayoutUtility
	{
		public static float GetPreferredHeight(RectTransform rect) => rect.sizeDelta.y;
	}

	public interface ILayoutElement
	{
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }
		void CalculateLayoutInputHorizontal();
		void CalculateLayoutInputVertical();
	}
}

namespace UnityEngine.Networking { }
