using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Common
{
	/// <summary>
	/// A hero's portrait in its frame: the linked SNS account's picture, else the game's own icon.
	/// </summary>
	public class HeroIcon : MonoBehaviour
	{
		public Image BackImage, FrontImage;
		public RawImage IconImage;
		public StoreSO Store;

		/// <summary>
		/// Downloaded pictures by URL, shared with TalkerGO.
		/// </summary>
		public static Dictionary<string, Texture2D> IconCache = new Dictionary<string, Texture2D>();

		int heroID;

		public int HeroID
		{
			get { return heroID; }
			set
			{
				heroID = value;
				if (Store.Hero[value].TwID > 0)
				{
					StartCoroutine(loadIcon(Store.Hero[value].IconURL));
				}
				else
				{
					IconImage.texture = Resources.Load<Texture2D>(Store.HeroIcon(value));
				}
			}
		}

		/// <summary>
		/// The hero walks down into the dungeon: the figure without its frame.
		/// </summary>
		public void Down()
		{
			BackImage.gameObject.SetActive(false);
			FrontImage.gameObject.SetActive(false);
		}

		/// <summary>
		/// On a download error the current picture stays.
		/// </summary>
		IEnumerator loadIcon(string url)
		{
			if (!IconCache.ContainsKey(url))
			{
				using var www = new WWW(url);
				yield return www;
				if (www.error != null && www.error.Length > 0)
				{
					yield break;
				}
				IconCache[url] = www.texture;
			}
			IconImage.texture = IconCache[url];
		}
	}
}
