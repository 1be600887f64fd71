using System;
using System.IO;
using System.Linq;
using Host;
using Tavern.Common;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tavern.Tests
{
	/// <summary>Each test starts on a fresh engine and an empty save; scenes are built by Host.</summary>
	public abstract class GameTest : IDisposable
	{
		protected GameTest()
		{
			Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "tavern-tests", Guid.NewGuid().ToString("N")));
			Engine.Reset();
			global::Tavern.Tavern.ToastGO.Memory = -1;
		}

		/// <summary>No job logs an error on the way.</summary>
		public void Dispose()
		{
			Assert.Empty(Engine.Errors);
		}

		protected static StoreSO Store { get { return Game.Store; } }

		/// <summary>A saved game changed by edit, as the next start loads it.</summary>
		protected static void Save(Action<StoreSO> edit)
		{
			var store = ScriptableObject.CreateInstance<StoreSO>();
			edit(store);
			store.Save();
		}

		/// <summary>Runs a typed command; the screen afterwards.</summary>
		protected static string Do(string command)
		{
			string screen = Game.Do(command);
			Assert.DoesNotContain("no button", screen);
			return screen;
		}

		/// <summary>The labels of the buttons on screen named name (a prefab's copies included).</summary>
		protected static string[] Labels(string name)
		{
			return Game.Buttons().Where((b) => b.name.Replace("(Clone)", "") == name).Select(Game.Label).ToArray();
		}

		/// <summary>Taps the screen until text shows, as a player reads on.</summary>
		protected static string TapUntil(string text)
		{
			string screen = Game.Look();
			for (int i = 0; i < 30 && !screen.Contains(text); i++)
			{
				screen = Do("click tap");
			}
			Assert.Contains(text, screen);
			return screen;
		}

		protected static T Find<T>() where T : Component
		{
			return Game.Visible<T>().FirstOrDefault();
		}
	}
}
