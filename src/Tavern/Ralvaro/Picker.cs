/*
 * A static entry point for user lookups; every call forwards to one IPicker implementation chosen
 * once at class initialization from the configured SNS, the Weibo one or else the Twitter one.
 * Ranking results can be stored in a static cache whose first entry CachedUser returns.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Tavern.Common;

namespace Tavern.Ralvaro {
    public static class Picker {
        public static SNSUser CachedUser {
            get {
                // Null until a non-empty ranking has been cached.
                return rankCache.Length <= 0 ? null : rankCache[0];
            }
        }

        public static SNSUser CachedRival(long heroTwID, string rivalID) {
            // Null when there is no rival entry for that hero ID.
            if (! rivalCache.ContainsKey(heroTwID)) {
                return null;
            }

            return rivalCache[heroTwID][rivalID];
        }

        public static void PickHeroineRank(MonoBehaviour owner, long[] famous, Action<SNSUser[]> callback) {
            pickerImpl.Calc(owner, famous, new long[0], callback);
        }

        public static void CacheRank(MonoBehaviour owner, StoreSO store, Action<SNSUser[]> callback = null) {
            StoreHero[] heroes = store.Hero;
            // Only heroes with a positive TwID are sent, with an empty famous list, the reverse of
            // PickHeroineRank.
            long[] heroTwIDs = heroes.Where((e) => e.TwID > 0).Select((e) => e.TwID).ToArray();
            pickerImpl.Calc(owner, new long[0], heroTwIDs, (users) => {
                // The cache is replaced as a whole before the optional callback runs.
                rankCache = users;
                if (callback != null) {
                    callback(users);
                }
            });
        }

        public static void CacheRival(MonoBehaviour owner, StoreSO store, Action callback) {
            if (callback != null) {
                callback();
            }
        }

        public static void Search(MonoBehaviour owner, string query, Action<SNSUser[]> callback) {
            pickerImpl.Search(owner, query, callback);
        }

        public static void SearchPost(MonoBehaviour owner, string query, Action<SNSPost[]> callback) {
            pickerImpl.SearchPost(owner, query, callback);
        }

        private static IPicker getPickerImpl() {
            if (Config.Sns == SNS.Weibo) {
                return new WeiboPickerImpl();
            }
            return new TwitterPickerImpl();
        }

        /// <summary>
        /// Static initializers run in text order, so Config.Sns is read once, when this field is
        /// set.
        /// </summary>
        private static IPicker pickerImpl = getPickerImpl();
        private static SNSUser[] rankCache = new SNSUser[0];
        private static Dictionary<long, Dictionary<string, SNSUser>> rivalCache = new Dictionary<long, Dictionary<string, SNSUser>>();
    }
}
