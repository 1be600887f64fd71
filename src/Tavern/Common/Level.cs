using System;
using System.Collections.Generic;

namespace Tavern.Common
{
	/// <summary>
	/// A dish: Material holds one material id per unit needed, Like and Dislike hold hero ids.
	/// </summary>
	[Serializable]
	public class Cook
	{
		public int ID;
		public string Name;
		public int Price;
		public int[] Material;
		public int[] Like;
		public int[] Dislike;

		/// <summary>
		/// No dish sold.
		/// </summary>
		public static Cook Empty = new Cook { ID = -1, Material = new int[0], Like = new int[0], Dislike = new int[0] };

		/// <summary>
		/// Material id and units needed, in the order the ids first appear: [0,0,3] gives (0,2), (3,1).
		/// </summary>
		public List<KeyValuePair<int, int>> MaterialNum()
		{
			var ids = new List<int>();
			var counts = new Dictionary<int, int>();
			foreach (int m in Material)
			{
				if (!counts.ContainsKey(m))
				{
					ids.Add(m);
					counts[m] = 0;
				}
				counts[m]++;
			}
			return ids.ConvertAll(m => new KeyValuePair<int, int>(m, counts[m]));
		}
	}

	/// <summary>
	/// A dungeon the heroes can be sent to; its difficulty is ID + 1.
	/// </summary>
	[Serializable]
	public class Dungeon
	{
		public int ID;
		public string Name;
		public int Price;
	}

	[Serializable]
	public class Material
	{
		public int ID;
		public int Price;
	}
}
