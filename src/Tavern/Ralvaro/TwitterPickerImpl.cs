/*
 * Picks and looks up social accounts through the Twitter REST endpoints behind Client.Get,
 * implementing IPicker. Calc runs a chain of coroutines on the caller's MonoBehaviour: paged
 * friend IDs, then the account's own timeline, then its favourites. The steps share local lists
 * through closures, and calc yields on each request so each one finishes before the next starts.
 * The ranked IDs are then resolved to SNSUser objects by one users/lookup call. Search and
 * SearchPost are single requests whose callbacks map the JSON to SNSUser or SNSPost arrays, and
 * pass an empty array on failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

using ToofuTw;

namespace Tavern.Ralvaro
{
    public class TwitterPickerImpl : IPicker
    {
        /// <summary>
        /// Caps how many ranked friends come first; famous accounts are appended after them with no
        /// cap.
        /// </summary>
        private const int friendHeroinLimit = 10;

        public TwitterPickerImpl()
        {
        }
        public void Calc(MonoBehaviour owner, long[] famous, long[] seed, System.Action<SNSUser[]> callback)
        {
            var friends = new List<long>();
            var favors = new List<long>();
            Tweet[] timelines = null;
            Tweet[] favorites = null;
            var heroines = new List<long>();
            // The lists are filled by the coroutine after Calc returns, and callback is only
            // invoked from inside that coroutine, after the requests it needs.
            owner.StartCoroutine(calc());

            // Friends are ranked by the account's favourites of their tweets and its replies to
            // them; the famous accounts follow.
            IEnumerator calc()
            {
                yield return friendsIDs(Client.AccountID, "-1", friends);
                yield return userTimeline(Client.AccountID, (tweets) => timelines = tweets);
                yield return favoritesList((tweets) => favorites = tweets);
                // Each favourite adds its author's ID and each timeline tweet adds its reply
                // target, so an ID's count in favors is its score; e.g. a friend favourited 3
                // times and replied to twice scores 5.
                favors.AddRange(favorites.Select((it) => it.user.id));
                favors.AddRange(timelines.Select((it) => it.in_reply_to_user_id));
                // Seed accounts are excluded, friends are ordered by score, and the top
                // friendHeroinLimit are kept; ties keep the friends/ids order because
                // OrderByDescending is stable.
                heroines.AddRange(
                    friends.Where((it) => !seed.Contains(it))
                    .OrderByDescending((it) => favors.Count((f) => f == it))
                    .Take(friendHeroinLimit)
                );
                // Famous accounts follow, skipping any already chosen or in seed, so a famous ID
                // never repeats a chosen one.
                heroines.AddRange(famous.Where((it) => !heroines.Contains(it) && !seed.Contains(it)));
                // An empty list skips users/lookup and reports an empty result directly.
                if (heroines.Count == 0)
                {
                    callback(new SNSUser[]{});
                    yield break;
                }
                yield return usersLookup(heroines, callback);
            }
        }
        /// <summary>
        /// Appends one page of up to 5000 followed IDs, then recurses with the returned cursor
        /// until that cursor reads "0".
        /// </summary>
        private IEnumerator friendsIDs(long userID, string cursor, List<long> result)
        {
            var prm = new Dictionary<string, string>();
            prm["user_id"] = String.Format("{0}", userID);
            prm["count"] = "5000";
            prm["cursor"] = cursor;

            // Starts as "0", so a failed request ends the paging while IDs from earlier pages stay
            // in result.
            var nextCursor = "0";
            yield return Client.Get(
                "friends/ids",
                prm,
                new TwitterCallback((bool success, string response)=> {
                    if (success)
                    {
                        var res = JsonUtility.FromJson<FriendsidsResponse>(response);
                        result.AddRange(res.ids);
                        nextCursor = res.next_cursor_str;
                    }
                })
            );

            if (!nextCursor.Equals("0"))
            {
                yield return friendsIDs(userID, nextCursor, result);
            }
        }
        /// <summary>
        /// Fetches up to 200 of the user's own tweets with trim_user set; a failure gives an empty
        /// array, so Calc can still rank.
        /// </summary>
        private IEnumerator userTimeline(long userID, System.Action<Tweet[]> callback)
        {
            var prm = new Dictionary<string, string>();
            prm["user_id"] = String.Format("{0}", userID);
            prm["count"] = "200";
            prm["trim_user"] = "true";

            yield return Client.Get(
                "statuses/user_timeline",
                prm,
                new TwitterCallback((bool success, string response)=> {
                    if (success)
                    {
                        callback(JsonUtility.FromJson<Tweets>(response).items);
                    }
                    else
                    {
                        callback(new Tweet[]{});
                    }
                })
            );
        }
        /// <summary>
        /// Fetches the authenticated account's favourites; a failure gives an empty array.
        /// </summary>
        private IEnumerator favoritesList(System.Action<Tweet[]> callback)
        {
            var prm = new Dictionary<string, string>();
            prm["include_entities"] = "false";
            yield return Client.Get(
                "favorites/list",
                prm,
                new TwitterCallback((bool success, string response)=> {
                    if (success)
                    {
                        callback(JsonUtility.FromJson<Tweets>(response).items);
                    }
                    else
                    {
                        callback(new Tweet[]{});
                    }
                })
            );
        }
        private IEnumerator usersLookup(List<long> ids, System.Action<SNSUser[]> callback)
        {
            var prm = new Dictionary<string, string>();
            // All IDs go in one request as a comma-joined list.
            prm["user_id"] = String.Join(",", ids);
            prm["include_entities"] = "false";
            yield return Client.Get(
                "users/lookup",
                prm,
                new TwitterCallback((bool success, string response)=>{
                    if (success)
                    {
                        callback(JsonUtility.FromJson<Users>(response).items.Select(SNSUser.from).ToArray());
                    }
                    else
                    {
                        callback(new SNSUser[]{});
                    }
                })
            );
        }
        /// <summary>
        /// Runs one users/search request on owner and maps each returned user through SNSUser.from.
        /// </summary>
        public void Search(MonoBehaviour owner, string query, System.Action<SNSUser[]> callback)
        {
            var prm = new Dictionary<string, string>();
            prm["q"] = query;
            prm["include_entities"] = "false";

            var f = Client.Get("users/search", prm, new TwitterCallback((bool success, string res)=>{
                if (success)
                {
                    callback(
                        JsonUtility.FromJson<Users>(res).items
                        .Select(SNSUser.from)
                        .ToArray()
                    );
                }
                else
                {
                    callback(new SNSUser[]{});
                }
            }));
            owner.StartCoroutine(f);
        }

        public void SearchPost(MonoBehaviour owner, string query, Action<SNSPost[]> callback)
        {
            var prm = new Dictionary<string, string>();
            prm["q"] = query;
            // Asks for at most 10 tweets; the retweet filter below can leave fewer.
            prm["count"] = "10";
            prm["include_entities"] = "false";

            var f = Client.Get("search/tweets", prm, new TwitterCallback((bool success, string res)=>{
                if (success)
                {
                    var json = JsonUtility.FromJson<SearchTweetsResponse>(res);
                    // 他人のRTを除外
                    var tweets = json.statuses.Where(
                        (it) => it.retweeted_status.id == 0
                    );

                    var posts = tweets.Select(SNSPost.from).ToArray();

                    callback(posts);
                }
                else
                {
                    callback(new SNSPost[]{});
                }
            }));

            owner.StartCoroutine(f);
        }
    }
}
