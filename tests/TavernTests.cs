/*
 * End-to-end tests that drive the game through scripted clicks, waits and typing against the
 * tavern, the quest scene and the relationship graph. Each test first writes store state with Save
 * and then boots a scene. The static SwallowImage fields carry the chief, buddy, dungeon and story
 * from the tavern into the quest scene, and some tests set them directly to start there.
 * Assertions read visible text, played sounds, ad calls and the store afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using Tavern.Common;
using Tavern.Graph;
using Tavern.Popup;
using Tavern.Quest;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tavern.Tests
{
	/// <summary>The jobs of the tavern, the quest scene and the graph, from the start.</summary>
	public class TavernTests : GameTest
	{
		/// <summary>Hero 0 asks for a companion this turn.</summary>
		static void heroZeroWaits(System.Action<StoreSO> edit = null)
		{
			// CheckStep runs first and ForceQuest(0) second. The optional edit runs last, so a
			// test can force more quests or set story stages on top.
			Save((s) =>
			{
				s.CheckStep();
				s.ForceQuest(0);
				edit?.Invoke(s);
			});
		}

		[Fact]
		public void NewTurnRequestAndCommittingAQuest()
		{
			// One unit of material 0 gives the cook list something to show. The test expects its
			// count in red, and the count moves after the bread button is tapped.
			heroZeroWaits((s) => s.Material[0] = 1);
			Game.Boot("tavern");
			Assert.Contains("勇者1一个人坐在酒馆的角落", Game.Look());
			Assert.Contains("「老板，我在找一起去冒险的伙伴」", Do("click tap"));

			// Leaving before a buddy is introduced plays two beeps and pays no fee.
			Do("click 就这样走吧");
			Assert.Equal(new[] { "beep", "beep" }, AudioSource.Played);
			Assert.DoesNotContain("介绍费", Game.Look());

			Do("click 介绍同行伙伴");
			Assert.Equal(new[] { "勇者2", "勇者3" }, Labels("buddy"));
			Do("click 勇者3");
			Do("click 推荐目的地地下城");
			Assert.Equal(new[] { "史莱姆洞窟" }, Labels("item"));
			Do("click item");

			Assert.Contains("2/1", Do("click 卖料理"));
			var num = Game.Visible<PopupCookListButton>().Single().NumText[0];
			Assert.Equal(Color.red, num.color);
			float x = num.transform.localPosition.x;
			Game.Buttons().First((b) => Game.Label(b) == "面包").onClick.Invoke();
			Game.Run(0.2f);
			Assert.NotEqual(x, num.transform.localPosition.x);
			Assert.Equal("beep", AudioSource.Played.Last());
			Do("click 不卖料理");

			Assert.Contains("收到介绍费10G", Do("click 就这样走吧"));
			Assert.Equal(110, Store.Money);
			// The buddy picked was hero index 2, so the story stage for the couple (0, 2) moves to
			// 1.
			Assert.Equal(1, Store.Story[new Couple(0, 2).IndexIn(6)]);
			Assert.Contains("解锁了新的回忆", Game.Look());
			Do("click tap");
			Assert.NotNull(Find<SwallowImage>());
			// These values are what the quest scene reads when it starts.
			Assert.Equal(new[] { 0, 2, 0, 0 }, new[] { SwallowImage.ChiefID, SwallowImage.BuddyID, SwallowImage.DungeonID, SwallowImage.Story });
		}
	
		[Fact]
		public void BuddyListLeavesOutHeroesWhoCannotGo()
		{
			// The edits force quests for heroes 3 and 4 and set story stages for three couples.
			// The test then expects only one buddy and two heart images on its button.
			heroZeroWaits((s) =>
			{
				s.ForceQuest(3);
				s.ForceQuest(4);
				s.ForceQuest(0);
				s.Story[new Couple(1, 2).IndexIn(6)] = 5;
				s.Story[new Couple(0, 3).IndexIn(6)] = 4;
				s.Story[new Couple(0, 4).IndexIn(6)] = 2;
			});
			Game.Boot("tavern");
			Do("click tap");
			Do("click 介绍同行伙伴");
			Assert.Equal(new[] { "勇者5" }, Labels("buddy"));
			Assert.Equal(2, Find<PopupListButton>().HeartImage.Count((e) => e != null));
		}

		[Fact]
		public void QuestSceneTalkForkAutoSkipLogAndResult()
		{
			Save((s) =>
			{
				s.SetHeroName(0, "阿尔");
				s.SetHeroName(1, "贝蒂");
			});
			// Setting the statics directly starts the quest scene without the tavern; Run(6) lets
			// its opening finish.
			SwallowImage.ChiefID = 1;
			SwallowImage.BuddyID = 0;
			SwallowImage.Story = 1;
			SwallowImage.Success = true;
			Game.Boot("quest");
			Game.Run(6);
			Assert.Contains("今天两人也一起出发了。", Game.Look());
			Assert.Contains("「阿尔，路线我定好了。」", Do("click tap"));
			var talker = Find<TalkerGO>();
			Assert.Equal(new[] { "贝蒂", "贝" }, new[] { talker.NameText.text, talker.InitialText.text });

			TapUntil("一起训练");
			Assert.Contains("一起吃饭", Game.Look());
			Assert.Contains("「好主意，明早就去练剑！」", Do("click 一起训练"));

			Do("click 记录");
			// The log is expected to hold six lines up to the fork answer.
			Assert.Equal(6, Labels("line").Length);
			Assert.Contains("今天两人也一起出发了。", Do("click line"));
			Do("click 自动");
			Assert.Contains("「阿尔，路线我定好了。」", Do("wait 2"));
			Do("click 跳过");
			Assert.Contains("一起吃饭", Do("wait 3"));
			Do("click 一起吃饭");
			string result = TapUntil("冒险成功");
			Assert.Contains("贝蒂和阿尔似乎很合拍", result);
			var heart = Find<ResultGO>().HeartImage[1];
			bool blinked = false;
			// Thirty frames of 0.05 s give 1.5 s for the second heart to show gray at least once.
			for (int i = 0; i < 30; i++)
			{
				Engine.Frame(0.05f);
				blinked |= heart.color.Equals(Color.gray);
			}
			Assert.True(blinked);
			var hearts = Find<ResultGO>().HeartImage.Select((e) => e.color.Equals(Color.white));
			Assert.Equal(new[] { true, true, false, false, false }, hearts);

			Do("click ResultGO");
			// Closing the result shows an insert ad with 45 and then hides the banner; Run(2) lets
			// the tavern load again.
			Assert.Equal(new[] { "ShowAd insert 45", "HideBanner" }, AdManager.Calls.TakeLast(2));
			Game.Run(2);
			Assert.NotNull(Find<Tavern.TavernGO>());
		}

		[Fact]
		public void QuestTalkOpeningWithAFadeinStarts()
		{
			// The file name follows the chief, buddy and story set below. The finally block
			// deletes it so later tests never read it.
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Talk", "01_5.txt");
			File.WriteAllText(file, "fadein\n两人出发了。\n");
			try
			{
				SwallowImage.ChiefID = 0;
				SwallowImage.BuddyID = 1;
				SwallowImage.Story = 5;
				Game.Boot("quest");
				Game.Run(8);
				Assert.Contains("两人出发了。", Game.Look());
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ConfessionOnTheNextTurnShowsInTheGraph(bool accepted)
		{
			Save((s) =>
			{
				// Story 0 at stage 4, with mutual love at 4 or -1, makes the next tavern boot
				// start the confession quest.
				s.Story[0] = 4;
				s.Hero[0].Love[1] = s.Hero[1].Love[0] = accepted ? 4 : -1;
			});
			Game.Boot("tavern");
			Game.Run(6);
			Assert.Equal(4, SwallowImage.Story);
			TapUntil(accepted ? "表白成功" : "表白失败");
			Do("click ResultGO");
			Game.Run(2);
			Do("click 关系图");
			var graph = Find<GraphGO>();
			var dots = Game.Visible<Image>(graph.DotsGO.transform).Where((e) => e.name == "dot(Clone)").ToArray();
			if (accepted)
			{
				Assert.NotEmpty(dots);
				Assert.All(dots, (e) => Assert.Equal(Color.red, e.color));
				Assert.Equal("在交往", Game.Visible<GraphHeartGO>(graph.DotsGO.transform).Single().MessageText.text);
			}
			else
			{
				Assert.Empty(dots);
				Assert.Equal(Color.gray, graph.Hero[1].IconImage.color);
				Assert.Equal(StoreHeroState.Dead, Store.Hero[1].State);
			}
		}

		[Fact]
		public void GraphLinesDetailBackAndRename()
		{
			// Couple (0, 2) at stage 2 is expected to show one heart labelled as friends.
			heroZeroWaits((s) => s.Story[new Couple(0, 2).IndexIn(6)] = 2);
			Game.Boot("tavern");
			Do("click 关系图");
			var graph = Find<GraphGO>();
			Assert.Equal(new[] { "勇者1", "勇者2", "勇者3", "?????", "?????", "?????" }, graph.HeroName.Select((e) => e.text));
			Assert.Equal(new[] { "朋友" }, Game.Visible<GraphHeartGO>(graph.DotsGO.transform).Select((e) => e.MessageText.text));
			// The dots parent is expected to hold one child besides the three dots.
			Assert.Equal(3, graph.DotsGO.transform.childCount - 1);
			// A locked hero's detail does not open.
			Assert.DoesNotContain("决定名字", Do("click ?????"));

			string detail = Do("click 勇者1");
			Assert.Contains(Resources.Load<TextAsset>("Profile/0").text.Trim(), detail);
			var page = graph.Page2.GetComponent<HeroDetailGO>();
			Assert.Equal(5, page.LikeImage.Count((e) => e.gameObject.activeSelf));
			Assert.Equal(3, page.DislikeImage.Count((e) => e.gameObject.activeSelf));
			Assert.Equal(new[] { "决定名字", "从SNS决定" }, new[] { page.EditText.text, page.SocialText.text });
			Assert.Contains("?????", Do("back"));
			Do("click 勇者1");
			Assert.Contains("?????", Do("click 返回"));

			Do("click 勇者1");
			Do("click 决定名字");
			// An empty name is rejected: the confirm dialog stays open.
			Do("type ");
			Assert.Contains("确定", Do("click 确定"));
			Do("type 阿尔");
			Do("click 确定");
			Assert.Equal("阿尔", graph.HeroName[0].text);
			Assert.Equal("阿尔", Store.HeroName(0));
			Do("click 关系图");
			Do("click tap");
			// The new name is also used by talk in the next quest.
			Assert.Equal("阿尔", Find<TalkerGO>().NameText.text);
		}
	}
}
