/*
 * Shows the speaker of one talk line as a name label plus either a downloaded avatar or a colored
 * block with the name's first character. Apply picks the name and the icon source for the line.
 * Remote icons load through loadIcon and share HeroIcon.IconCache. When the object is inactive,
 * the URL is held in iconURL until OnEnable starts the load.
 */
using System.Collections;
using System.Collections.Generic;
using Tavern.Common;
using Tavern.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace Tavern.Popup
{
    public class TalkerGO: MonoBehaviour
    {
        public RawImage IconImage;
        public GameObject IconLayoutGO;
        public Text InitialText;
        public Text NameText;
        public StoreSO Store;
        /// <summary>
        /// Hex colors without the leading #, picked by hero ID modulo the array length or by rival
        /// key.
        /// </summary>
        private static string[] heroColor;
        private static Dictionary<string, string> rivalColor;

        static TalkerGO() 
        {
            heroColor = new string[] { "8899a6", "be1931", "e95f28", "3b94d9", "4a913c", "744eaa" };
            rivalColor = new Dictionary<string, string>
            {
                {"a", "ffac33" },
                {"b", "4a913c" },
            };
        }

        private string iconURL;
        private Coroutine iconLoading;
        
        private void OnEnable()
        {
            // Coroutines can only start on an active object, so Apply parks the URL here; it is
            // started once, then cleared.
            if(iconURL == null)
            {
                return;
            }

            iconLoading = StartCoroutine(loadIcon(iconURL));
            iconURL = null;
        }

        public void Apply(ITalkLine line, Dictionary<string, string> rivalName, Dictionary<string, string> rivalIcon)
        {
            // An icon still loading or waiting for OnEnable belongs to an earlier line.
            if (iconLoading != null)
            {
                StopCoroutine(iconLoading);
            }
            iconURL = null;
            // Lines with hero ID -1, such as narration and fork lines, hide both the name and the
            // icon.
            if(line.HeroID == -1)
            {
                NameText.gameObject.SetActive(false);
                IconLayoutGO.SetActive(false);
            }
            else
            {
                NameText.gameObject.SetActive(true);
                var name = Store.HeroName(line.HeroID);
                // A rival line shows the rival's name instead of the store name for its hero ID.
                if (line.RivalID.Length > 0)
                {
                    name = rivalName[line.RivalID];
                }
                NameText.text = name;
                IconLayoutGO.SetActive(true);
                if(rivalIcon.ContainsKey(line.RivalID))
                {
                    if (this.gameObject.activeInHierarchy)
                    {
                        iconLoading = StartCoroutine(loadIcon(rivalIcon[line.RivalID]));
                    }
                    else
                    {
                        iconURL = rivalIcon[line.RivalID];
                    }
                    InitialText.text = string.Empty;
                }
                else if(Store.Hero[line.HeroID].TwID > 0 && line.RivalID.Length == 0)
                {
                    if (this.gameObject.activeInHierarchy)
                    {
                        iconLoading = StartCoroutine(loadIcon(Store.Hero[line.HeroID].IconURL));
                    }
                    else
                    {
                        iconURL = Store.Hero[line.HeroID].IconURL;
                    }
                    InitialText.text = string.Empty;
                }
                else
                {
                    // Without an image, the color comes from the rival's palette entry, else from
                    // the hero palette; hero 7 uses index 1 of the six entries.
                    IconImage.texture = null;
                    Color color = Color.black;
                    if(rivalColor.ContainsKey(line.RivalID) && ColorUtility.TryParseHtmlString("#" + rivalColor[line.RivalID], out color))
                    {
                        IconImage.color = color;
                    }
                    else if (ColorUtility.TryParseHtmlString("#" + heroColor[line.HeroID % heroColor.Length], out color))
                    {
                        IconImage.color = color;
                    }
                    else
                    {
                        IconImage.color = Color.black;
                    }
                    // An empty name shows a dash.
                    InitialText.text = name.Length > 0 ? $"{name[0]}" : "-";
                }
            }
        }

        IEnumerator loadIcon(string url)
        {
            // Each URL is downloaded once and cached; on a download error the coroutine stops and
            // leaves the current texture and color in place.
            if (!HeroIcon.IconCache.ContainsKey(url))
            {
                using var www = new WWW(url);
                yield return www;
                if (www.error != null && www.error.Length > 0)
                {
                    yield break;
                }
                HeroIcon.IconCache[url] = www.texture;
            }
            
            // White keeps the texture's own colors instead of tinting it with the fallback color.
            IconImage.color = Color.white;
            IconImage.texture = (Texture)(HeroIcon.IconCache[url]);
        }
    }
}
