// Stand-in for the Weibo SDK (WeiboKit) and the Weibo service behind it: requests are answered at once
// from the data set Resources/WeiboKit/weibo.json (the signed-in account, users, who follows whom, statuses).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace WeiboKit
{
    [Serializable] public class UserResponse { public long id; public string name; public string screen_name; public string profile_image_url; public string avatar_large; }
    [Serializable] public class StatusResponse { public string text; public UserResponse user; }
    [Serializable] public class AccountResponse { public long uid; }
    [Serializable] public class FriendshipFriendsResponse { public UserResponse[] users; }
    [Serializable] public class SearchTopicsResponse { public StatusResponse[] statuses; }

    public static class Weibo
    {
        class Data { public long account; public UserResponse[] users; public Dictionary<long, long[]> follows; public Stored[] statuses; }
        class Stored { public long user_id; public string text; }

        static Data data;
        static Data D => data ??= JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "WeiboKit", "weibo.json")), new JsonSerializerOptions { IncludeFields = true });

        static UserResponse user(long id) => D.users.FirstOrDefault(u => u.id == id);

        public static void RequestAccount(Action<AccountResponse> ok, Action ng)
        {
            ok(new AccountResponse { uid = D.account });
        }

        public static void RequestFriendshipFriends(Dictionary<string, string> prm, Action<FriendshipFriendsResponse> ok, Action ng)
        {
            var u = user(long.Parse(prm["uid"]));
            if (u == null)
            {
                ng();
                return;
            }
            ok(new FriendshipFriendsResponse { users = D.follows.GetValueOrDefault(u.id, new long[0]).Select(user).ToArray() });
        }

        public static void RequestSearchTopics(Dictionary<string, string> prm, Action<SearchTopicsResponse> ok, Action ng)
        {
            var q = Uri.UnescapeDataString(prm["q"]);
            ok(new SearchTopicsResponse {
                statuses = D.statuses.Where(s => s.text.Contains(q)).Select(s => new StatusResponse { text = s.text, user = user(s.user_id) }).ToArray(),
            });
        }
    }
}
