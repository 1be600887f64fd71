using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Tavern
{
	/// <summary>
	/// Tells for two seconds that a memory was unlocked, whenever Memory is set (-1: none).
	/// </summary>
	public class ToastGO : MonoBehaviour
	{
		public static int Memory = -1;
		public Text MessageText;

		IEnumerator Start()
		{
			while (true)
			{
				MessageText.gameObject.SetActive(false);
				while (Memory == -1)
				{
					yield return null;
				}
				MessageText.text = "解锁了新的回忆";
				MessageText.gameObject.SetActive(true);
				yield return new WaitForSeconds(2f);
				Memory = -1;
			}
		}
	}
}
