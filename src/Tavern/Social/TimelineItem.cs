/*
 * Displays one SNSPost: when enabled it sets the body text and downloads the author's icon into a
 * RawImage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

using Tavern.Ralvaro;

namespace Tavern.Social
{
    public class TimelineItem : MonoBehaviour
    {
        public SNSPost Post;
        public RawImage IconImage;
        public Text BodyText;

        Texture2D icon;

        void OnEnable()
        {
            // Nothing is shown while Post is unset; TimelineGO assigns Post before activating the
            // item.
            if (Post != null) {
                BodyText.text = Post.Text;
                StartCoroutine(loadIcon(Post.User.Icon));
            }
        }

        IEnumerator loadIcon(string url)
        {
            using var www = new WWW(url);

            yield return www;

            // On a download error the previous icon stays.
            if (www.error != null && www.error.Length > 0) {
                yield break;
            }

            // The icon this item downloaded before is released; a texture it did not make stays.
            Destroy(icon);
            icon = www.texture;
            IconImage.texture = icon;
        }
    }
}
