// Stand-in for the Twitter client library (ToofuTw) and the Twitter service behind it: Get answers after
// one frame with JSON computed from the data set Resources/ToofuTw/twitter.json (the signed-in account, users,
// who follows whom, tweets, the account's favourites). Arrays are answered as {"items":[...]}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace ToofuTw
{
    public delegate void TwitterCallback(bool success, string response);

    [Serializable] public class TweetUser { public long id; public string name; public string screen_name; public string profile_image_url_https; }
    [Serializable] public class RetweetedStatus { public long id; }
    [Serializable] public class Tweet { public long id; public string text; public TweetUser user; public long in_reply_to_user_id; public RetweetedStatus retweeted_status; }
    [Serializable] public class Tweets { public Tweet[] items; }
    [Serializable] public class Users { public TweetUser[] items; }
    [Serializable] public class FriendsidsResponse { public long[] ids; public string next_cursor_str; }
    [Serializable] public class SearchTweetsResponse { public Tweet[] statuses; }

    public static class Client
    {
        class Data { public long account; public TweetUser[] users; public Dictionary<long, long[]> follows; public Stored[] tweets; public long[] favorites; }
        class Stored { public long id; public long user_id; public string text; public long in_reply_to_user_id; public long retweeted_status_id; }

        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static Data data;
        static Data D => data ??= JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "ToofuTw", "twitter.json")), options);

        public static long AccountID => D.account;

        public static IEnumerator Get(string path, Dictionary<string, string> prm, TwitterCallback callback)
        {
            yield return null;
            var res = answer(path, prm);
            if (res == null)
            {
                callback(false, $"{{\"errors\":[{{\"message\":\"{path}: not found\"}}]}}");
            }
            else
            {
                callback(true, JsonSerializer.Serialize(res, res.GetType(), options));
            }
        }

        static TweetUser user(string id) => D.users.FirstOrDefault(u => $"{u.id}" == id);

        /// <summary>
        /// Every tweet here gets a retweeted_status, with id 0 when the tweet is not a retweet. The
        /// Twitter API leaves that field out of tweets that are not retweets.
        /// </summary>
        static IEnumerable<Tweet> tweets() => D.tweets.Select(t => new Tweet {
            id = t.id, text = t.text, user = user($"{t.user_id}"), in_reply_to_user_id = t.in_reply_to_user_id,
            retweeted_status = new RetweetedStatus { id = t.retweeted_status_id },
        });

        // null for an unknown path or user.
        static object answer(string path, Dictionary<string, string> prm)
        {
            switch (path)
            {
                case "friends/ids": {
                    var u = user(prm["user_id"]);
                    if (u == null) return null;
                    var all = D.follows.GetValueOrDefault(u.id, new long[0]);
                    // The cursor here is a plain offset into the follow list: "-1" starts at 0,
                    // and next_cursor_str is the next offset. Twitter's cursors are opaque values.
                    var from = prm["cursor"] == "-1" ? 0 : int.Parse(prm["cursor"]);
                    var count = int.Parse(prm["count"]);
                    return new FriendsidsResponse {
                        ids = all.Skip(from).Take(count).ToArray(),
                        next_cursor_str = from + count < all.Length ? $"{from + count}" : "0",
                    };
                }
                case "statuses/user_timeline": {
                    var u = user(prm["user_id"]);
                    return u == null ? null : new Tweets { items = tweets().Where(t => t.user.id == u.id).ToArray() };
                }
                case "favorites/list":
                    // No parameter is read here, so the answer is always the signed-in account's
                    // favourites. Twitter's favorites/list answers for the user_id it is given.
                    return new Tweets { items = tweets().Where(t => D.favorites.Contains(t.id)).ToArray() };
                case "users/lookup": {
                    var found = prm["user_id"].Split(',').Select(user).Where(u => u != null).ToArray();
                    return found.Length == 0 ? null : new Users { items = found };
                }
                case "users/search":
                    return new Users { items = D.users.Where(u => u.name.Contains(prm["q"]) || u.screen_name.Contains(prm["q"], StringComparison.OrdinalIgnoreCase)).ToArray() };
                case "search/tweets":
                    return new SearchTweetsResponse { statuses = tweets().Where(t => t.text.Contains(prm["q"])).Take(int.Parse(prm["count"])).ToArray() };
                default:
                    return null;
            }
        }
    }
}
