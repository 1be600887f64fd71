/*
 * Tests choosing a hero from the SNS and the tavern's timeline. The Weibo tests run in process
 * through typed commands. The Twitter test starts the host assembly as a child process with --sns
 * twitter and writes commands to its standard input. The child gets this test's
 * PERSISTENT_DATA_PATH, so its save lands where the test later loads it back with a fresh StoreSO.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Host;
using Tavern.Graph;
using Tavern.Popup;
using Tavern.Ralvaro;
using Tavern.Social;
using UnityEngine;
using Xunit;

namespace Tavern.Tests
{
	/// <summary>Heroes from the SNS and the tavern's timeline, on Weibo (the default) and on Twitter.</summary>
	public class SnsTests : GameTest
	{
		[Fact]
		public void PickAHeroFromWeibo()
		{
			// The save is written before Game.Boot, so the tavern loads it at start.
			Save((s) =>
			{
				s.CheckStep();
				s.ForceQuest(0);
			});
			Game.Boot("tavern");
			Do("click 关系图");
			Do("click 勇者1");
			Do("click 从SNS决定");
			var ranked = new[] { "李明", "王芳", "张伟", "赵雪", "陈静", "刘洋", "杨帆" };
			Assert.Equal(ranked, Labels("user"));
			Do("click 搜索");
			// Searching with an empty field gives the same ranked list as opening the picker.
			Assert.Equal(ranked, Labels("user"));
			Do("type 勇者27岁单身");
			Do("click 搜索");
			// 李明 is user 2001, who wrote two matching statuses, so his name shows twice: one entry
			// per status, not per user.
			Assert.Equal(new[] { "刘洋", "孙丽", "王芳", "李明", "李明" }, Labels("user"));

			Assert.Contains("更改角色", Do("click 李明"));
			// Picking a user stores the display name, the numeric ID and the 180-pixel icon URL on
			// hero 0.
			Assert.Equal(new object[] { "李明", 2001L, "https://example.com/wb/2001_180.jpg" }, new object[] { Store.Hero[0].Name, Store.Hero[0].TwID, Store.Hero[0].IconURL });
			Assert.Equal("李明", Find<GraphGO>().HeroName[0].text);
			Assert.Empty(Labels("user"));

			Do("click 更改角色");
			Assert.Contains("决定名字", Do("click 解除"));
			// 解除 sets TwID back to 0 but keeps the name that was taken from the SNS.
			Assert.Equal(new object[] { "李明", 0L }, new object[] { Store.Hero[0].Name, Store.Hero[0].TwID });
			Do("click 从SNS决定");
			Do("click 返回");
			Assert.Empty(Labels("user"));
			Do("click 从SNS决定");
			Do("back");
			Assert.Empty(Labels("user"));
			// Back from the picker before it takes the back key: the key still leaves the detail.
			Game.Buttons().First((b) => Game.Label(b) == "从SNS决定").onClick.Invoke();
			// Game.Run advances time with no command, so 返回 is pressed 0.3 s after the picker was
			// opened. The 0.5 s run afterwards lets that settle before the back key.
			Game.Run(0.3f);
			Game.Buttons().First((b) => Game.Label(b) == "返回").onClick.Invoke();
			Game.Run(0.5f);
			Assert.Contains("?????", Do("back"));
			Do("click 李明");
			Do("click 从SNS决定");
			Do("click 王芳");

			// Closing the graph after a change ranks the friends again, leaving out the heroes.
			Do("back");
			Do("click 关系图");
			Assert.Equal(2001, Picker.CachedUser.ID);
			Do("click tap");
			Assert.Equal("王芳", Find<TalkerGO>().NameText.text);
		}

		[Fact]
		public void TimelineShowsTaggedPostsAndOpensTheSearch()
		{
			Game.Boot("tavern");
			var posts = Game.Visible<TimelineItem>().Select((e) => e.BodyText.text).ToArray();
			Assert.Equal(3, posts.Length);
			Assert.All(posts, (e) => Assert.Contains("勇者27岁单身", e));
			Do("click 搜索");
			Assert.StartsWith("https://s.weibo.com/weibo/", Application.OpenedURLs.Single());
		}

		[Fact]
		public void PickAndTimelineOnTwitterFromTheStart()
		{
			// Runs the built host assembly through dotnet. Both standard streams are redirected so
			// the test can write commands and read the whole transcript.
			var start = new ProcessStartInfo("dotnet", $"\"{typeof(Game).Assembly.Location}\" --sns twitter")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
			};
			// The child process writes its save to the same folder this test uses, so the check
			// after it exits reads what the child saved.
			start.Environment["PERSISTENT_DATA_PATH"] = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
			using (var host = Process.Start(start))
			{
				// The final quit ends the child process. Without it, ReadToEnd would wait forever.
				host.StandardInput.Write("click 关系图\nclick 勇者1\nclick 从SNS决定\nclick 张伟\nclick 关系图\nclick 搜索\nquit\n");
				string output = host.StandardOutput.ReadToEnd();
				host.WaitForExit();
				// Takes the output before the first echoed "> click 关系图" command, which is the
				// screen at start, and counts its lines that contain the tag. Three tagged posts
				// are expected.
				Assert.Equal(3, output.Split("> click 关系图")[0].Split('\n').Count((e) => e.Contains("#勇者27岁独身")));
				Assert.Contains("[1] user 李明 [2] user 王芳 [3] user 张伟", output);
				Assert.Contains("[url] https://twitter.com/search?q=%23", output);
				Assert.DoesNotContain("[error]", output);
			}
			// Resetting the engine and creating a new StoreSO loads the save the child process
			// left. Hero 0 is therefore the picked user.
			Engine.Reset();
			Assert.Equal("张伟", ScriptableObject.CreateInstance<global::Tavern.Common.StoreSO>().HeroName(0));
		}
	}
}
