using System;
using System.Collections.Generic;
using System.Linq;

namespace Tavern.Common
{
	public enum StoreHeroState { NotExist, Lock, Attend, Dead }

	public enum StoreQuestState { None, Wait, Success, Failure }

	public enum AttackResult { Failure, Success }

	/// <summary>
	/// The saved game that StoreSO wraps. rand(n) gives 0..n-1. Callers check money and materials.
	/// Story (per couple, Couple.IndexIn(6) order): 0-4 quests, 5 dating. Memory: five per couple
	/// (one per story), then one per hero for its rival.
	/// </summary>
	[Serializable]
	public class Store
	{
		public int Money;
		public int Grade;
		public int Turn;
		public long StepAt;
		public StoreHero[] Hero;
		public int HeroQuest;
		public int HeroOffense;
		public int HeroDefense;
		public StoreQuestState Quest;
		public int[] Drop;
		public int[] Story;
		public int[] Material;
		public bool[] Dungeon;
		public bool[] Cook;
		public int[] Memory;
		public int Tutorial;
		public long AdCouponAt;
		public int BeerCoupon;
		public int Review;

		public void Init()
		{
			Money = 100;
			Grade = 0;
			Turn = 0;
			StepAt = 0;
			Hero = Enumerable.Range(0, 6).Select(i => new StoreHero
			{
				Name = "勇者" + (i + 1),
				IconURL = string.Empty,
				State = i < 3 ? StoreHeroState.Attend : StoreHeroState.Lock,
			}).ToArray();
			HeroQuest = HeroOffense = HeroDefense = -1;
			Quest = StoreQuestState.None;
			Story = new int[15];
			Memory = new int[15 * 5 + 6];
			Material = Enumerable.Repeat(2, 6).ToArray();
			Drop = new int[6];
			Dungeon = new bool[5];
			Dungeon[0] = true;
			Cook = new bool[20];
			Cook[0] = true;
			Tutorial = 0;
			AdCouponAt = 0;
			BeerCoupon = 0;
			Review = 0;
		}

		public bool CanStep(long now)
		{
			return now >= StepAt;
		}

		/// <summary>
		/// A new turn, ten minutes long: a waiting hero, a due confession, materials on sale.
		/// rand is drawn in that order.
		/// </summary>
		public void Step(long now, Func<int, int> rand)
		{
			Turn++;
			StepAt = now + 600;
			var attend = Enumerable.Range(0, Hero.Length).Where(i => Hero[i].State == StoreHeroState.Attend).ToArray();
			HeroQuest = attend.Length == 0 ? -1 : attend[rand(attend.Length)];
			Quest = attend.Length == 0 ? StoreQuestState.None : StoreQuestState.Wait;
			var loveMap = LoveMap();
			var due = Couple.All(6).Where(c => Story[c.IndexIn(6)] == 4
				&& attend.Contains(c.Chief) && attend.Contains(c.Buddy)
				&& loveMap[c.Chief] == -1 && loveMap[c.Buddy] == -1).ToArray();
			var couple = due.Length == 0 ? null : due[rand(due.Length)];
			HeroOffense = couple == null ? -1 : couple.Chief;
			HeroDefense = couple == null ? -1 : couple.Buddy;
			for (int i = 0; i < Drop.Length; i++)
			{
				Drop[i] = rand(3);
			}
		}

		/// <summary>
		/// The couple's quest: its story moves on, and it succeeds more often in easy dungeons and
		/// with a dish the two like (60% - 10% per dungeon ID + 20% per liker - 20% per disliker).
		/// </summary>
		public void QuestComplete(Couple couple, Dungeon dungeon, Cook cook, Func<int, int> rand)
		{
			int i = couple.IndexIn(6);
			Memory[i * 5 + Story[i]] = 1;
			Story[i]++;
			Func<int[], int> count = ids => ids.Count(h => h == couple.Chief || h == couple.Buddy);
			bool success = rand(100) < 60 - 10 * dungeon.ID + 20 * count(cook.Like) - 20 * count(cook.Dislike);
			if (success)
			{
				Hero[couple.Chief].Love[couple.Buddy]++;
				Hero[couple.Buddy].Love[couple.Chief]++;
			}
			foreach (var kv in cook.MaterialNum())
			{
				Material[kv.Key] -= kv.Value;
			}
			Money += QuestFee(cook);
			Quest = success ? StoreQuestState.Success : StoreQuestState.Failure;
		}

		public int QuestFee(Cook cook)
		{
			return 10 + cook.Price;
		}

		/// <summary>
		/// HeroOffense confesses to HeroDefense: accepted, the two are dating (story 5); refused,
		/// HeroDefense is gone. Each point of their love for each other adds 10%, on top of 20%.
		/// </summary>
		public AttackResult Attack(Func<int, int> rand)
		{
			int off = HeroOffense, def = HeroDefense;
			int i = new Couple(off, def).IndexIn(6);
			Memory[i * 5 + 4] = 1;
			bool success = rand(10) < 2 + Hero[off].Love[def] + Hero[def].Love[off];
			if (success)
			{
				Story[i] = 5;
			}
			else
			{
				Hero[def].State = StoreHeroState.Dead;
			}
			HeroOffense = HeroDefense = -1;
			return success ? AttackResult.Success : AttackResult.Failure;
		}

		/// <summary>
		/// Pays 100 x (Grade + 1) for the next grade, and a random locked hero attends. Returns the
		/// cost, or 0 (and changes nothing) when no hero is locked.
		/// </summary>
		public int Upgrade(Func<int, int> rand)
		{
			var locked = Enumerable.Range(0, Hero.Length).Where(i => Hero[i].State == StoreHeroState.Lock).ToArray();
			if (locked.Length == 0)
			{
				return 0;
			}
			int cost = 100 * (Grade + 1);
			Money -= cost;
			Grade++;
			Hero[locked[rand(locked.Length)]].State = StoreHeroState.Attend;
			return cost;
		}

		public void SetHeroName(int heroID, string name)
		{
			Hero[heroID].Name = name;
		}

		public void Unlock(Cook cook)
		{
			Cook[cook.ID] = true;
			Money -= cook.Price;
		}

		public void Unlock(Dungeon dungeon)
		{
			Dungeon[dungeon.ID] = true;
			Money -= dungeon.Price;
		}

		/// <summary>
		/// Each entry buys one unit of that material from this turn's Drop.
		/// </summary>
		public void BuyDrop(List<Material> materials)
		{
			foreach (var m in materials)
			{
				Material[m.ID]++;
				Drop[m.ID]--;
				Money -= m.Price;
			}
		}

		/// <summary>
		/// Starts over, keeping the memories, the tutorial, the review, the coupons and the
		/// beer coupon's recipe.
		/// </summary>
		public void NewGame()
		{
			var memory = Memory;
			int tutorial = Tutorial, review = Review, beerCoupon = BeerCoupon;
			long adCouponAt = AdCouponAt;
			Init();
			Memory = memory;
			Tutorial = tutorial;
			Review = review;
			AdCouponAt = adCouponAt;
			BeerCoupon = beerCoupon;
			Cook[19] = BeerCoupon == 1;
		}

		/// <summary>
		/// Each hero's dating partner (story 5), -1 for none.
		/// </summary>
		public int[] LoveMap()
		{
			var map = Enumerable.Repeat(-1, 6).ToArray();
			foreach (var c in Couple.All(6))
			{
				if (Story[c.IndexIn(6)] == 5)
				{
					map[c.Chief] = c.Buddy;
					map[c.Buddy] = c.Chief;
				}
			}
			return map;
		}
	}
}
