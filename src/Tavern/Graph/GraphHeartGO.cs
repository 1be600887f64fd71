/*
 * Holds the icon and label of a heart that GraphGO places between heroes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Graph
{
	public class GraphHeartGO : MonoBehaviour {

		public Image IconImage;
		public Text MessageText;
	}
}
