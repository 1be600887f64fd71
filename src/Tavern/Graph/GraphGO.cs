/*
 * Builds the hero relationship screen and its detail page. Start draws dotted lines with heart
 * labels between hero pairs and wires each unlocked icon to showDetail, which sets shownHeroID and
 * slides Page1 out and Page2 in. The edit-name and social-picker overlays read shownHeroID, write
 * through StoreSO, and refresh the labels with resolveHero. twIdDirty records whether a linked
 * social ID changed, so OnDestroy rebuilds the rank cache only when needed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Tavern.Common;
using Tavern.Ralvaro;

namespace Tavern.Graph
{
	public class GraphGO : MonoBehaviour
	{
		public RectTransform Page1;
		public RectTransform Page2;
		public GameObject DotsGO;
		public HeroIcon[] Hero;
		public Text[] HeroName;
		public MonoBehaviour Parent;
		public GameObject DotPrefab;
		public GameObject HeartPrefab;
		public GameObject EditNamePrefab;
		public GameObject PickPrefab;
		public StoreSO Store;
		public LevelSO LevelSO;
		public BackKeySO BackStack;
		public CommonAudioSource Audio;

		/// <summary>
		/// Spacing in local units between the dots along a relationship line.
		/// </summary>
		const float dotDist = 100;

		private int shownHeroID;
		private bool twIdDirty;
		/// <summary>
		/// Indexed by story level minus one, so levels 1 to 5 map to these labels.
		/// </summary>
		private static string[] heartLabel = new string[]
		{
			"熟人",
			"朋友",
			"在意",
			"大概喜欢",
			"在交往",
		};

		void Start()
		{
			int[] loveMap = Store.LoveMap;
			foreach (Couple c in Couple.All(6))
			{
				
				int Level = Store.Story[c.IndexIn(6)];
				// Pairs with no story progress, or with a dead member, get no line.
				if (Level == 0 || Store.Hero[c.Chief].Dead || Store.Hero[c.Buddy].Dead)
				{
					continue;
				}
				// A pair is skipped when either member's love map entry points to someone else; -1
				// sets no restriction.
				if ((loveMap[c.Chief] != -1 && loveMap[c.Chief] != c.Buddy) || (loveMap[c.Buddy] != -1 && loveMap[c.Buddy] != c.Chief))
				{
					continue;
				}

				Vector3 heroChiefPos = center(Hero[c.Chief]);
				Vector3 heroBuddyPos = center(Hero[c.Buddy]);

				Vector3 unit = (heroBuddyPos - heroChiefPos).normalized;
				float length = (heroBuddyPos - heroChiefPos).magnitude;

				// Dots fall at multiples of dotDist short of the far icon: a length of 350 gives k
				// = 1, 2, 3 at 100, 200 and 300.
				for (int k = 1; k < (length / dotDist); k++)
				{
					GameObject dot = Instantiate(DotPrefab, DotsGO.transform);
					dot.GetComponent<RectTransform>().localPosition = heroChiefPos + unit * k * dotDist;
					// A red line marks a pair whose chief has the buddy as its love map entry.
					if (loveMap[c.Chief] == c.Buddy)
					{
						dot.GetComponent<Image>().color = Color.red;
					}
				}

				GameObject note = Instantiate(HeartPrefab, DotsGO.transform);
				note.GetComponent<GraphHeartGO>().MessageText.text = heartLabel[Level - 1];
				// The heart sits at the midpoint between the two icon centers.
				note.GetComponent<RectTransform>().localPosition = heroChiefPos + (heroBuddyPos - heroChiefPos) / 2;
			}

			// Locked heroes get a black icon, a hidden name and no click listener; dead heroes
			// stay clickable but are greyed.
			for (int i = 0; i < Hero.Length; i++)
			{
				HeroIcon icon = Hero[i];
				icon.HeroID = i;
				if (!Store.Hero[i].Lock)
				{
					HeroName[i].text = Store.Hero[i].Name;
					// icon is declared inside the loop, so each listener captures its own icon and
					// reads HeroID when clicked.
					icon.GetComponent<Button>().onClick.AddListener(() =>
						{
							showDetail(icon.HeroID);
						});
					if (Store.Hero[i].Dead)
					{
						icon.BackImage.color = Color.gray;
						icon.FrontImage.color = Color.gray;
						icon.IconImage.color = Color.gray;
					}
				}
				else
				{
					icon.BackImage.color = Color.black;
					HeroName[i].text = "?????";
				}
			}

			// Page2 starts one width to the right, off screen; showDetail slides both pages left
			// by one width and OnBackClick slides them back.
			Page2.localPosition += new Vector3(Page2.rect.width, 0, 0);
		}

		void OnDestroy()
		{
			if (twIdDirty)
			{
				Picker.CacheRank(Parent, Store, null);
			}
		}

		/// <summary>
		/// Pops the handler that showDetail pushed.
		/// </summary>
		public void OnBackClick()
		{
			Page1.DOLocalMoveX(Page1.localPosition.x + Page1.rect.width, 0.2f);
			Page2.DOLocalMoveX(Page2.localPosition.x + Page2.rect.width, 0.2f);
			if (Audio != null)
			{
				Audio.PlayNG();
			}
			BackStack.Pop();
		}

		public void OnEditClick()
		{
			// The editor spawns one width to the right and slides in while Page2 slides left; its
			// callback saves the name, refreshes the labels and slides both back.
			GameObject editName = GameObject.Instantiate(EditNamePrefab, transform);
			EditNameGO nameGO = editName.GetComponent<EditNameGO>();
			nameGO.HeroID = shownHeroID;
			nameGO.DefaultName = Store.HeroName(shownHeroID);
			nameGO.Audio = Audio;
			nameGO.Callback = (name) =>
			{
				Store.SetHeroName(shownHeroID, name);
				resolveHero();
				hidePick(editName);
			};
			RectTransform editNameRT = editName.GetComponent<RectTransform>();
			editNameRT.localPosition += new Vector3(editNameRT.rect.width, 0, 0);
			editNameRT.DOLocalMoveX(editNameRT.localPosition.x - editNameRT.rect.width, 0.2f);

			Page2.DOLocalMoveX(Page2.localPosition.x - Page2.rect.width, 0.2f);
			if (Audio != null)
			{
				Audio.PlayOK();
			}
		}

		public void OnSocialClick()
		{
			GameObject pickGO = GameObject.Instantiate(PickPrefab, transform);
			PickGO picker = pickGO.GetComponent<PickGO>();
			List<long> nums = new List<long>();
			// Famous/<heroID> holds one ID per line; lines that don't parse as a long are skipped.
			foreach (string str in Resources.Load<TextAsset>(string.Format("Famous/{0}", shownHeroID)).text.Split('\n'))
			{
				long num;
				if (long.TryParse(str, out num))
				{
					nums.Add(num);
				}
			}
			picker.Famous = nums.ToArray();
			// Captured before picking so a reselection of the same account, or a clear of a hero
			// with no account, does not mark the rank cache dirty.
			long lastTwID = Store.Hero[shownHeroID].TwID;
			picker.PickCallback = (user) =>
			{
				Store.SetHeroTw(shownHeroID, user);
				if (user.ID != lastTwID)
				{
					twIdDirty = true;
				}
				resolveHero();
				hidePick(pickGO);
				if (Audio != null)
				{
					Audio.PlayOK();
				}
			};
			picker.ClearCallback = () =>
			{
				Store.SetHeroTw(shownHeroID, null);
				if (lastTwID != 0)
				{
					twIdDirty = true;
				}
				resolveHero();
				hidePick(pickGO);
				if (Audio != null)
				{
					Audio.PlayOK();
				}
			};
			picker.BackCallback = () =>
			{
				hidePick(pickGO);
				if (Audio != null)
				{
					Audio.PlayNG();
				}
			};

			RectTransform pickRT = pickGO.GetComponent<RectTransform>();
			pickRT.localPosition += new Vector3(pickRT.rect.width, 0, 0);
			pickRT.DOLocalMoveX(pickRT.localPosition.x - pickRT.rect.width, 0.2f);

			Page2.DOLocalMoveX(Page2.localPosition.x - Page2.rect.width, 0.2f);
			if (Audio != null)
			{
				Audio.PlayOK();
			}
		}

		private Vector3 center(HeroIcon hero)
		{
			RectTransform heroTrans = hero.GetComponent<RectTransform>();
			// Moves the pivot-based x to the rect's horizontal center: x 20, pivot 0 and width 100
			// give 20 - (0 - 0.5) * 100 = 70. The y value is kept as is.
			float retX = heroTrans.localPosition.x - (heroTrans.pivot.x - 0.5f) * heroTrans.sizeDelta.x;

			return new Vector3(retX, heroTrans.localPosition.y, 0);
		}

		private void showDetail(int heroID)
		{
			// Set first, because resolveHero and the edit and social handlers read it.
			shownHeroID = heroID;

			/// Page2
			resolveHero();
			HeroDetailGO detail = Page2.GetComponent<HeroDetailGO>();


			detail.DescText.text = Resources.Load<TextAsset>(string.Format("Profile/{0}", heroID)).text;
			List<int> likeList = new List<int>();
			List<int> dislikeList = new List<int>();
			// Collects every cook whose Like or Dislike list contains this hero, in LevelSO order.
			foreach (Cook cook in LevelSO.Cook)
			{
				if (Array.Exists(cook.Like, (e)=>e == heroID))
				{
					likeList.Add(cook.ID);
				}
				if (Array.Exists(cook.Dislike, (e)=>e == heroID))
				{
					dislikeList.Add(cook.ID);
				}
			}
			setCooks(likeList, detail.LikeImage);
			setCooks(dislikeList, detail.DislikeImage);
			// The sprite is swapped only for Weibo; otherwise the prefab's sprite stays.
			if (Config.Sns == SNS.Weibo)
			{
				detail.SocialIcon.sprite = Resources.Load<Sprite>("Icon/weibo");
			}

			Page1.DOLocalMoveX(Page1.localPosition.x - Page1.rect.width, 0.2f);
			Page2.DOLocalMoveX(Page2.localPosition.x - Page2.rect.width, 0.2f);
			if (Audio != null)
			{
				Audio.PlayOK();
			}
			BackStack.Push(OnBackClick);
		}

		/// <summary>
		/// Fills images in order up to the array length; cooks beyond it are not shown and unused
		/// images are hidden.
		/// </summary>
		private void setCooks(List<int> cooks, Image[] to)
		{
			for (int i = 0; i < to.Length; i++)
			{
				if (i < cooks.Count)
				{
					to[i].gameObject.SetActive(true);
					to[i].sprite = Resources.Load<Sprite>(string.Format("Cook/{0}", cooks[i]));
				}
				else
				{
					to[i].gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// The button labels depend on whether a social ID is linked (TwID above zero); it also
		/// updates the graph page's name label so both pages match.
		/// </summary>
		private void resolveHero()
		{
			HeroDetailGO detail = Page2.GetComponent<HeroDetailGO>();
			detail.HeroIcon.HeroID = shownHeroID;
			detail.NameText.text = Store.HeroName(shownHeroID);
			if (Store.Hero[shownHeroID].TwID > 0)
			{
				detail.EditText.text = "更改名字";
				detail.SocialText.text = "更改角色";
			}
			else
			{
				detail.EditText.text = "决定名字";
				detail.SocialText.text = "从SNS决定";
			}

			Hero[shownHeroID].HeroID = shownHeroID;
			HeroName[shownHeroID].text = Store.HeroName(shownHeroID);
		}

		/// <summary>
		/// Slides Page2 back right and the overlay out, then destroys the overlay when its tween
		/// completes.
		/// </summary>
		private void hidePick(GameObject pick)
		{
			RectTransform pickRT = pick.GetComponent<RectTransform>();
			Page2.DOLocalMoveX(Page2.localPosition.x + Page2.rect.width, 0.2f);
			pickRT.DOLocalMoveX(pickRT.localPosition.x + pickRT.rect.width, 0.2f).OnComplete(() =>
				{
					GameObject.Destroy(pick);
				});
		}
	}
}
