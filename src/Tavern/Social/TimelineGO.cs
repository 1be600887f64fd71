/*
 * Each time it is enabled, shows recent posts matching a fixed tag in a fixed set of TimelineItem
 * slots, and on request opens the matching search page of the configured SNS.
 */
using UnityEngine;
using UnityEngine.UI;

using Tavern;
using Tavern.Common;
using SimpleJSON;
using Tavern.Ralvaro;

namespace Tavern.Social
{
    public class TimelineGO : MonoBehaviour
    {
        public ScrollRect TimelineScroll;
        public TimelineItem[] TimelineItems;

        void OnEnable()
        {
            var canSearch = true;

            if (canSearch) {
                search();
            } else {
                TimelineScroll.gameObject.SetActive(false);
            }
        }

        void search()
        {
            // All slots are hidden before the request, so activating a filled slot later fires its
            // OnEnable.
            TimelineScroll.gameObject.SetActive(true);
            foreach (var t in TimelineItems) {
                t.gameObject.SetActive(false);
            }
            
            // The query text depends on Config.Sns, and only the Twitter form is a hashtag.
            var query = Config.Sns == SNS.Twitter
                        ? "#勇者27岁独身"
                        : "勇者27岁单身";
            Picker.SearchPost(
                this,
                query,
                (SNSPost[] posts) => {
                    // Posts beyond TimelineItems.Length are dropped and unused slots stay hidden;
                    // Post is set before activation because TimelineItem reads it in OnEnable.
                    for (var i = 0; i < TimelineItems.Length; i++) {
                        if (i < posts.Length) {
                            TimelineItems[i].Post = posts[i];
                            TimelineItems[i].gameObject.SetActive(true);
                        } else {
                            TimelineItems[i].gameObject.SetActive(false);
                        }
                    }
                }
            );
        }

        public void OnTwitterClick()
        {
            if (Config.Sns == SNS.Twitter) {
                Application.OpenURL("https://twitter.com/search?q=%23%e5%8b%87%e8%80%8527%e6%ad%b3%e7%8b%ac%e8%ba%ab");
            } else {
                Application.OpenURL("https://s.weibo.com/weibo/%25E5%258B%2587%25E8%2580%258527%25E5%25B2%2581%25E5%258D%2595%25E8%25BA%25AB&Refer=index?sudaref=s.weibo.com&display=0&retcode=6102");
            }
        }
    }
}
