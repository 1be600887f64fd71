/*
 * Tests that feed story rows to Talk.Load and step through the parsed lines. They check name
 * tagging, how say, think and narration rows are wrapped, rival rows, and when End becomes true.
 * They also check that fork and quest rows wait for CommitAnswer and that a committed branch
 * decides how the talk ends.
 */
using System.Collections.Generic;
using System.Linq;
using Tavern.Popup;
using Xunit;

namespace Tavern.Tests
{
	/// <summary>Talk's parsing of the story files' rows.</summary>
	public class TalkTests
	{
		static Talk load(params string[] rows)
		{
			var talk = new Talk();
			// Every test gets the same two hero names, by index, and one rival key, so "@c1"
			// resolves to the second name and "ra" to rival "a".
			talk.Load(rows, new[] { "阿尔", "贝蒂" }, new Dictionary<string, string> { { "a", "魔王" } });
			return talk;
		}

		[Fact]
		public void SayThinkAndNarrationRowsWithNamesTagged()
		{
			var talk = load("@c1走了进来", "c0 < 你好，@c1", "c1 ( 是谁", "ra < 哈哈");
			Assert.Equal("<color=#4A90E2FF>贝蒂</color>走了进来", talk.Line.Text);
			Assert.Equal(-1, talk.Line.HeroID);
			var tag = talk.Line.TagAt.Single();
			// The open tag spans 0 to 17 and the close tag 19 to 27: both GT values sit one past
			// their '>' and the two-character name fills 17 and 18.
			Assert.Equal(new[] { 0, 17, 19, 27 }, new[] { tag.OpenLT, tag.OpneGT, tag.CloseLT, tag.CloseGT });
			talk.Step();
			Assert.Equal("「你好，<color=#4A90E2FF>贝蒂</color>」", talk.Line.Text);
			Assert.Equal(0, talk.Line.HeroID);
			talk.Step();
			Assert.Equal("（是谁）", talk.Line.Text);
			Assert.Equal(1, talk.Line.HeroID);
			talk.Step();
			Assert.Equal("a", talk.Line.RivalID);
			Assert.True(talk.End);
		}

		[Fact]
		public void ForkWaitsForAnAnswerAndEachBranchFinishes()
		{
			// Branch 0 holds the last row before branch 1, so answering 0 ends the talk, while
			// answering 1 still leaves the closing "c0" row.
			var rows = new[] { "c0 < 怎么办", "fork", "吃饭", "训练", "branch0", "c1 < 吃吧", "branch1", "c1 < 练吧", "c0 < 好" };
			foreach (var answer in new[] { 0, 1 })
			{
				var talk = load(rows);
				talk.OnLineDone();
				var fork = (ForkTalkLine)talk.Line;
				Assert.Equal(TalkLineType.Advice, fork.Type);
				Assert.Equal(new[] { "吃饭", "训练" }, fork.Answer);
				Assert.False(fork.CanStep);
				talk.CommitAnswer(answer);
				talk.Step();
				Assert.Equal(answer == 0 ? "「吃吧」" : "「练吧」", talk.Line.Text);
				Assert.Equal(answer == 0, talk.End);
			}
		}

		[Fact]
		public void QuestBranchesAndAnAddedLineEndTheTalk()
		{
			// Branch 1 is empty, so after answer 1 only the line added by AddLine remains.
			var talk = load("c0 < 找伙伴", "quest", "branch0", "c0 < 再等等", "branch1");
			talk.OnLineDone();
			Assert.Equal(TalkLineType.Quest, talk.Line.Type);
			talk.AddLine("收到介绍费20G");
			talk.CommitAnswer(1);
			talk.Step();
			Assert.Equal("收到介绍费20G", talk.Line.Text);
			Assert.True(talk.End);
			Assert.Equal(TalkLineType.Finish, talk.Lines[talk.Index - 1].Type);
		}
	}
}
