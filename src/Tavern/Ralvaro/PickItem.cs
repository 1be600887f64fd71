/*
 * One row of the pick list: it shows a user's name, "@" and screen name, and an icon downloaded
 * from its URL, and passes the user to Callback on click. User must be set before Start runs, as
 * PickGO does right after instantiating.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Ralvaro {
    public class PickItem : MonoBehaviour {
        public SNSUser User;

        public RawImage IconImage;
        public Text NameText;
        public Text ScreenNameText;

        public Action<SNSUser> Callback = (user) => { };

        private void Start() {
            NameText.text = User.Name;
            ScreenNameText.text = "@" + User.ScreenName;
            StartCoroutine(loadIcon(User.Icon));

            GetComponent<Button>().onClick.AddListener(() => {
                Callback(User);
            });
        }

        private IEnumerator loadIcon(string url) {
            using var www = new WWW(url);
            yield return www;
            // A failed download leaves the icon unchanged.
            if (www.error != null && www.error.Length > 0) {
                yield break;
            }
            IconImage.texture = www.texture;
        }
    }
}
