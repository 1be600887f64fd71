/*
 * Implements IPicker over WeiboKit. Calc fetches the signed-in account's uid on first use and
 * caches it, then requests that account's friends and drops any listed in seed. Search and
 * SearchPost both run a topic search: Search maps the matching statuses to their authors, and
 * SearchPost maps them to posts. Every failure path reports an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

using WeiboKit;

namespace Tavern.Ralvaro
{
    public class WeiboPickerImpl : IPicker
    {
        /// <summary>
        /// Stays null until RequestAccount succeeds; a failed request leaves it null, so the next
        /// Calc asks again.
        /// </summary>
        private string uid;

        public WeiboPickerImpl()
        {
        }
        public void Calc(MonoBehaviour owner, long[] famous, long[] seed, System.Action<SNSUser[]> callback)
        {
            if (uid == null)
            {
                Weibo.RequestAccount(
                                    (res) => {
                                        uid = $"{res.uid}";
                                        friendshipFriends(seed, callback);
                                    },
                                    ()=>{
                                        callback(new SNSUser[]{});
                                    }
                                    );
            }
            else
            {
                friendshipFriends(seed, callback);
            }
        }
        private void friendshipFriends(long[] seed, System.Action<SNSUser[]> callback)
        {
            var prm = new Dictionary<string, string>();
            prm["uid"] = uid;

            Weibo.RequestFriendshipFriends(
                prm,
                (res) => {
                    // Friends are mapped first and then filtered, so the seed check uses
                    // SNSUser.ID.
                    callback(
                        res.users.Select(SNSUser.from)
                        .Where((it) => !seed.Contains(it.ID))
                        .ToArray()
                    );
                },
                ()=>{
                    callback(new SNSUser[]{});
                }
            );
        }

        public void Search(MonoBehaviour owner, string query, System.Action<SNSUser[]> callback)
        {
            var prm = new Dictionary<string, string>();
            // The query is URL-escaped here before RequestSearchTopics receives it.
            prm["q"] = WWW.EscapeURL(query);

            Weibo.RequestSearchTopics(
                prm,
                (res) => {
                    // An author appears once for each matching status, so one user can be listed
                    // several times.
                    callback(
                        res.statuses.Select((it)=>SNSUser.from(it.user))
                        .ToArray()
                    );
                },
                ()=>{
                    callback(new SNSUser[]{});
                }
            );
        }

        public void SearchPost(MonoBehaviour owner, string query, System.Action<SNSPost[]> callback)
        {
            var prm = new Dictionary<string, string>();
            prm["q"] = WWW.EscapeURL(query);

            Weibo.RequestSearchTopics(
                prm,
                (res) => {
                    callback(res.statuses.Select(SNSPost.from).ToArray());
                },
                () =>
                {
                    callback(new SNSPost[]{});
                }
            );
        }
    }
}
