/*
 * Represents an unordered pair of indices with the smaller one first, lists every pair of a range,
 * and maps each pair back to its position in that list.
 */
using System.Collections.Generic;

namespace Tavern.Common
{
	public class Couple
	{
		public int Chief, Buddy;
		public Couple(int chief, int buddy)
		{
			if (chief < buddy)
			{
				Chief = chief;
				Buddy = buddy;
			}
			else
			{
				Chief = buddy;
				Buddy = chief;
			}
		}

		public static IEnumerable<Couple> All(int length)
		{
			for (int i = 0; i < length; i++)
			{
				for (int j = i + 1; j < length; j++)
				{
					yield return new Couple(i, j);
				}
			}
		}

		/// <summary>
		/// Counts the pairs in earlier rows, then the offset within the row; with length 6,
		/// Couple(1,3) gives 5 + 3 - 1 - 1 = 6.
		/// </summary>
		public int IndexIn(int length)
		{
			int skipped = 0;
			int rest = length - 1;
			for (int row = 0; row < Chief; row++)
			{
				skipped += rest;
				rest--;
			}
			return skipped + Buddy - Chief - 1;
		}
	}
}
