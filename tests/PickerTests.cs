using System.Linq;
using Tavern.Ralvaro;
using UnityEngine;
using Xunit;

namespace Tavern.Tests
{
	/// <summary>The SNS pickers as the game calls them, on the Twitter and Weibo stand-ins.</summary>
	public class PickerTests : GameTest
	{
		/// <summary>
		/// This MonoBehaviour is passed as owner to every picker call in these tests.
		/// </summary>
		readonly MonoBehaviour owner = new GameObject("owner").AddComponent<global::Tavern.Common.TextListItem>();

		/// <summary>
		/// Passes in a callback that stores the array it gets. Then it steps at most 10 frames of
		/// 0.1 s each, so at most one second of game time. If the answer has not come by then, the
		/// result stays null.
		/// </summary>
		T[] wait<T>(System.Action<System.Action<T[]>> call)
		{
			T[] result = null;
			call((e) => result = e);
			// An empty array is not null, so an answer with no matches also ends the loop. If the
			// answer arrived during the call itself, the loop does not run at all.
			for (int i = 0; i < 10 && result == null; i++)
			{
				Engine.Frame(0.1f);
			}
			return result;
		}

		[Fact]
		public void SearchUsersOnEachNetwork()
		{
			var twitter = new TwitterPickerImpl();
			Assert.Equal(new[] { "张伟" }, wait<SNSUser>((cb) => twitter.Search(owner, "MAGE", cb)).Select((u) => u.Name));
			Assert.Empty(wait<SNSUser>((cb) => twitter.Search(owner, "nobody", cb)));
			// Picker serves Weibo, the default network.
			// One user a matching status: 2001 wrote two.
			var weibo = wait<SNSUser>((cb) => Picker.Search(owner, "勇者27岁单身", cb));
			Assert.Equal(new long[] { 2006, 2008, 2002, 2001, 2001 }, weibo.Select((u) => u.ID));
			Assert.Equal("https://example.com/wb/2006_180.jpg", weibo[0].LargeIcon);
			Assert.Empty(wait<SNSUser>((cb) => Picker.Search(owner, "没有这个", cb)));
		}

		[Fact]
		public void SearchPostsLeavesRetweetsOutOnTwitter()
		{
			var tweets = wait<SNSPost>((cb) => new TwitterPickerImpl().SearchPost(owner, "#勇者27岁独身", cb));
			// Every returned post must still contain the tag, which is checked on the next line,
			// so the result is four posts from four different users.
			Assert.Equal(new long[] { 1006, 1008, 1002, 1001 }, tweets.Select((p) => p.User.ID));
			Assert.All(tweets, (p) => Assert.Contains("#勇者27岁独身", p.Text));
			// Weibo's post search returns the same IDs, in the same order, as Picker's user search
			// for the same text.
			var statuses = wait<SNSPost>((cb) => new WeiboPickerImpl().SearchPost(owner, "勇者27岁单身", cb));
			Assert.Equal(new long[] { 2006, 2008, 2002, 2001, 2001 }, statuses.Select((p) => p.User.ID));
		}

		[Fact]
		public void TwitterRanksFriendsByFavouritesAndRepliesThenFamous()
		{
			var twitter = new TwitterPickerImpl();
			// ID 1003, given in the second list, is missing from the answer. Both IDs of the first
			// list appear in it, among the seven.
			var ranked = wait<SNSUser>((cb) => twitter.Calc(owner, new long[] { 1009, 1002 }, new long[] { 1003 }, cb));
			Assert.Equal(new long[] { 1001, 1002, 1004, 1005, 1006, 1007, 1009 }, ranked.Select((u) => u.ID));
			Assert.Equal("https://example.com/tw/1001_400x400.png", ranked[0].LargeIcon);
			// Nobody left to look up: an empty answer; an unknown account: the failed lookup is empty too.
			Assert.Empty(wait<SNSUser>((cb) => twitter.Calc(owner, new long[0], Enumerable.Range(1001, 7).Select((i) => (long)i).ToArray(), cb)));
			Assert.Empty(wait<SNSUser>((cb) => twitter.Calc(owner, new long[] { 4242 }, Enumerable.Range(1001, 7).Select((i) => (long)i).ToArray(), cb)));
		}

		[Fact]
		public void WeiboOffersFriendsNotAlreadyHeroes()
		{
			// ID 2002 in the second list is the only one left out. The other six come back in ID
			// order.
			var friends = wait<SNSUser>((cb) => new WeiboPickerImpl().Calc(owner, new long[0], new long[] { 2002 }, cb));
			Assert.Equal(new long[] { 2001, 2003, 2004, 2005, 2006, 2007 }, friends.Select((u) => u.ID));
		}
	}
}
