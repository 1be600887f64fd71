/*
 * A screen for choosing a social-network user: it lists a ranking at start and search results on
 * demand, each row a PickItem that reports the chosen user through PickCallback. Clear and back
 * buttons forward to callbacks set by the owner, and the back key reaches OnBackClick through the
 * shared back stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

using Tavern.Common;

namespace Tavern.Ralvaro {
    public class PickGO : MonoBehaviour {
        /// <summary>
        /// IDs passed to the ranking request at start.
        /// </summary>
        public long[] Famous = new long[0];

        public InputField SearchInput;
        public ScrollRect ResultScroll;
        public Text LoadingText;
        public GameObject ItemPrefab;

        public BackKeySO BackStack;

        public Action<SNSUser> PickCallback = (user) => { };
        public Action ClearCallback = () => { };
        public Action BackCallback = () => { };

        List<GameObject> items = new List<GameObject>();
        bool pushed;

        IEnumerator Start() {
            // The loading animation and the ranking request start together; results hide the
            // loading text but the animation keeps updating it.
            StartCoroutine(stepLoading(0));
            Picker.PickHeroineRank(this, Famous, listUsers);
            yield return new WaitForSeconds(0.5f);

            // Pushed after half a second; OnDestroy pops only what was pushed, so an object
            // destroyed sooner leaves the other screens' entries alone.
            BackStack.Push(new System.Action(OnBackClick));
            pushed = true;
        }

        void OnDestroy() {
            if (pushed) {
                BackStack.Pop();
            }
        }

        public void OnSearchClick() {
            // An empty query is ignored.
            if (SearchInput.text.Length <= 0) {
                return;
            }

            // Loading text is shown again until the results replace the list.
            LoadingText.gameObject.SetActive(true);
            Picker.Search(this, SearchInput.text, (users) => {
                listUsers(users);
            });
        }

        public void OnClearClick() {
            ClearCallback();
        }

        public void OnBackClick() {
            BackCallback();
        }

        /// <summary>
        /// Old rows are destroyed first, so each call replaces the list; an empty array leaves it
        /// empty.
        /// </summary>
        private void listUsers(SNSUser[] users) {
            LoadingText.gameObject.SetActive(false);
            foreach (GameObject item in items) {
                Destroy(item);
            }
            items.Clear();
            foreach (SNSUser user in users) {
                GameObject item = Instantiate(ItemPrefab, ResultScroll.content);
                item.GetComponent<PickItem>().User = user;
                // Each row keeps PickCallback as it is at this moment; a later reassignment does
                // not reach existing rows.
                item.GetComponent<PickItem>().Callback = PickCallback;
                items.Add(item);
            }
        }

        /// <summary>
        /// The text cycles "Loading", "Loading.", "Loading..", "Loading..." every half second; each
        /// step starts the next coroutine, and a counter of 3 wraps to 0 through (3 + 1) % 4.
        /// </summary>
        private IEnumerator stepLoading(int counter) {
            yield return new WaitForSeconds(0.5f);

            var sb = new StringBuilder("Loading");
            for (int i = 0; i < counter; ++i) {
                sb.Append(".");
            }
            LoadingText.text = sb.ToString();
            StartCoroutine(stepLoading((counter + 1) % 4));
        }
    }
}
