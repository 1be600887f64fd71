/*
 * Tests the rules of the saved game through StoreSO, the way the game calls it. The load helper
 * resets the engine and creates a new StoreSO, which reads what the earlier instance saved. The
 * tests cover turn steps, quest results, quest chance, confessions, upgrades, unlocks and
 * purchases, and a new game. The chance test uses a plain Store with the dice roll passed in as a
 * function, so it can hit the exact threshold.
 */
using System.Collections.Generic;
using System.Linq;
using Tavern.Common;
using UnityEngine;
using Xunit;

namespace Tavern.Tests
{
	/// <summary>The saved game's rules, through StoreSO as the game calls it.</summary>
	public class StoreTests : GameTest
	{
		/// <summary>
		/// Level data is loaded once for the class. Dungeons, dishes and materials are taken from
		/// it by index.
		/// </summary>
		static readonly LevelSO level = Resources.Load<LevelSO>("LevelSO");

		/// <summary>
		/// The base constructor has already pointed PERSISTENT_DATA_PATH at this test's folder, so
		/// the new instance reads this test's save.
		/// </summary>
		static StoreSO load()
		{
			Engine.Reset();
			return ScriptableObject.CreateInstance<StoreSO>();
		}

		[Fact]
		public void SavedGameReloadsAndStepsOnlyWhenTheTimeHasCome()
		{
			var store = ScriptableObject.CreateInstance<StoreSO>();
			Assert.True(store.CheckStep());
			// A second CheckStep in the same turn gives false. After a reload it stays false until
			// ForceStep, and then the turn goes from 1 to 2.
			Assert.False(store.CheckStep());
			Assert.Equal(StoreQuestState.Wait, store.Quest);
			Assert.Equal(StoreHeroState.Attend, store.Hero[store.HeroQuest].State);
			store.SetHeroName(4, "露娜");

			store = load();
			Assert.Equal(1, store.Turn);
			Assert.Equal("露娜", store.HeroName(4));
			Assert.False(store.CheckStep());
			store.ForceStep();
			Assert.True(store.CheckStep());
			Assert.Equal(2, store.Turn);
		}

		[Fact]
		public void QuestMovesStoryAndMemoryUsesTheDishAndPaysTheFee()
		{
			var store = ScriptableObject.CreateInstance<StoreSO>();
			// The game starts with 100 money. The quest returns 20 and money ends at 120. Dish 0
			// uses up material 0, leaving none.
			Assert.Equal(20, store.QuestComplete(1, 0, level.Dungeon[0], level.Cook[0]));
			Assert.Equal(1, store.Story[0]);
			Assert.True(store.Memory.First());
			Assert.Equal(0, store.Material[0]);
			Assert.Equal(120, store.Money);
			Assert.NotEqual(StoreQuestState.Wait, store.Quest);

			// Without a dish the quest returns 10, and story 0 advances once more.
			Assert.Equal(10, store.QuestComplete(0, 1, level.Dungeon[0], Cook.Empty));
			Assert.Equal(2, store.Story[0]);
			Assert.Equal(new[] { true, true, false }, store.Memory.Take(3));
		}

		[Theory]
		[InlineData(0, 1, 2, 0, 60)]   // a dish neither of the two likes or dislikes
		[InlineData(0, 1, 0, 0, 80)]   // hero 0 likes bread
		[InlineData(0, 3, 0, 0, 60)]   // hero 0 likes it, hero 3 does not
		[InlineData(1, 2, 12, 0, 100)] // both like juice
		[InlineData(1, 2, 1, 2, 40)]   // a harder dungeon
		[InlineData(2, 3, 0, 1, 30)]   // disliked, in the forest
		public void QuestChanceFollowsLikesDislikesAndDungeon(int chief, int buddy, int cook, int dungeon, int chance)
		{
			// Each case runs twice. A roll of chance - 1 must succeed and a roll of chance must
			// fail, which pins the rule to roll < chance. For example, with chance 60, a roll of
			// 59 succeeds and a roll of 60 fails.
			foreach (var roll in new[] { chance - 1, chance })
			{
				var store = new Store();
				store.Init();
				// The roll function ignores its argument and always returns the fixed roll.
				store.QuestComplete(new Couple(chief, buddy), level.Dungeon[dungeon], level.Cook[cook], (n) => roll);
				var success = roll < chance;
				Assert.Equal(success ? StoreQuestState.Success : StoreQuestState.Failure, store.Quest);
				Assert.Equal(success ? 1 : 0, store.Hero[chief].Love[buddy]);
				// Only a success raises love, by 1, in both directions. A failure leaves both at
				// 0.
				Assert.Equal(success ? 1 : 0, store.Hero[buddy].Love[chief]);
			}
		}

