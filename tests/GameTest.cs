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
	public abstract class GameTest
	{
		protected GameTest()
		{
			Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "tavern-tests", Guid.NewGuid().ToString("N")));
			Engine.Reset();
			global::Tavern.Tavern.ToastGO.Memory = -1;
		}

		protected static StoreSO Store { get { return Game.Store; } }

		/// <summary>A saved game changed by edit, as the next start loads it.</summary>
		protected static void Save(Action<StoreSO> edit)
		{
			var store = ScriptableObject.CreateInstance<StoreSO>();
			edit(store);
			store.Save();
		}

		protected static string Do(string command)
		{
			return Game.Do(command);
		}

		protected static T Find<T>() where T : Component
		{
			return Game.Visible<T>().FirstOrDefault();
		}
	}
}
