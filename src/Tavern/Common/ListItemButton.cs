using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Common
{
	/// <summary>
	/// A list row: icon, title and description.
	/// </summary>
	public class ListItemButton : MonoBehaviour
	{
		public Image IconImage;
		public Text BodyText, DescText;
	}
}
