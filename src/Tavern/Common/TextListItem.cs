/*
 * Holds the Text reference for one list item's body.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Common
{
	public class TextListItem : MonoBehaviour
	{
		public Text BodyText;
	}
}
