/*
 * Holds UI references for one cook list button: image, name, materials and counts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Popup
{
	public class PopupCookListButton : MonoBehaviour
	{
		public Image CookImage;
		public Text  NameText;
		public Image[] MaterialImage;
		public Text [] NumText;
	}
}