		/// <summary>Heroes 0 and 1 at story 4 with the given love for each other; the next turn
		/// makes 0 confess to 1.</summary>
		static StoreSO confessing(int love)
		{
			var store = ScriptableObject.CreateInstance<StoreSO>();
			// Reset gives a fresh game, and then story 0 and the mutual love are set by hand.
			store.Reset();
			store.Story[0] = 4;
			store.Hero[0].Love[1] = store.Hero[1].Love[0] = love;
			Assert.True(store.CheckStep());
			Assert.Equal(new[] { 0, 1 }, new[] { store.HeroOffense, store.HeroDefense });
			return store;
		}

		[Fact]
		public void ConfessionAcceptedMakesACoupleRefusedTakesTheHeroAway()
		{
			var store = confessing(4);
			Assert.Equal(AttackResult.Success, store.Attack());
			Assert.Equal(5, store.Story[0]);
			// LoveMap gives each hero's partner index, or -1 for none, so heroes 0 and 1 point at
			// each other. ToastGO.Memory moves from the -1 set in the base constructor to 4.
			Assert.Equal(new[] { 1, 0, -1, -1, -1, -1 }, store.LoveMap);
			Assert.Equal(-1, store.HeroOffense);
			Assert.Equal(4, global::Tavern.Tavern.ToastGO.Memory);
			// A dating couple is not asked to confess again.
			store.ForceStep();
			store.CheckStep();
			Assert.Equal(-1, store.HeroOffense);

			store = confessing(-1);
			// With love at -1 the confession fails. Hero 1 is dead and no longer exists, story 0
			// stays at 4, and nobody is paired.
			Assert.Equal(AttackResult.Failure, store.Attack());
			Assert.True(store.Hero[1].Dead);
			Assert.False(store.Hero[1].Exist());
			Assert.Equal(4, store.Story[0]);
			Assert.All(store.LoveMap, (e) => Assert.Equal(-1, e));
		}

		[Fact]
		public void UpgradeBringsALockedHeroUntilNoneIsLeft()
		{
			var store = ScriptableObject.CreateInstance<StoreSO>();
			// Upgrades cost 100, 200 and 300, so money goes from 100 to -500. Once every hero
			// attends, a fourth upgrade returns 0 and changes neither grade nor money.
			Assert.Equal(100, store.Upgrade());
			Assert.Equal(200, store.Upgrade());
			Assert.Equal(300, store.Upgrade());
			Assert.Equal(3, store.Grade);
			Assert.Equal(100 - 600, store.Money);
			Assert.All(store.Hero, (h) => Assert.Equal(StoreHeroState.Attend, h.State));
			Assert.Equal(0, store.Upgrade());
			Assert.Equal(3, store.Grade);
			Assert.Equal(-500, store.Money);
		}

		[Fact]
		public void UnlockAndBuyDropPayAndAdd()
		{
			var store = ScriptableObject.CreateInstance<StoreSO>();
			store.CheckStep();
			var drop = store.Drop.ToArray();
			store.Unlock(level.Dungeon[1]);
			store.Unlock(level.Cook[4]);
			Assert.True(store.Dungeon[1]);
			Assert.True(store.Recipe[4]);
			// The two unlocks together take 140 from the starting 100.
			Assert.Equal(100 - 100 - 40, store.Money);
			store.BuyDrop(new List<Material> { level.Material[3], level.Material[3], level.Material[5] });
			// Every material starts at 2. Buying two of material 3 and one of material 5 gives 4
			// and 3; the drop stock of material 3 falls by 2, and the purchase costs 25.
			Assert.Equal(new[] { 2, 2, 2, 4, 2, 3 }, store.Material);
			Assert.Equal(drop[3] - 2, store.Drop[3]);
			Assert.Equal(-40 - 25, store.Money);
		}

		[Fact]
		public void NewGameKeepsMemoriesAndTheBeerCoupon()
		{
			var store = ScriptableObject.CreateInstance<StoreSO>();
			// The quest with heroes 0 and 2 sets memory 5, which NewGame keeps.
			store.QuestComplete(0, 2, level.Dungeon[0], Cook.Empty);
			store.SetBeerCoupon();
			store.Upgrade();
			store.NewGame();
			store = load();
			Assert.Equal(0, store.Story[1]);
			Assert.True(store.Memory.ElementAt(5));
			Assert.True(store.BeerCoupon);
			Assert.True(store.Recipe[19]);
			// NewGame resets the materials to 2 each and money to 100, and locks three heroes
			// again. Memories, the beer coupon and recipe 19 carry over.
			Assert.Equal(new[] { 2, 2, 2, 2, 2, 2 }, store.Material);
			Assert.Equal(100, store.Money);
			Assert.Equal(3, store.Hero.Count((h) => h.Lock));
		}
	}
}
