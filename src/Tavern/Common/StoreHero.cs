/*
 * Holds one hero's saved data: state, display name, social account ID and icon URL, rival flag and
 * love values.
 */
using System;

namespace Tavern.Common
{
	[Serializable]
	public class StoreHero
	{
		#region 保存対象
		public StoreHeroState State;

		public string Name = string.Empty;
		public long	TwID;
		public string IconURL;

		public int Rival;
		public int[] Love = new int[6];
		#endregion


		public StoreHero()
		{
		}

		/// <summary>
		/// NotExist and Dead both count as absent, while Lock still counts as existing.
		/// </summary>
		public bool Exist()
		{
			return State != StoreHeroState.NotExist && State != StoreHeroState.Dead;
		}

		public bool Dead         { get { return State == StoreHeroState.Dead; } }
		public bool Lock         { get { return State == StoreHeroState.Lock; } }
	}
}
