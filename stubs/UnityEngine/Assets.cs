// Stand-in for Unity's assets and device services: Resources, TextAsset, Sprite, Texture(2D),
// AudioClip, AudioSource (the sound device: records and prints), WWW (no network: only file: URLs),
// Application, PlayerPrefs (one JSON file under persistentDataPath).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		internal static Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

		/// <summary>Under the output's Resources/: a TextAsset from path.txt, a ScriptableObject from path.json; else null.</summary>
		public static T Load<T>(string path) where T : Object
		{
			if (cache.TryGetValue((path, typeof(T)), out var hit)) return (T)hit;
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			Object o = null;
			if (typeof(T).IsAssignableFrom(typeof(TextAsset)) && File.Exists(file + ".txt"))
				o = new TextAsset(File.ReadAllText(file + ".txt"));
			else if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)) && File.Exists(file + ".json"))
				JsonUtility.FromJsonOverwrite(File.ReadAllText(file + ".json"), o = ScriptableObject.CreateInstance(typeof(T)));
			if (o is null) return null;
			o.name = Path.GetFileName(path);
			return (T)(cache[(path, typeof(T))] = o);
		}
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) => this.text = text;
		public string text { get; }
	}

	public class Sprite : Object { }

	public class Texture : Object { }

	public class Texture2D : Texture { }

	public class AudioClip : Object
	{
		/// <summary>Not Unity API (Unity makes clips from files): the host names its clips.</summary>
		public AudioClip(string name) => this.name = name;
	}

	public class AudioSource : Behaviour
	{
		/// <summary>Not Unity API: the clips played, in order.</summary>
		public static List<string> Played = new List<string>();

		public void PlayOneShot(AudioClip clip)
		{
			if (clip is null)
			{
				Engine.Log(new ArgumentNullException(nameof(clip), "PlayOneShot was called with a null AudioClip."));
				return;
			}
			Played.Add(clip.name);
			Console.WriteLine("[sound] " + clip.name);
		}
	}

	/// <summary>A file: URL is read at once; any other URL fails at once as on a device without network. Yielding it waits a frame.</summary>
	public class WWW : IDisposable
	{
		public WWW(string url)
		{
			if (!url.StartsWith("file:"))
			{
				error = "network unavailable";
				return;
			}
			var path = new Uri(url).LocalPath;
			if (!File.Exists(path))
			{
				error = "cannot read " + path;
				return;
			}
			text = File.ReadAllText(path);
			texture = new Texture2D { name = Path.GetFileName(path) };
		}

		public string error { get; }
		public string text { get; } = "";
		public Texture2D texture { get; }
		public bool isDone => true;

		public static string EscapeURL(string s) => Uri.EscapeDataString(s);

		/// <summary>Nothing to release: the file is read whole at once.</summary>
		public void Dispose() { }
	}

	public static class Application
	{
		/// <summary>Not Unity API: the URLs opened, in order.</summary>
		public static List<string> OpenedURLs = new List<string>();

		public static string persistentDataPath => Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH")
			?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "tavern");

		public static void OpenURL(string url)
		{
			OpenedURLs.Add(url);
			Console.WriteLine("[url] " + url);
		}
	}

	public static class PlayerPrefs
	{
		internal static Dictionary<string, string> cache;
		static string PrefsFile => Path.Combine(Application.persistentDataPath, "playerprefs.json");
		static Dictionary<string, string> Prefs => cache ??= File.Exists(PrefsFile)
			? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(PrefsFile))
			: new Dictionary<string, string>();

		public static string GetString(string key) => Prefs.TryGetValue(key, out var v) ? v : "";
		public static void SetString(string key, string value) => Prefs[key] = value;

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(PrefsFile, JsonSerializer.Serialize(Prefs, Serial.Options));
		}
	}
}
