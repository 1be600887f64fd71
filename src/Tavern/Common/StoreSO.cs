/*
 * Wraps a Store that is loaded lazily from PlayerPrefs JSON, or created and initialized when
 * nothing is saved, and exposes it through read-only properties. Most mutating methods delegate to
 * Store and then call Save, which writes the whole Store back as JSON. Randomness reaches Store as
 * a lambda that returns UnityEngine.Random.Range(0, e), so it is always in [0, e). ForceStep,
 * AddMoney and Reset change the data without saving, so their effect lasts only until the next
 * Save or reload.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Tavern.Common
{
	[CreateAssetMenu]
	public class StoreSO : ScriptableObject
	{
		public int Money       { get { return store.Money; } }

		public int Grade       { get { return store.Grade; } }

		public int Turn        { get { return store.Turn; } }
		public long StepAt     { get { return store.StepAt; } }

		public StoreHero[] Hero { get { return store.Hero; } }
		public int HeroQuest    { get { return store.HeroQuest; } }
		public int HeroOffense  { get { return store.HeroOffense; } }
		public int HeroDefense  { get { return store.HeroDefense; } }

		public StoreQuestState Quest  { get { return store.Quest; } }
		public int[] Drop             { get { return store.Drop; } }
		public int[] Story            { get { return store.Story; } }

		public int[] Material  { get { return store.Material; } }
		public bool[] Dungeon  { get { return store.Dungeon; } }
		public bool[] Recipe   { get { return store.Cook; } }
		/// <summary>
		/// Turns the stored int counters into flags, where any positive value counts as seen.
		/// </summary>
		public IEnumerable<bool> Memory { get { return store.Memory.Select(e => e > 0); } }
		public int[] LoveMap   { get { return store.LoveMap(); } }

		public int Tutorial             { get { return store.Tutorial; } }
		/// <summary>
		/// The window is 7 * 24 * 3600 = 604800 units of Util.Now after AdCouponAt, which is a week
		/// when both are in seconds.
		/// </summary>
		public bool AdCoupon            { get { return Util.Now < (store.AdCouponAt + 7 * 24 * 3600); } }
		public bool BeerCoupon          { get { return store.BeerCoupon == 1; } }
		public bool Review              { get { return store.Review == 1; } }

		#region 保存対象
		Store store_;
		static string key = "tavern_store";
		/// <summary>
		/// On first access an empty PlayerPrefs string means there is no save, so a fresh Store is
		/// initialized; otherwise the JSON is deserialized. Later reads reuse the cached instance
		/// until Reset replaces it.
		/// </summary>
		Store store
		{
			get
			{
				if (store_ == null)
				{
					string str = PlayerPrefs.GetString(key);
					if (str.Length == 0)
					{
						store_ = new Store();
						store_.Init();
					}
					else
					{
						store_ = JsonUtility.FromJson<Store>(str);
					}
				}
				return store_;
			}
		}
		#endregion

		void OnDisable()
		{
		}

		public bool CanStep           { get { return store.CanStep(Util.Now); } }
		/// <summary>
		/// Steps and saves only when Store allows a step at the current time; otherwise it changes
		/// nothing and returns false.
		/// </summary>
		public bool CheckStep()
		{
			if (CanStep)
			{
				store.Step(Util.Now, (e) => UnityEngine.Random.Range(0, e));
				Save();
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Couple orders the pair, so the argument order doesn't matter. The fee is read after the
		/// completion has been applied and saved.
		/// </summary>
		public int QuestComplete(int chief, int buddy, Dungeon dungeon, Cook cook)
		{
			store.QuestComplete(new Couple(chief, buddy), dungeon, cook, (e) => UnityEngine.Random.Range(0, e));
			Save();

			return store.QuestFee(cook);
		}

		public AttackResult Attack()
		{
			Couple couple = new Couple(store.HeroOffense, store.HeroDefense);
			int storyID = couple.IndexIn(6);
			// Each pair owns five memory slots, and this picks the last one: pair index 6 gives (6
			// + 1) * 5 - 1 = 34.
			int memoryID = (storyID + 1) * 5 - 1;
			// The check runs before Attack, so the toast is set only for a memory that was not yet
			// unlocked.
			if (store.Memory[memoryID] == 0)
			{
				global::Tavern.Tavern.ToastGO.Memory = memoryID;
			}
			AttackResult result = store.Attack((e) => UnityEngine.Random.Range(0, e));
			Save();
			return result;
		}

		public int Upgrade()
		{
			int money = store.Upgrade((e) => UnityEngine.Random.Range(0, e));
			Save();
			return money;
		}

		public void SetHeroName(int heroID, string name)
		{
			store.SetHeroName(heroID, name);
			Save();
		}

		/// <summary>
		/// A user supplies the name, ID and large icon; null clears the ID and icon but keeps the
		/// current name.
		/// </summary>
		public void SetHeroTw(int heroID, SNSUser user)
		{
			if (user != null)
			{
				store.Hero[heroID].Name = user.Name;
				store.Hero[heroID].TwID = user.ID;
				store.Hero[heroID].IconURL = user.LargeIcon;
			}
			else
			{
				store.Hero[heroID].TwID = 0;
				store.Hero[heroID].IconURL = string.Empty;
			}
			Save();
		}

		public void Unlock(Cook cook)
		{
			store.Unlock(cook);
			Save();
		}

		public void Unlock(Dungeon dgn)
		{
			store.Unlock(dgn);
			Save();
		}

		public void BuyDrop(List<Material> materials)
		{
			store.BuyDrop(materials);
			Save();
		}

		public void ForceStep()
		{
			store.StepAt = 0;
		}

		public void ForceQuest(int heroID)
		{
			store.HeroQuest = heroID;
			store.Hero[heroID].State = StoreHeroState.Attend;
			Save();
		}

		public void SetAdCoupon(long at)
		{
			store.AdCouponAt = at;
			Save();
		}

		/// <summary>
		/// Marks the coupon as used, unlocks recipe slot 19 and adds two to material slot 1, all in
		/// one save.
		/// </summary>
		public void SetBeerCoupon()
		{
			store.BeerCoupon = 1;
			store.Cook[19] = true;
			store.Material[1] += 2;
			Save();
		}

		public void AddMoney(int money)
		{
			store.Money += money;
		}

		public void RivalDone(int heroID)
		{
			store.Hero[heroID].Rival = 1;
			// Rival memories come after the five slots per story entry; if Story had 15 entries,
			// hero 2 would use 15 * 5 + 2 = 77.
			int offset = (store.Story.Length) * 5 + heroID;
			if (store.Memory[offset] == 0)
			{
				global::Tavern.Tavern.ToastGO.Memory = offset;
			}
			store.Memory[offset] = 1;
			Save();
		}

		public string HeroName(int heroID)
		{
			return Hero[heroID].Name;
		}

		/// <summary>
		/// Ignores the stored icon URL and picks a resource path by parity, so hero 3 gives
		/// "Icon/1".
		/// </summary>
		public string HeroIcon(int heroID)
		{
			return string.Format("Icon/{0}", heroID % 2);
		}

		public void StepTutorial()
		{
			store.Tutorial++;
			Save();
		}

		/// <summary>
		/// StepTutorial counts Tutorial up: 1 means the quest tutorial is running and 2 means the
		/// tutorial is finished.
		/// </summary>
		public bool TutorialQuest { get { return store.Tutorial == 1; } }
		public bool TutorialDone  { get { return store.Tutorial == 2; } }

		public void NewGame()
		{
			store.NewGame();
			Save();
		}

		public void ReviewDone()
		{
			store.Review = 1;
			Save();
		}

		/// <summary>
		/// Serializes the whole Store and flushes PlayerPrefs right away.
		/// </summary>
		public void Save()
		{
			PlayerPrefs.SetString(key, JsonUtility.ToJson(store));
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Replaces the cached Store in memory only; the saved JSON stays until Save runs.
		/// </summary>
		public void Reset()
		{
			store_ = new Store();
			store_.Init();
		}
	}
}
