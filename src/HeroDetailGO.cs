/*
 * Holds the hero detail page's UI references; GraphGO fills them whenever a hero is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using Tavern.Common;

public class HeroDetailGO : MonoBehaviour {
	public HeroIcon HeroIcon;
	public Text NameText;
	public Text DescText;
	public Image[] LikeImage;
	public Image[] DislikeImage;
	public Text EditText;
	public Text SocialText;
	public Image SocialIcon;
}
