/*
 * Drives the tavern's question-and-answer board through typed commands, the way a player would.
 * The constructor first replaces QandAServer's private static root with an empty dictionary, then
 * boots the scene, so every test starts with no posts and no queue. One test asks a question,
 * answers it, opens the answer, and returns to the hero's waiting request. The other queues three
 * questions and answers them in turn. It then reads the server's queue and posts directly to check
 * the result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Host;
using Tavern.Social;
using Xunit;

namespace Tavern.Tests
{
	/// <summary>The question-and-answer board from the tavern, on an empty server.</summary>
	public class QandATests : GameTest
	{
		public QandATests()
		{
			// If the field is renamed, GetField returns null and SetValue throws, so every test in
			// this class fails here. The empty server is set before Game.Boot, so the scene starts
			// on it.
			typeof(QandAServer).GetField("root", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Dictionary<string, object>());
			Game.Boot("tavern");
		}

		/// <summary>
		/// After the first question, opening the board shows the earlier post with the 征求新的意见
		/// button, which has to be clicked to get an empty form. For the first question the form
		/// opens directly.
		/// </summary>
		static void ask(string question)
		{
			if (Do("click 征求意见").Contains("征求新的意见"))
			{
				Do("click 征求新的意见");
			}
			Do("type " + question);
			Do("click 发送");
			Do("click 关闭");
		}

		[Fact]
		public void AskSeeTheAnswersAndFocusOne()
		{
			Do("click 征求意见");
			// Sending an empty question leaves the form open; the 发送 button is still on screen.
			Assert.Contains("发送", Do("click 发送"));
			Do("type 怎样 才能交到朋友");
			string post = Do("click 发送");
			Assert.Contains("聊过的烦恼", post);
			Assert.Contains("无人回答", post);
			Assert.Contains("征求新的意见", post);
			Do("click 关闭");

			Do("click 回答烦恼");
			Do("type 先 打招呼");
			Do("click 回答");

			post = Do("click 征求意见");
			Assert.Contains("大家的回答", post);
			Assert.Contains("怎样 才能交到朋友", post);
			string focus = Do("click 先 打招呼");
			Assert.DoesNotContain("大家的回答", focus);
			// In the focused view, the ASCII spaces typed in the question come back as full-width
			// spaces (U+3000). The answer on the next line shows the same thing.
			Assert.Contains("怎样　才能交到朋友", focus);
			Assert.Contains("先　打招呼", TapUntil("先　打招呼"));
			Assert.Contains("大家的回答", Do("click tap"));
			Assert.Contains("发送", Do("click 征求新的意见"));
			// The hero's request waited behind the answer.
			Do("click 关闭");
			Assert.Contains("「老板，我在找一起去冒险的伙伴」", Do("click tap"));
		}

		[Fact]
		public void AnswerTheWaitingQuestionsInTurn()
		{
			ask("问题一");
			ask("问题二");
			ask("问题三");
			Assert.Contains("问题一", Do("click 回答烦恼"));
			// Closing the answer form without answering takes the question off the screen.
			Assert.DoesNotContain("问题一", Do("click 关闭"));

			Do("click 回答烦恼");
			Assert.Contains("问题一", Do("click 回答"));
			Do("type 多笑一笑");
			Assert.DoesNotContain("问题一", Do("click 回答"));
			// The queue still holds three entries after the first question has been answered.
			QandAServer.Get("queue", (queue) => Assert.Equal(3, ((Dictionary<string, object>)queue).Count));

			Assert.Contains("问题二", Do("click 回答烦恼"));
			// 换一个 moves on from 问题二 to 问题三. One more click leaves no 换一个 button on screen, and the
			// button stays gone when the form is opened again.
			Assert.Contains("问题三", Do("click 换一个"));
			Assert.DoesNotContain("换一个", Do("click 换一个"));
			Assert.DoesNotContain("换一个", Do("click 回答烦恼"));

			// The answer is on the first question's post.
			QandAServer.Get("posts", (posts) =>
			{
				var answered = ((Dictionary<string, object>)posts).Values.Select((e) => Post.Parse((Dictionary<string, object>)e)).Where((e) => e.answers.Count > 0);
				// Exactly one post has answers, and it has exactly one answer; Single throws
				// otherwise.
				Assert.Equal(new[] { "问题一:多笑一笑" }, answered.Select((e) => e.question + ":" + e.answers.Values.Single().body));
			});
		}
	}
}
