// The engine's part of the game: creates the assets, builds the scene that is loaded (Scenes),
// runs the player loop and answers typed commands with what a player would see.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Tavern.Common;

namespace Host
{
	public static class Game
	{
		public static StoreSO Store;
		public static LevelSO Level;
		public static BackKeySO BackStack;
		const float frame = 1f / 30;

		public static void Boot(string scene)
		{
			Store = ScriptableObject.CreateInstance<StoreSO>();
			Level = Resources.Load<LevelSO>("LevelSO");
			BackStack = ScriptableObject.CreateInstance<BackKeySO>();
			SceneManager.sceneLoaded -= onSceneLoaded;
			SceneManager.sceneLoaded += onSceneLoaded;
			Scenes.Build(scene);
			Run(1);
		}

		static void onSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			Scenes.Build(scene.name);
		}

		public static void Run(float seconds)
		{
			for (float t = 0; t < seconds; t += frame)
			{
				Engine.Frame(frame);
			}
		}

		/// <summary>Runs one typed command and a second of frames; returns what is then seen.</summary>
		public static string Do(string command)
		{
			string[] words = command.Split(new[] { ' ' }, 2);
			string arg = words.Length > 1 ? words[1] : string.Empty;
			switch (words[0])
			{
				case "click":
					int n;
					List<Button> buttons = Buttons();
					Button button = int.TryParse(arg, out n) && n < buttons.Count ? buttons[n]
						: buttons.FirstOrDefault((b) => name(b) == arg || Label(b) == arg);
					if (button == null)
					{
						return "no button " + arg;
					}
					button.onClick.Invoke();
					break;
				case "type":
					InputField input = Visible<InputField>().FirstOrDefault();
					if (input == null)
					{
						return "no input field";
					}
					input.text = arg;
					break;
				case "back":
					BackStack.Back();
					break;
				case "wait":
					Run(float.Parse(arg));
					break;
				default:
					return "commands: click N|name, type TEXT, back, wait SECONDS, quit";
			}
			Run(1);
			return Look();
		}

		/// <summary>The texts and the buttons on screen, in the scene's order.</summary>
		public static string Look()
		{
			var sb = new StringBuilder();
			foreach (Text text in Visible<Text>().Where((e) => e.text.Length > 0))
			{
				sb.AppendLine("  " + plain(text.text));
			}
			List<Button> buttons = Buttons();
			sb.Append("buttons:");
			for (int i = 0; i < buttons.Count; i++)
			{
				string label = Label(buttons[i]);
				sb.AppendFormat(" [{0}] {1}{2}", i, name(buttons[i]), label.Length > 0 ? " " + label : "");
			}
			return sb.ToString();
		}

		public static List<Button> Buttons()
		{
			return Visible<Button>().ToList();
		}

		public static string Label(Button button)
		{
			// A button's label is its own text or a text right under it.
			Text text = Visible<Text>(button.transform).FirstOrDefault((e) => e.text.Length > 0 && (e.transform == button.transform || e.transform.parent == button.transform));
			return text == null ? string.Empty : plain(text.text);
		}

		/// <summary>Active components of type T under root (all scene roots when null), depth first,
		/// leaving out what has slid off the screen.</summary>
		public static IEnumerable<T> Visible<T>(Transform root = null) where T : Component
		{
			IEnumerable<Transform> roots = root != null ? new[] { root }
				: UnityEngine.Object.FindObjectsOfType<RectTransform>().Where((e) => e.parent == null);
			foreach (Transform t in roots)
			{
				foreach (T c in walk<T>(t, 0))
				{
					yield return c;
				}
			}
		}

		static IEnumerable<T> walk<T>(Transform t, float x) where T : Component
		{
			x += t.localPosition.x;
			if (!t.gameObject.activeInHierarchy || Math.Abs(x) >= Scenes.Width)
			{
				yield break;
			}
			T c = t.GetComponent<T>();
			if (c != null)
			{
				yield return c;
			}
			for (int i = 0; i < t.childCount; i++)
			{
				foreach (T e in walk<T>(t.GetChild(i), x))
				{
					yield return e;
				}
			}
		}

		static string name(Button button)
		{
			return button.name.Replace("(Clone)", "");
		}

		static string plain(string text)
		{
			return Regex.Replace(text, "<[^>]*>", "");
		}
	}
}
