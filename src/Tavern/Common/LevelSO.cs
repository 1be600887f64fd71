using UnityEngine;

namespace Tavern.Common
{
	/// <summary>
	/// The game's fixed data: dishes, dungeons and materials (Resources/LevelSO).
	/// </summary>
	[CreateAssetMenu]
	public class LevelSO : ScriptableObject
	{
		public Cook[] Cook;
		public Dungeon[] Dungeon;
		public Material[] Material;
	}
}
